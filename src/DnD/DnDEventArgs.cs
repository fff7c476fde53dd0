using Solvolia;

namespace Solvolia.DnD
{
    /// <summary>
    /// Both handlers build this and then pass it to a callback. Setting IsValid to false refuses
    /// the drag or drop.
    /// </summary>
    public class DnDEventArgs
    {
        public object Src { get; set; }
        public object Trg { get; set; }
        public bool IsValid { get; set; } = true;
    }
}
