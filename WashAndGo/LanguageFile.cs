using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WashAndGo
{
	/// <summary>
	/// The texts of one language, read from NAME.lang beside the program: lines "key=value" (the key
	/// ends at the first '=', "\n" in a value is a line break); empty lines and lines starting with
	/// '#' are skipped.
	/// </summary>
	public class LanguageFile
	{
		private readonly Dictionary<string, string> m_entries = new Dictionary<string, string>();

		public LanguageFile(string name)
		{
			this.Name = name;
			foreach (string line in File.ReadAllLines(LanguageFile.getPath(name)))
			{
				int index = line.IndexOf('=');
				if (index > 0 && !line.StartsWith("#"))
				{
					this.m_entries[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim().Replace("\\n", "\n");
				}
			}
		}

		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// The names of the language files beside the program.
		/// </summary>
		public static string[] GetNames()
		{
			return (from file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.lang")
			select Path.GetFileNameWithoutExtension(file)).ToArray();
		}

		public static bool Exists(string name)
		{
			return File.Exists(LanguageFile.getPath(name));
		}

		/// <summary>
		/// Throws KeyNotFoundException when the file has no such key.
		/// </summary>
		public string GetEntry(string key)
		{
			string value;
			if (!this.m_entries.TryGetValue(key, out value))
			{
				throw new KeyNotFoundException(string.Format("The language {0} has no text {1}", this.Name, key));
			}
			return value;
		}

		private static string getPath(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".lang");
		}
	}
}
