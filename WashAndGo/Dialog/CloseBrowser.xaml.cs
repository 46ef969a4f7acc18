using System.Collections.Generic;
using System.Windows;

namespace WashAndGo.Dialog
{
	/// <summary>
	/// Asks what to do with the running browsers whose traces are to be cleaned. Action is the
	/// button pressed, Temporary when the window is closed otherwise; with "remember my choice" the
	/// action is saved and the question is not asked again.
	/// </summary>
	public partial class CloseBrowser : Window
	{
		public enum Actions
		{
			CloseBrowser,
			Temporary,
			CloseWashAndGo
		}

		public CloseBrowser()
		{
			this.InitializeComponent();
			if (MainWindow.Handle != null && MainWindow.Handle.IsVisible)
			{
				this.Owner = MainWindow.Handle;
			}
			this.Action = CloseBrowser.Actions.Temporary;
			this.Title = Settings.Language.GetEntry("dlg.dialog.closebrowser.title");
			this.m_text.Text = Settings.Language.GetEntry("dlg.dialog.closebrowser.text");
			this.m_closeBrowser.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.closebrowser");
			this.m_temporary.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.temporary");
			this.m_closeWashAndGo.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.closewashandgo");
			this.m_remember.Content = Settings.Language.GetEntry("dlg.dialog.closebrowser.remember");
		}

		public bool Chrome { get; set; }

		public bool InternetExplorer { get; set; }

		public bool FireFox { get; set; }

		public bool Opera { get; set; }

		public bool Safari { get; set; }

		public CloseBrowser.Actions Action
		{
			get;
			private set;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The browsers are set after the constructor, so they are named here.
			List<string> browsers = new List<string>();
			if (this.Chrome)
			{
				browsers.Add("Google Chrome");
			}
			if (this.InternetExplorer)
			{
				browsers.Add("Internet Explorer");
			}
			if (this.FireFox)
			{
				browsers.Add("Mozilla Firefox");
			}
			if (this.Opera)
			{
				browsers.Add("Opera");
			}
			if (this.Safari)
			{
				browsers.Add("Safari");
			}
			this.m_browsers.Text = string.Join("\n", browsers);
		}

		private void m_closeBrowser_Click(object sender, RoutedEventArgs e)
		{
			this.choose(CloseBrowser.Actions.CloseBrowser);
		}

		private void m_temporary_Click(object sender, RoutedEventArgs e)
		{
			this.choose(CloseBrowser.Actions.Temporary);
		}

		private void m_closeWashAndGo_Click(object sender, RoutedEventArgs e)
		{
			this.choose(CloseBrowser.Actions.CloseWashAndGo);
		}

		private void choose(CloseBrowser.Actions action)
		{
			this.Action = action;
			if (this.m_remember.IsChecked == true)
			{
				Settings.BrowserAction = action;
				Settings.ShowBrowserActionDialog = false;
			}
			this.Close();
		}
	}
}
