namespace Framework.Core.Proj;

/// <summary>
/// Implemented and registered by the host app.
/// </summary>
public interface IProjectServiceBase
{
	ProjDTO? CurrentProj { get; }
}

public class ProjDTO
{
	public string? Description { get; set; }
}
