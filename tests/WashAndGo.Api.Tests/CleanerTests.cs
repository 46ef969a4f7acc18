using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using UglyToad.PdfPig;
using WashAndGo.Api;
using Xunit;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace WashAndGo.Api.Tests
{
    /// <summary>
    /// Backs up and cleans after a search, as the cleaner screen does.
    /// </summary>
    [Collection("Registry")]
    public class CleanerTests : IDisposable
    {
        /// <summary>
        /// The constructor writes the typed addresses and searches before each test, and Dispose
        /// deletes them afterwards. The "Registry" collection keeps these tests from running at the
        /// same time as SearchTests, which writes the same keys.
        /// </summary>
        private readonly Search _search = new Search(new AbLogger.ErrorHandler(), "WashAndGoTests", new object());

        public CleanerTests()
        {
            TypedAddresses.Write();
            TypedAddresses.Run(_search);
        }

        public void Dispose()
        {
            TypedAddresses.Delete();
        }

        /// <summary>
        /// Starts the cleaner and waits for Finished; returns whether the protocol was due then.
        /// </summary>
        private static bool Clean(Cleaner cleaner)
        {
            bool isCreatingProtocol = false;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            cleaner.Finished += (sender, e) =>
            {
                // Read in the handler, so the value is the one seen when the cleaner finished.
                isCreatingProtocol = cleaner.IsCreatingProtocol;
                finished.Set();
            };
            cleaner.Start();
            // A bounded wait, so a cleaner that never finishes fails the test instead of blocking
            // it.
            Assert.True(finished.Wait(TimeSpan.FromMinutes(2)));
            return isCreatingProtocol;
        }

        [Fact]
        public void CleanerRemovesTheTypedAddressesAndWritesTheProtocol()
        {
            Cleaner cleaner = _search.CreateClean(DeleteMethods.Deletion);

            Assert.True(Clean(cleaner));

            Assert.Equal(0, TypedAddresses.Remaining());
            // The typed addresses and the registry data trace that removes them.
            Assert.Equal(TypedAddresses.Count + 1, cleaner.TracesToBeDeletedCount);
            // The offset only reaches the count once every trace has been handled.
            Assert.Equal(cleaner.TracesToBeDeletedCount, cleaner.CurrentOffset);
            Assert.Empty(cleaner.NotDeletedFiles);
            cleaner.CreateCleanProtocol().Save();
            // The saved protocol is a zip holding one PDF, named after the backup file.
            using (ZipFile zip = ZipFile.Read(cleaner.Backup.BackupFile.LocalPath + ".pdf.zip"))
            {
                MemoryStream pdf = new MemoryStream();
                zip.Single().Extract(pdf);
                using (PdfDocument document = PdfDocument.Open(pdf.ToArray()))
                {
                    Assert.Contains("Traces cleaned: " + (TypedAddresses.Count + 1), document.GetPage(1).Text);
                }
            }
        }

        [Fact]
        public void BackupWritesItsArchiveThenItsCleanerCleans()
        {
            Backup backup = _search.CreateBackup();
            backup.UserDefinedPassword = "secret";
            // No size limit, so the archive is never split into parts.
            backup.MaxBackupFileSize = long.MaxValue;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            backup.Finished += (sender, e) => finished.Set();

            backup.Start();

            Assert.True(finished.Wait(TimeSpan.FromMinutes(2)));
            // One plain archive, without the marker that starts a split one.
            Assert.NotEqual(new byte[] { 0x50, 0x4b, 0x07, 0x08 }, File.ReadAllBytes(backup.BackupFile.LocalPath).Take(4));
            Assert.True(ZipFile.IsZipFile(backup.BackupFile.LocalPath, true));
            Assert.True(Clean(backup.CreateClean(DeleteMethods.Zeros)));
            Assert.Equal(0, TypedAddresses.Remaining());
        }

        [Fact]
        public void TemporaryBlacklistedBrowserIsLeftAlone()
        {
            // As the cleaner screen fills the list for a running browser.
            _search.TemporaryBlacklistedIds.AddRange(_search.RemoveIdsNotFound(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.InternetExplorerIds()).ToList()));
            Cleaner cleaner = _search.CreateClean(DeleteMethods.Deletion);

            Clean(cleaner);

            Assert.Equal(new[] { "Internet Explorer" }, cleaner.GetTempIgnoredNotes().Select(e => e.Name));
            // With the browser blacklisted, none of its traces are queued.
            Assert.Equal(0, cleaner.TracesToBeDeletedCount);
            Assert.Equal(TypedAddresses.Count, TypedAddresses.Remaining());
        }

        [Fact]
        public void UncheckedCategoryIsLeftAlone()
        {
            _search.ResultsTree.GetChildNodeWithName("SEARCH").GetChildNodeWithName("Internet Explorer").IsChecked = false;

            Clean(_search.CreateClean(DeleteMethods.Deletion));

            Assert.Equal(TypedAddresses.Count, TypedAddresses.Remaining());
        }

        [Fact]
        public void CleanerStartedWithoutRegistryLeavesTheTypedAddresses()
        {
            Cleaner cleaner = _search.CreateClean(DeleteMethods.Deletion);
            // This is set after the cleaner exists but before Start; the setting still applies
            // when cleaning runs.
            _search.ScanRegistry = false;

            Clean(cleaner);

            Assert.Equal(0, cleaner.TracesToBeDeletedCount);
            Assert.Equal(TypedAddresses.Count, TypedAddresses.Remaining());
        }
    }
}
