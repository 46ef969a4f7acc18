using System.Collections.Generic;
using System.Windows;

namespace WashAndGo.Dialog
{
	/// <summary>
	/// Lists texts (file paths, program names) with a button that closes the window.
	/// </summary>
	public partial class StringList : Window
	{
		public StringList(List<string> items)
		{
			this.InitializeComponent();
			if (MainWindow.Handle != null && MainWindow.Handle.IsVisible)
			{
				this.Owner = MainWindow.Handle;
			}
			this.Title = Settings.Language.GetEntry("dlg.dialog.stringlist.title");
			this.m_close.Content = Settings.Language.GetEntry("dlg.dialog.stringlist.close");
			this.m_items.ItemsSource = items;
		}
	}
}
