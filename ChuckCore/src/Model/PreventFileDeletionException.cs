using System;

namespace ChuckCore.Model
{
    /// <summary>
    /// Thrown when a file that must never be deleted is about to be deleted.
    /// </summary>
    public class PreventFileDeletionException : Exception
    {
        public PreventFileDeletionException(string message) : base(message)
        {
        }
    }
}
