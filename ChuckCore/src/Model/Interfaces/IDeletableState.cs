namespace ChuckCore.Model.Interfaces
{
    /// <summary>
    /// A state whose trace on disk can be deleted, plainly or with the shredder.
    /// </summary>
    public interface IDeletableState
    {
        bool Delete();
        bool DeleteWithShredder(Shredder.Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder);
        string GetName();
    }
}
