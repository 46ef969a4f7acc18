using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using WashAndGo.Dialog;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace WashAndGo
{
	/// <summary>
	/// A path part that the search skips while it is ticked.
	/// </summary>
	public class SearchExceptionItem
	{
		public bool IsChecked
		{
			get;
			set;
		}

		public string Text
		{
			get;
			set;
		}
	}

	/// <summary>
	/// The program's settings, kept under HKEY_CURRENT_USER\Software\WashAndGo.
	/// </summary>
	public static class Settings
	{
		private const string KEY = "Software\\WashAndGo";

		private static LanguageFile s_language;

		/// <summary>
		/// Raised when the language is set.
		/// </summary>
		public static event EventHandler LanguageChanged;

		/// <summary>
		/// The texts of the chosen language; English when its file is missing.
		/// </summary>
		public static LanguageFile Language
		{
			get
			{
				if (Settings.s_language == null)
				{
					string name = (string)Settings.get("Language", "English");
					Settings.s_language = new LanguageFile(LanguageFile.Exists(name) ? name : "English");
				}
				return Settings.s_language;
			}
			set
			{
				Settings.s_language = value;
				Settings.set("Language", value.Name);
				if (Settings.LanguageChanged != null)
				{
					Settings.LanguageChanged(null, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// When the last cleaning began; DateTime.MinValue before the first.
		/// </summary>
		public static DateTime LastClean
		{
			get { return new DateTime(Convert.ToInt64(Settings.get("LastClean", 0L))); }
			set { Settings.set("LastClean", value.Ticks, RegistryValueKind.QWord); }
		}

		public static bool DoInitQuestions
		{
			get { return Settings.getBool("DoInitQuestions", true); }
			set { Settings.setBool("DoInitQuestions", value); }
		}

		public static CloseBrowser.Actions BrowserAction
		{
			get { return Settings.getEnum("BrowserAction", CloseBrowser.Actions.Temporary); }
			set { Settings.set("BrowserAction", value.ToString()); }
		}

		public static bool ShowBrowserActionDialog
		{
			get { return Settings.getBool("ShowBrowserActionDialog", true); }
			set { Settings.setBool("ShowBrowserActionDialog", value); }
		}

		public static bool UseBackups
		{
			get { return Settings.getBool("UseBackups", true); }
			set { Settings.setBool("UseBackups", value); }
		}

		/// <summary>
		/// Empty when none is set.
		/// </summary>
		public static string BackupPassword
		{
			get { return (string)Settings.get("BackupPassword", string.Empty); }
			set { Settings.set("BackupPassword", value ?? string.Empty); }
		}

		public static bool HasBackupPassword
		{
			get { return Settings.BackupPassword.Length > 0; }
		}

		/// <summary>
		/// The largest part of a backup in GB; 0 for no limit.
		/// </summary>
		public static int MaxFileSizeInGB
		{
			get { return Convert.ToInt32(Settings.get("MaxFileSizeInGB", 0)); }
			set { Settings.set("MaxFileSizeInGB", value, RegistryValueKind.DWord); }
		}

		/// <summary>
		/// How many backups are kept; 0 keeps all.
		/// </summary>
		public static int SaveBackups
		{
			get { return Convert.ToInt32(Settings.get("SaveBackups", 0)); }
			set { Settings.set("SaveBackups", value, RegistryValueKind.DWord); }
		}

		public static DeleteMethods DeleteMethod
		{
			get { return Settings.getEnum("DeleteMethod", DeleteMethods.Deletion); }
			set { Settings.set("DeleteMethod", value.ToString()); }
		}

		public static bool ScanRegistry
		{
			get { return Settings.getBool("ScanRegistry", true); }
			set { Settings.setBool("ScanRegistry", value); }
		}

		/// <summary>
		/// Kept as lines "1|text" (ticked) or "0|text".
		/// </summary>
		public static List<SearchExceptionItem> SearchExceptions
		{
			get
			{
				return (from line in (Settings.get("SearchExceptions", new string[0]) as string[]) ?? new string[0]
				where line.Length > 2
				select new SearchExceptionItem { IsChecked = line[0] == '1', Text = line.Substring(2) }).ToList();
			}
			set
			{
				Settings.set("SearchExceptions", (from item in value
				select (item.IsChecked ? "1|" : "0|") + item.Text).ToArray(), RegistryValueKind.MultiString);
			}
		}

		/// <summary>
		/// Cleans at once when a search started at the program's start is done.
		/// </summary>
		public static bool AutoClean
		{
			get { return Settings.getBool("AutoClean", false); }
			set { Settings.setBool("AutoClean", value); }
		}

		private static object get(string name, object defaultValue)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Settings.KEY))
			{
				object value = (key == null) ? null : key.GetValue(name);
				return value ?? defaultValue;
			}
		}

		private static void set(string name, object value, RegistryValueKind kind = RegistryValueKind.String)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings.KEY))
			{
				key.SetValue(name, value, kind);
			}
		}

		private static bool getBool(string name, bool defaultValue)
		{
			return Convert.ToInt32(Settings.get(name, defaultValue ? 1 : 0)) != 0;
		}

		private static void setBool(string name, bool value)
		{
			Settings.set(name, value ? 1 : 0, RegistryValueKind.DWord);
		}

		private static T getEnum<T>(string name, T defaultValue) where T : struct
		{
			T value;
			return Enum.TryParse<T>(Settings.get(name, string.Empty) as string, out value) ? value : defaultValue;
		}
	}
}
