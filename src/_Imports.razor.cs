namespace Solvolia;

public class _Imports
{
    protected void Execute()
    {
    }
}
