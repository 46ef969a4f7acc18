namespace WashAndGo.Api
{
    /// <summary>
    /// Where a search stands: not started, running, or done (with or without results).
    /// </summary>
    public enum StatusTypes
    {
        WAITING,
        SEARCHING,
        DONE
    }
}
