using System;
using ChuckCore.Model.Interfaces;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Progress of a delete or rewrite: the state just handled, the share done so far in percent
    /// and the number of entries deleted.
    /// </summary>
    public class TracesDeletedEventArgs : EventArgs
    {
        public TracesDeletedEventArgs(IDeletableState state, byte percentage, long deletedEntries)
        {
            State = state;
            Percentage = percentage;
            DeletedEntries = deletedEntries;
        }

        public IDeletableState State { get; private set; }

        public byte Percentage { get; private set; }

        public long DeletedEntries { get; private set; }
    }
}
