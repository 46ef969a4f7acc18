using System.Windows;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace WashAndGo.Dialog
{
	/// <summary>
	/// The questions before the first cleaning: back up? shred? clean the registry? OK saves the
	/// answers (DialogResult true), Cancel leaves the settings as they were (false).
	/// </summary>
	public partial class InitQuestions : Window
	{
		public InitQuestions()
		{
			this.InitializeComponent();
			// WPF refuses an Owner that has never been shown.
			if (MainWindow.Handle != null && MainWindow.Handle.IsVisible)
			{
				this.Owner = MainWindow.Handle;
			}
			this.Title = Settings.Language.GetEntry("dlg.dialog.initquestions.title");
			this.m_text.Text = Settings.Language.GetEntry("dlg.dialog.initquestions.text");
			this.m_backupText.Text = Settings.Language.GetEntry("dlg.dialog.initquestions.backup");
			this.m_shredText.Text = Settings.Language.GetEntry("dlg.dialog.initquestions.shred");
			this.m_registryText.Text = Settings.Language.GetEntry("dlg.dialog.initquestions.registry");
			this.m_ok.Content = Settings.Language.GetEntry("dlg.dialog.initquestions.ok");
			this.m_cancel.Content = Settings.Language.GetEntry("dlg.dialog.initquestions.cancel");
			this.m_backup.IsChecked = Settings.UseBackups;
			// Ticked only for Zeros. Any other method shows unticked, and OK then stores Deletion.
			this.m_shred.IsChecked = (Settings.DeleteMethod == DeleteMethods.Zeros);
			this.m_registry.IsChecked = Settings.ScanRegistry;
		}

		private void m_ok_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is bool?, so == true reads an indeterminate box as false.
			Settings.UseBackups = (this.m_backup.IsChecked == true);
			Settings.DeleteMethod = (this.m_shred.IsChecked == true) ? DeleteMethods.Zeros : DeleteMethods.Deletion;
			Settings.ScanRegistry = (this.m_registry.IsChecked == true);
			// Setting DialogResult also closes the window.
			this.DialogResult = true;
		}
	}
}
