using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ChuckCore.Model;
using Shredder;
using AbLogger;
using ChuckCore.Model.Interfaces;
using ChuckCore.Perform;
using ChuckCore.Model.Patterns;
using ChuckCore.CModel.Enums;
using Ionic.Zip;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// This class uses the shredder library to delete files.
    /// </summary>
    internal sealed class FileStateDeleter
    {

        /// <summary>
        /// Counts file states reported so far, whether shredded or still present, and is only
        /// incremented under m_PassedCompletedIncrementingLock.
        /// </summary>
        private int m_iCompletedFilesCount=0;
        /// <summary>
        /// The delete options.
        /// </summary>
        private readonly Shredder.Shredder.DeleteMethods m_eDeleteMethod;
        /// <summary>
        /// The selected file type group which caused the match for this file. 
        /// </summary>
        private readonly CGroup m_oSelectedFileTypeGroup;
        /// <summary>
        /// The selected registry group which caused the match for this file.
        /// </summary>
        private readonly CGroup m_oSelectedRegistryGroup;
        /// <summary>
        /// The selected disk group which caused the match for this file.
        /// </summary>
        private readonly CGroup m_oSelectedDiskGroup;

        /// <summary>
        /// Total number of files to delete.
        /// </summary>
        private readonly int m_iTotalFilesToDelete;

        //the completed counter.
        /// <summary>
        /// While deleting in parallel, this object will be locked before incrementing the global counter for number of files deleted.
        /// </summary>
        private readonly object m_PassedCompletedIncrementingLock = new object();

        /// <summary>
        /// This property is most important as this is where we put the 
        /// files which we need to shred.
        /// </summary>
        private readonly IDictionary<string, IList<IDeletableState>> m_PassedStatesCollection;

        //this is the object which wont be initialized in this class.. 
        //it will just be locked.
        private readonly object m_PassedShreddingLock;
        //the shredding lock to lock wherever we are 
        //clearing/changing/adding files for shredding.
        /// <summary>
        /// this autoresetevent set after we have done the job of 
        /// deleting files. this is to make sure that we wont delete
        /// anything unexpected. this will be 100% sync operation... 
        /// we wait till the queue is clear.
        /// </summary>
        private System.Threading.AutoResetEvent m_oShreddingflag; 

       
        //so constructor just initializes things.
        /// <summary>
        /// This constructor takes states passed in from the performer. 
        /// these states are already stored in the file system cache. 
        /// </summary>
        /// <param name="passedStatesCollection"></param>
        /// <param name="passedShreddingLock"></param>
        public FileStateDeleter(IEnumerable<KeyValuePair<string, IList<IDeletableState>>> passedStatesCollection
            , object passedShreddingLock
            , Shredder.Shredder.DeleteMethods iDeleteMethod
            , CGroup DiskGroup
            , CGroup RegistryGroup
            , CGroup FileTypeGroup
            , int iTotalFilesToDelete)
        {

            this.m_eDeleteMethod = iDeleteMethod;
            this.m_oSelectedFileTypeGroup = FileTypeGroup;
            this.m_oSelectedRegistryGroup = RegistryGroup;
            this.m_oSelectedDiskGroup = DiskGroup;
            this.m_iTotalFilesToDelete = iTotalFilesToDelete;
            this.m_PassedShreddingLock = passedShreddingLock;


            // Only FileState entries are kept; paths whose lists hold no FileState never get a
            // key, so they are neither shredded nor reported.
            m_PassedStatesCollection = new Dictionary<string, IList<IDeletableState>>();
                 
            foreach (KeyValuePair<string, IList<IDeletableState>> kVP in passedStatesCollection)
            {
                foreach (FileState fileState in kVP.Value.OfType<FileState>())
                {
                    // Duplicate keys in the passed sequence are merged into one list rather than
                    // throwing, as Dictionary.Add would.
                    if (m_PassedStatesCollection.ContainsKey(kVP.Key))
                    {
                        m_PassedStatesCollection[kVP.Key].Add(fileState);
                    }
                    else
                    {
                        m_PassedStatesCollection.Add(kVP.Key, new List<IDeletableState>() { fileState });
                    }
                }
            }
        }

        /// <summary>
        /// Used only by DeleteSingleFile; the group fields stay null, the total stays zero and
        /// m_PassedStatesCollection stays null, so DeleteFileCallback returns false for this path.
        /// </summary>
        private FileStateDeleter(string passedFileToDelete, object passedShreddingLock, Shredder.Shredder.DeleteMethods iDeleteMethod)
        {
            m_sSinglePath = passedFileToDelete;
            m_PassedShreddingLock = passedShreddingLock;
            m_eDeleteMethod = iDeleteMethod;
        }

        //so please note that this class is not public. whats the point 
        //of extending this outside of our library anyway?

        //EventArgs specific to this event raiser class so that it can be used by parallel as well delete schedulers
        private EventHandler<FileStateDeleterEventArgs> FileStateDeleterEvent;

        /// <summary>
        /// Manages the adding of Event Handler.
        /// Subscribe the events needed by the library using this method.
        /// </summary>
        /// <param name="addMe">The function with declaration specified in <code>FileStateDeleterEvent</code> that would be invoked at event trigger time.
        /// </param>
        public void AddEventHandler(EventHandler<FileStateDeleterEventArgs> addMe)
        {
            // Lock-free add: the delegate is recombined and swapped in with CompareExchange,
            // retrying until no other thread changed the field in between.
            EventHandler<FileStateDeleterEventArgs> handler = FileStateDeleterEvent;
            EventHandler<FileStateDeleterEventArgs> assumedValue;
            do
            {
                assumedValue = handler;
                EventHandler<FileStateDeleterEventArgs> newValue = (EventHandler<FileStateDeleterEventArgs>)System.Delegate.Combine(assumedValue, addMe);
                handler = System.Threading.Interlocked.CompareExchange(ref FileStateDeleterEvent, newValue, assumedValue);
            } while (handler != assumedValue);
        }

        /// <summary>
        /// Manages the removal of Event Handler.
        /// Unsubscribe the Event using this method.
        /// </summary>
        /// <param name="removeMe">The method to unsubscribe from receiving notifications for event.
        /// </param>
        public void RemoveEventHandler(EventHandler<FileStateDeleterEventArgs> removeMe)
        {
            // Same compare-and-swap loop as AddEventHandler, so concurrent removals never lose
            // each other's update.
            EventHandler<FileStateDeleterEventArgs> handler = FileStateDeleterEvent;
            EventHandler<FileStateDeleterEventArgs> assumedValue;
            do
            {
                assumedValue = handler;
                EventHandler<FileStateDeleterEventArgs> newValue = (EventHandler<FileStateDeleterEventArgs>)System.Delegate.Remove(assumedValue, removeMe);
                handler = System.Threading.Interlocked.CompareExchange(ref FileStateDeleterEvent, newValue, assumedValue);
            } while (handler != assumedValue);
        }

        /// <summary>
        /// Calls the subscribed method.
        /// </summary>
        /// <param name="e">Argument for the method, which actually is EventArgs.
        /// </param>
        private void OnFileStateDeleterEvent(FileStateDeleterEventArgs e)
        {
            // Copies the field first so a handler removed on another thread cannot null it between
            // the check and the call.
            EventHandler<FileStateDeleterEventArgs> handler = FileStateDeleterEvent;
            if (handler != null)
                handler(this, e);
        }


        /// <summary>
        /// This function just deltes a file.
        /// this is essentially for the single item in the file system cache...
        /// and not for a collection.
        /// </summary>
        /// <param name="passedFileToDelete">full path to file which should be deleted.
        /// </param>
        /// <returns></returns>
        internal static bool DeleteSingleFile(string passedFileToDelete,object passedShreddingLock,Shredder.Shredder.DeleteMethods iDeleteMethod)
        {
            // The result is judged by whether the file still exists, not by any callback, so a
            // timed-out or failed shred returns false.
            FileStateDeleter fileStateDelete = new FileStateDeleter(passedFileToDelete,passedShreddingLock,iDeleteMethod);
            //the idea of shedding was so that we can show a forms progress to the user
            //but we can get the progress too.
            fileStateDelete.DeleteSingleState();
            return !File.Exists(passedFileToDelete);
           
        }

        /// <summary>
        /// While shredding a single file...
        /// </summary>
        private void DeleteSingleState()
        {

            // Shredder state is static, so the shared lock keeps a single-file shred and a batch
            // shred from overwriting each other's file list.
            lock (m_PassedShreddingLock)
            {
                Shredder.Shredder.ClearList();
               
                List<string> list = new List<string>() { this.m_sSinglePath };
                m_lDeletedFileCollection = list;
                Shredder.Shredder.Files = list;
                // Uses the same method arguments as DeleteSelectedStates.
                Shredder.Shredder.SetMethod(this.m_eDeleteMethod, 0x00, 0x01, 0x0001);
                m_oShreddingflag = new System.Threading.AutoResetEvent(false);
                Shredder.Shredder.StartShredder(new Shredder.Shredder.DeleteFileCallback(this.DeleteFileCallback), new Shredder.Shredder.UpdateProgressCallback(this.UpdateProgressCallback), false);
                // Waits at most 15000 ms (15 seconds); after that the lock is released even if
                // shredding is still running.
                m_oShreddingflag.WaitOne(15000);
                // The shredder ran on this thread, so no callback sets the flag any more.
                m_oShreddingflag.Close();
            }
        }

        /// <summary>
        /// This function would be called by the performer when the user wants to 
        /// delete the selected files.
        /// </summary>
        internal void DeleteSelectedStates()
        {
            
            // Holds the shared shredding lock for the whole run, including the wait and the
            // verification, so the static Shredder list cannot be replaced mid-run.
            lock (m_PassedShreddingLock)
            {
                Shredder.Shredder.ClearList();
                List<string> passedFilesList=this.m_PassedStatesCollection.Keys.ToList<string>();
                // A separate copy of the keys, so removing finished names from it in
                // DeleteFileCallback does not change the list the shredder iterates.
                m_lDeletedFileCollection = this.m_PassedStatesCollection.Keys.ToList<string>();
                Shredder.Shredder.Files = passedFilesList;
                Shredder.Shredder.SetMethod(this.m_eDeleteMethod, 0x00, 0x01, 0x0001);
                m_oShreddingflag = new System.Threading.AutoResetEvent(false);
                Shredder.Shredder.StartShredder(new Shredder.Shredder.DeleteFileCallback(this.DeleteFileCallback), new Shredder.Shredder.UpdateProgressCallback(this.UpdateProgressCallback), false);
                // Waits without a timeout; it returns only once a callback sets the flag, either
                // because the last listed file was shredded or because progress reported a
                // negative value.
                m_oShreddingflag.WaitOne();
                m_oShreddingflag.Close();
                // Runs after the wait, so any file still on disk at this point is treated as not
                // removed.
                this.VerifyDeletion();
                
            }
        }

        private void VerifyDeletion()
        {
            // Only paths that still exist on disk are selected; those states are reported with the
            // final flag set to false.
            var stateCollection = this.m_PassedStatesCollection.Select(kvp => new { statesList = kvp, fileInfo = new FileInfo(kvp.Key) })
                .Where(x => x.fileInfo.Exists == true)
                .Select(x => x.statesList);
            foreach (var state in stateCollection)
            {
                // Each surviving path is reported on a thread pool thread, so these events may
                // arrive after DeleteSelectedStates has returned and in any order.
                System.Threading.ThreadPool.QueueUserWorkItem((passedObjectArgs) =>
                {
                    // The counter is incremented once per state, as in DeleteFileCallback, and the
                    // count each event carries is taken under the lock.
                    foreach (IDeletableState fileState in state.Value)
                    {
                        int completedFilesCount;
                        lock (m_PassedCompletedIncrementingLock)
                            completedFilesCount = ++this.m_iCompletedFilesCount;
                        FileStateDeleterEventArgs deleterEventArgs = new FileStateDeleterEventArgs(this.m_PassedStatesCollection, 
                            fileState, 
                            completedFilesCount,
                            this.m_oSelectedDiskGroup,
                            this.m_oSelectedRegistryGroup,
                            this.m_oSelectedFileTypeGroup,
                            this.m_iTotalFilesToDelete,
                            false);
                        this.OnFileStateDeleterEvent(deleterEventArgs);
                    }
                                      
                }); 
            }   
        }

        /// <summary>
        /// This funciton is related to start shredding.
        /// this is called much after the funciton DeleteFileCallback gets called... 
        /// this is called at the time when all files in the list have 
        /// been deleted...
        /// 
        /// </summary>
        /// <param name="iReturnValue">this si pretty much the index of file which was last shredded
        /// </param>
        /// <returns></returns>
        private bool UpdateProgressCallback(int iReturnValue)
        {
            try
            {
                // A negative value ends the run: the waiting caller is released and false tells
                // the shredder to stop.
                if (iReturnValue < 0)
                {

                    m_oShreddingflag.Set();
                    return false;//we are done with zipped file collection... clear the list...
                }
                else
                {
                    return true;//continue shredding...
                }
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException(ex);
                return false;
            }
        }
        private List<string> m_lDeletedFileCollection = new List<string>();
        /// <summary>
        /// this function is called for every one file to be obliterated.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
       
        private bool DeleteFileCallback(string sFileName)
        {
            try
            {
                bool continueDeletion = true;
             
                //this is only called when a file is obliterated...
                //NOT when starting to obliterate the file....
                Console.WriteLine(Strings.S1 + sFileName);

                //1. remove this file from the dictionary.. if the item is there...
                //2. after removing, check the collection count..if it is zero, then shedding is complete
                //and we found all instances of masked files...
                if (m_lDeletedFileCollection.Contains(sFileName))
                {
                    m_lDeletedFileCollection.Remove(sFileName);
                    if (m_lDeletedFileCollection.Count == 0)
                    {
                        m_oShreddingflag.Set();
                        continueDeletion = false;
                    }
                }
                // True when called from the single-file path, which has no state collection;
                // returning false stops the shredder.
                if (this.m_PassedStatesCollection == null) return false;
                // A shredded name that is not among the passed keys is not reported, but shredding
                // continues.
                if (!this.m_PassedStatesCollection.ContainsKey(sFileName)) return true;
                // One event is raised per cached state of the file, each carrying true as the
                // final argument, and each increments the completed count.
                foreach (IDeletableState oState in this.m_PassedStatesCollection[sFileName])
                {
                    lock (m_PassedCompletedIncrementingLock)
                    {
                        ++this.m_iCompletedFilesCount;
                    }
                    //this is a very rare chance that it will happen... 
                    //we raise an event for every single occurence of this file if the
                    //file has some other state cached as well!!
                    FileStateDeleterEventArgs deleterEventArgs = new FileStateDeleterEventArgs(
                        this.m_PassedStatesCollection,
                        oState, 
                        this.m_iCompletedFilesCount, 
                        this.m_oSelectedDiskGroup, 
                        this.m_oSelectedRegistryGroup, 
                        this.m_oSelectedFileTypeGroup, 
                        this.m_iTotalFilesToDelete,
                        true);
                    OnFileStateDeleterEvent(deleterEventArgs);
                }
                return continueDeletion;
            }
            catch (Exception ex)
            {
                // Any exception is logged and returns false, which tells the shredder to stop.
                ActionPerformer.ErrorHandler.LogException(ex);
                return false;
            }
        }
        private string m_sSinglePath;

    }
}
