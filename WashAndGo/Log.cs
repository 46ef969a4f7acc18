using System;
using System.IO;
using AbLogger;

namespace WashAndGo
{
	/// <summary>
	/// The program's error log: WashAndGo.log in its folder under the user's local application data.
	/// </summary>
	public static class Log
	{
		public static readonly ErrorHandler ErrorHandler = new ErrorHandler(Log.getLogFile());

		private static string getLogFile()
		{
			string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WashAndGo");
			Directory.CreateDirectory(directory);
			return Path.Combine(directory, "WashAndGo.log");
		}
	}
}
