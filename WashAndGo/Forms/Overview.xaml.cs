using System;
using System.Windows;
using System.Windows.Controls;

namespace WashAndGo.Forms
{
	/// <summary>
	/// The start page: when the last cleaning was, and the ways to the cleaner screen and the
	/// settings.
	/// </summary>
	public partial class Overview : UserControl
	{
		public Overview()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs each time the form is shown, so the texts are up to date.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.m_title.Text = Settings.Language.GetEntry("dlg.forms.overview.title");
			DateTime lastClean = Settings.LastClean;
			this.m_lastClean.Text = string.Format(Settings.Language.GetEntry("dlg.forms.overview.lastclean"), (lastClean == DateTime.MinValue) ? Settings.Language.GetEntry("dlg.forms.overview.never") : lastClean.ToString("g"));
			this.m_cleaner.Content = Settings.Language.GetEntry("dlg.forms.overview.cleaner");
			this.m_settings.Content = Settings.Language.GetEntry("dlg.forms.overview.settings");
		}

		private void m_cleaner_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Handle.GoToCleaner();
		}

		private void m_settings_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Handle.GoToSettings();
		}
	}
}
