using System;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace WashAndGo.Api.Tests
{
    /// <summary>
    /// Internet Explorer's typed addresses, written into the registry as a browser leaves them.
    /// </summary>
    internal static class TypedAddresses
    {
        internal const string KeyPath = @"Software\Microsoft\Internet Explorer\TypedURLs";
        internal const int Count = 3;

        internal static void Write()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                for (int i = 1; i <= Count; i++)
                {
                    key.SetValue("url" + i, "http://example.com/" + i);
                }
            }
        }

        internal static void Delete()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
        }

        internal static int Remaining()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key == null ? 0 : key.GetValueNames().Length;
            }
        }

        /// <summary>
        /// Starts the search, the backup or the cleaner and waits for its Finished.
        /// </summary>
        internal static void Run(Search search)
        {
            ManualResetEventSlim finished = new ManualResetEventSlim();
            search.Finished += (sender, e) => finished.Set();
            search.Start();
            Assert.True(finished.Wait(TimeSpan.FromMinutes(2)));
        }
    }

    [CollectionDefinition("Registry", DisableParallelization = true)]
    public class RegistryCollection
    {
    }
}
