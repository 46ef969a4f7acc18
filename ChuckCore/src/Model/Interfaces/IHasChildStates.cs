namespace ChuckCore.Model.Interfaces
{
    /// <summary>
    /// A state that holds child states of type T, added, removed or cleared one by one.
    /// </summary>
    public interface IHasChildStates<T>
    {
        void AddChildState(T state);
        void RemoveChildState(T state);
        void ClearChildStates();
    }
}
