namespace ChuckCore.Perform
{
    /// <summary>
    /// Marks a class that scans for patterns and performs the actions of their groups.
    /// </summary>
    public interface IPerformer
    {
    }
}
