using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WashAndGo.Dialog;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace WashAndGo.Forms
{
	/// <summary>
	/// Every setting a user sets, the automation option (AutoClean) among them. Save stores them,
	/// Cancel drops the changes; both go back to the form shown before.
	/// </summary>
	public partial class SettingsForm : UserControl
	{
		public SettingsForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs each time the form is shown, so it holds the settings as they are now.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Texts first, so a language saved earlier shows from this showing on.
			this.setLang();
			// The items must be set before SelectedItem, or there is nothing for the name to
			// match.
			this.m_language.ItemsSource = LanguageFile.GetNames();
			this.m_language.SelectedItem = Settings.Language.Name;
			this.m_autoClean.IsChecked = Settings.AutoClean;
			this.m_scanRegistry.IsChecked = Settings.ScanRegistry;
			this.m_shred.IsChecked = (Settings.DeleteMethod == DeleteMethods.Zeros);
			this.m_useBackups.IsChecked = Settings.UseBackups;
			this.m_password.Password = Settings.BackupPassword;
			this.m_maxSize.Text = Settings.MaxFileSizeInGB.ToString();
			this.m_saveBackups.Text = Settings.SaveBackups.ToString();
			// The combo box's item order has to follow CloseBrowser.Actions' values, since the
			// index is the enum's number.
			this.m_browserAction.SelectedIndex = (int)Settings.BrowserAction;
			this.m_showBrowserActionDialog.IsChecked = Settings.ShowBrowserActionDialog;
			// Loaded runs on every showing; without clearing, the rows would pile up.
			this.m_searchExceptions.Children.Clear();
			foreach (SearchExceptionItem item in Settings.SearchExceptions)
			{
				this.addSearchException(item.Text, item.IsChecked);
			}
		}

		private void setLang()
		{
			this.m_title.Text = Settings.Language.GetEntry("dlg.forms.settingsform.title");
			this.m_languageText.Text = Settings.Language.GetEntry("dlg.forms.settingsform.language");
			this.m_autoClean.Content = Settings.Language.GetEntry("dlg.forms.settingsform.autoclean");
			this.m_scanRegistry.Content = Settings.Language.GetEntry("dlg.forms.settingsform.scanregistry");
			this.m_shred.Content = Settings.Language.GetEntry("dlg.forms.settingsform.shred");
			this.m_useBackups.Content = Settings.Language.GetEntry("dlg.forms.settingsform.usebackups");
			this.m_passwordText.Text = Settings.Language.GetEntry("dlg.forms.settingsform.password");
			this.m_maxSizeText.Text = Settings.Language.GetEntry("dlg.forms.settingsform.maxsize");
			this.m_saveBackupsText.Text = Settings.Language.GetEntry("dlg.forms.settingsform.savebackups");
			this.m_browserActionText.Text = Settings.Language.GetEntry("dlg.forms.settingsform.browseraction");
			this.m_actionCloseBrowser.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.closebrowser");
			this.m_actionTemporary.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.temporary");
			this.m_actionCloseWashAndGo.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.closewashandgo");
			this.m_showBrowserActionDialog.Content = Settings.Language.GetEntry("dlg.forms.settingsform.showbrowseractiondialog");
			this.m_searchExceptionsText.Text = Settings.Language.GetEntry("dlg.forms.settingsform.searchexceptions");
			this.m_add.Content = Settings.Language.GetEntry("dlg.forms.settingsform.add");
			this.m_save.Content = Settings.Language.GetEntry("dlg.forms.settingsform.save");
			this.m_cancel.Content = Settings.Language.GetEntry("dlg.forms.settingsform.cancel");
		}

		/// <summary>
		/// A row with the exception's tick box and a button that removes the row.
		/// </summary>
		private void addSearchException(string text, bool isChecked)
		{
			StackPanel row = new StackPanel();
			row.Orientation = Orientation.Horizontal;
			row.Margin = new Thickness(0.0, 2.0, 0.0, 2.0);
			CheckBox checkBox = new CheckBox();
			checkBox.Content = text;
			checkBox.IsChecked = isChecked;
			checkBox.VerticalAlignment = VerticalAlignment.Center;
			row.Children.Add(checkBox);
			Button remove = new Button();
			remove.Content = "\u2715";
			remove.Padding = new Thickness(5.0, 0.0, 5.0, 0.0);
			remove.Margin = new Thickness(8.0, 0.0, 0.0, 0.0);
			// The handler captures this row, so the button removes only its own row.
			remove.Click += delegate(object o, RoutedEventArgs e)
			{
				this.m_searchExceptions.Children.Remove(row);
			};
			row.Children.Add(remove);
			this.m_searchExceptions.Children.Add(row);
		}

		private void m_add_Click(object sender, RoutedEventArgs e)
		{
			// Whitespace-only text is ignored. Duplicates are allowed.
			if (this.m_newSearchException.Text.Trim().Length > 0)
			{
				this.addSearchException(this.m_newSearchException.Text.Trim(), true);
				this.m_newSearchException.Clear();
			}
		}

		private void m_save_Click(object sender, RoutedEventArgs e)
		{
			int number;
			Settings.AutoClean = (this.m_autoClean.IsChecked == true);
			Settings.ScanRegistry = (this.m_scanRegistry.IsChecked == true);
			Settings.DeleteMethod = (this.m_shred.IsChecked == true) ? DeleteMethods.Zeros : DeleteMethods.Deletion;
			Settings.UseBackups = (this.m_useBackups.IsChecked == true);
			Settings.BackupPassword = this.m_password.Password;
			// Anything but a positive number means no limit, or keep all.
			Settings.MaxFileSizeInGB = (int.TryParse(this.m_maxSize.Text, out number) && number > 0) ? number : 0;
			Settings.SaveBackups = (int.TryParse(this.m_saveBackups.Text, out number) && number > 0) ? number : 0;
			Settings.BrowserAction = (CloseBrowser.Actions)this.m_browserAction.SelectedIndex;
			Settings.ShowBrowserActionDialog = (this.m_showBrowserActionDialog.IsChecked == true);
			// Rows are read in shown order. Each row's first child must be the CheckBox that
			// addSearchException puts there.
			Settings.SearchExceptions = (from row in this.m_searchExceptions.Children.OfType<StackPanel>()
			let checkBox = (CheckBox)row.Children[0]
			select new SearchExceptionItem { IsChecked = checkBox.IsChecked == true, Text = (string)checkBox.Content }).ToList();
			string language = this.m_language.SelectedItem as string;
			// A new LanguageFile is loaded only when the name changed.
			if (language != null && language != Settings.Language.Name)
			{
				Settings.Language = new LanguageFile(language);
			}
			MainWindow.Handle.GoBackFromSettings();
		}

		private void m_cancel_Click(object sender, RoutedEventArgs e)
		{
			// Nothing was written to Settings before Save, so leaving is enough to drop the
			// changes.
			MainWindow.Handle.GoBackFromSettings();
		}
	}
}
