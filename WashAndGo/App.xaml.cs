using System;
using System.IO;
using System.Linq;
using System.Windows;
using WashAndGo.Api;

namespace WashAndGo
{
	public partial class App : Application
	{
		/// <summary>
		/// What the engine locks while it deletes or shreds.
		/// </summary>
		public static readonly object SHREDDER_LOCK = new object();

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			App.removeOldBackups();
			new MainWindow().Show();
		}

		/// <summary>
		/// Keeps the newest Settings.SaveBackups backups (0 keeps all) and deletes the older ones with
		/// the files beside them that share their name: their parts and their protocol (.pdf.zip).
		/// </summary>
		private static void removeOldBackups()
		{
			try
			{
				string directory = Backup.GetBackupDirectory("WashAndGo");
				if (Settings.SaveBackups <= 0 || !Directory.Exists(directory))
				{
					return;
				}
				// The names hold the time stamp, so the newest come first in descending order.
				string[] old = (from file in Directory.GetFiles(directory, "Backup_*.zip")
				where !file.EndsWith(".pdf.zip", StringComparison.OrdinalIgnoreCase)
				orderby Path.GetFileName(file) descending
				select file).Skip(Settings.SaveBackups).ToArray();
				foreach (string backup in old)
				{
					foreach (string file in Directory.GetFiles(directory, Path.GetFileNameWithoutExtension(backup) + ".*"))
					{
						File.Delete(file);
					}
				}
			}
			catch (Exception e)
			{
				Log.ErrorHandler.LogException("Could not remove the old backups", e);
			}
		}
	}
}
