using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using WashAndGo.Api;
using WashAndGo.Api.Results.ResultTree;
using Xunit;

namespace WashAndGo.Api.Tests
{
    /// <summary>
    /// Searches on the shipped description file; Internet Explorer's typed addresses are the traces
    /// that can be found here (Mono's registry).
    /// </summary>
    [Collection("Registry")]
    public class SearchTests : IDisposable
    {
        public SearchTests()
        {
            // Each test runs its own search against these keys.
            TypedAddresses.Write();
        }

        public void Dispose()
        {
            TypedAddresses.Delete();
        }

        [Fact]
        public void SearchFindsTheTypedAddresses()
        {
            bool finished = false;
            Search search = new Search(new AbLogger.ErrorHandler(), "WashAndGoTests", new object());
            search.Finished += (sender, e) => finished = true;

            TypedAddresses.Run(search);

            Assert.True(finished);
            Assert.Equal(StatusTypes.DONE, search.Status);
            IResultTreeNode typed = search.ResultsTree.GetChildNodeWithName("SEARCH").GetChildNodeWithName("Internet Explorer").GetChildNodeWithName("Typed addresses");
            // Each typed address is a child, plus one more child, matching the count the cleaner
            // deletes.
            Assert.Equal(TypedAddresses.Count + 1, typed.Children.Count());
            List<long> found = search.RemoveIdsNotFound(ApplicationIdHepler.InternetExplorerIds().Concat(ApplicationIdHepler.ChromeIds()).ToList());
            // Of all the Internet Explorer and Chrome ids, only the browser category and the
            // typed-addresses node were found, in that order.
            Assert.Equal(new[] { ApplicationIdHepler.InternetExplorerIds()[0], typed.Id }, found);
        }

        [Fact]
        public void SearchWithoutRegistryFindsNoTypedAddresses()
        {
            Search search = new Search(new AbLogger.ErrorHandler(), "WashAndGoTests", new object());
            search.ScanRegistry = false;

            TypedAddresses.Run(search);

            // Without the registry, nothing at all is found under SEARCH.
            Assert.Empty(search.ResultsTree.GetChildNodeWithName("SEARCH").Children);
            Assert.Empty(search.RemoveIdsNotFound(ApplicationIdHepler.InternetExplorerIds()));
        }

        [Fact]
        public void RemoveIgnoredByCleanerDropsCategoriesWithoutCleanedPatterns()
        {
            List<long> chromeIds = ApplicationIdHepler.ChromeIds();

            List<long> kept = ApplicationIdHepler.RemoveIgnoredByCleaner(chromeIds).ToList();

            // The browser's own category holds no pattern; its cache and history do.
            Assert.Equal(chromeIds.Skip(1), kept);
        }

        [Fact]
        public void CheckProcessesFindsAndKillsTheProcess()
        {
            using (Process process = Process.Start("sleep", "60"))
            {
                CheckProcesses checkProcesses = new CheckProcesses("sleep", Process.GetProcesses());

                Assert.True(checkProcesses.IsRunning);
                checkProcesses.Kill();
                // Waiting for exit shows the kill took effect; the ten-second limit keeps the test
                // from hanging.
                Assert.True(process.WaitForExit(10000));
                Assert.False(new CheckProcesses(CheckProcesses.SAFARI, Process.GetProcesses()).IsRunning);
            }
        }
    }
}
