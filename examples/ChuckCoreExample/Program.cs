using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbLogger;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using ChuckCore.Model.Results;
using ChuckCore.Perform;

namespace ChuckCoreExample
{
    /// <summary>
    /// Scans for the patterns of a description file and prints the findings of each group; with a
    /// group name, executes that group and prints where its states went.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono ChuckCoreExample.exe DESCRIPTION_FILE [GROUP_NAME]");
                // Exit codes: 2 for usage, 1 for an error or unknown group, 0 for success.
                return 2;
            }
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChuckCoreExample.log");
            try
            {
                ActionPerformer performer = new ActionPerformer(new ErrorHandler(logFile), args[0], "ChuckCoreExample");
                WgoResults results = null;
                // results is read right after Execute. If the event hadn't fired by then, results
                // would be null and the run would end with exit code 1.
                performer.InvokeEventsSynchronus = true;
                performer.WashAndGoResultsCreated += e => results = e;
                // The same lock object goes to both Execute calls.
                object syncLock = new object();
                performer.Execute(syncLock);
                foreach (CGroup group in results.Groups)
                {
                    Print(group.Name, group, results);
                }
                if (args.Length < 2)
                {
                    return 0;
                }
                // Ordinal, case-sensitive match. Several groups may share a name; all of them are
                // printed.
                List<CGroup> executed = results.Groups.Where(g => g.Name.Equals(args[1])).ToList();
                if (executed.Count == 0)
                {
                    Console.Error.WriteLine("ChuckCoreExample: no group named " + args[1]);
                    return 1;
                }
                performer.ExecuteGroupWithName(syncLock, args[1]);
                Console.WriteLine("Executed " + args[1] + ":");
                foreach (CGroup group in executed)
                {
                    // Print skips a move-to group that is null.
                    Print("  success -> " + group.MoveToGroupAfterSuccess, group.MoveToGroupAfterSuccess, results);
                    Print("  failure -> " + group.MoveToGroupAfterFailure, group.MoveToGroupAfterFailure, results);
                    Print("  no result -> " + group.MoveToGroupAfterNoResult, group.MoveToGroupAfterNoResult, results);
                }
                return 0;
            }
            catch (Exception e)
            {
                string message = e.Message;
                // Inner messages are appended, and newlines are replaced so the error stays on one
                // line.
                for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += " " + inner.Message;
                }
                Console.Error.WriteLine("ChuckCoreExample: " + message.Replace(Environment.NewLine, " "));
                return 1;
            }
        }

        /// <summary>Prints the states the results hold for the group; nothing when there is no group.</summary>
        private static void Print(string title, CGroup group, WgoResults results)
        {
            if (group == null)
            {
                return;
            }
            List<AbstractState> states = results.GetStatesForGroup(group).ToList();
            Console.WriteLine(title + ": " + states.Count + " state(s)");
            foreach (AbstractState state in states)
            {
                Console.WriteLine("    " + state.GetType().Name + "  " + state);
            }
        }
    }
}
