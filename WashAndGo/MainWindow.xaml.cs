using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WashAndGo.Forms;
using WashAndGo.Forms.Cleaner;

namespace WashAndGo
{
	/// <summary>
	/// The program's window: shows one form at a time, the cleaner screen first, and starts the
	/// first search.
	/// </summary>
	public partial class MainWindow : Window
	{
		private FormSwitcher m_formSwitcher;

		private Main m_cleaner;

		private Overview m_overview = new Overview();

		private SettingsForm m_settings = new SettingsForm();

		/// <summary>
		/// The form that was shown when the settings were opened, shown again when they close.
		/// </summary>
		private UserControl m_beforeSettings;

		public static MainWindow Handle
		{
			get;
			private set;
		}

		public MainWindow()
		{
			MainWindow.Handle = this;
			this.InitializeComponent();
			this.m_formSwitcher = new FormSwitcher(this.m_host);
			this.m_cleaner = new Main();
			this.m_cleaner.FormSwitcher = this.m_formSwitcher;
			this.m_formSwitcher.ShowForm(this.m_cleaner);
			Settings.LanguageChanged += delegate(object o, EventArgs e)
			{
				this.setLang();
			};
			this.setLang();
			// As Main's reclean does; with AutoClean, Main cleans as soon as the search is done.
			Main.Force = Settings.AutoClean;
			Main.CurrentSearch.SearchExceptions = (from item in Settings.SearchExceptions
			where item.IsChecked
			select item.Text).ToArray();
			Main.CurrentSearch.ScanRegistry = Settings.ScanRegistry;
			Main.CurrentSearch.Start();
		}

		private void setLang()
		{
			this.Title = Settings.Language.GetEntry("dlg.mainwindow.title");
		}

		public void GoToCleaner()
		{
			this.m_formSwitcher.ShowForm(this.m_cleaner);
		}

		public void GoToOverview()
		{
			this.m_formSwitcher.ShowForm(this.m_overview, FormSwitcher.MoveingTypes.FROM_LEFT);
		}

		public void GoToSettings()
		{
			if (this.m_host.Content != this.m_settings)
			{
				this.m_beforeSettings = (UserControl)this.m_host.Content;
			}
			this.m_formSwitcher.ShowForm(this.m_settings);
		}

		/// <summary>
		/// The settings form holds the automation option, AutoClean.
		/// </summary>
		public void GoToAutomation()
		{
			this.GoToSettings();
		}

		/// <summary>
		/// Called by the settings form when it closes.
		/// </summary>
		public void GoBackFromSettings()
		{
			this.m_formSwitcher.ShowForm(this.m_beforeSettings, FormSwitcher.MoveingTypes.FROM_LEFT);
		}
	}
}
