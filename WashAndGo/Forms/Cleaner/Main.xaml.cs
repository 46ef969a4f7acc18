using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WashAndGo.Dialog;
using WashAndGo.Api;
using WashAndGo.Api.Results.ResultTree;
using WashAndGo.Controls;

namespace WashAndGo.Forms.Cleaner
{
	public partial class Main : UserControl
	{
		public delegate void RecleanEventHandler(bool force, bool ignoreBrowser);

		/// <summary>
		/// Set to reclean once a search or clean finishes, and cleared when a reclean begins.
		/// </summary>
		public static Main.RecleanEventHandler Clean = null;

		private SearchHelper m_searchHelper;

		private Backup m_backup;

		private ProgressBar m_backupProgressBar;

		private TextBlock m_backupInfoText;

		private Api.Cleaner m_cleaner;

		private ProgressBar m_cleanerProgressBar;

		private TextBlock m_cleanerInfoText;

		private bool m_ignoreBrowser;

		public GuiUtils.FormSwitcher FormSwitcher
		{
			get;
			set;
		}

		public static bool Force
		{
			get;
			set;
		}

		private static Search s_currentSearch = new Search(Log.ErrorHandler, "WashAndGo", App.SHREDDER_LOCK);

		public static event EventHandler CurrentSearchChanged;

		/// <summary>
		/// Setting raises CurrentSearchChanged with the new search as sender and null args.
		/// </summary>
		public static Search CurrentSearch
		{
			get
			{
				return s_currentSearch;
			}
			set
			{
				Main.s_currentSearch = value;
				if (Main.CurrentSearchChanged != null)
				{
					Main.CurrentSearchChanged(value, null);
				}
			}
		}

		public Main()
		{
			this.InitializeComponent();
			this.init();
			Main.CurrentSearchChanged += new EventHandler(this.Main_CurrentSearchChanged);
			Settings.LanguageChanged += delegate(object o, EventArgs e)
			{
				this.setLang();
			};
			this.setLang();
		}

		private void setLang()
		{
			// The first missing entry stops the loop, and the remaining texts keep their earlier
			// values.
			try
			{
				this.m_title.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.title");
				this.m_status.Title = Settings.Language.GetEntry("dlg.forms.cleaner.main.status.text");
				this.m_manuelText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.manuel.text");
				this.m_cleanerStart.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.cleaner.start");
				this.m_cleanerStart2.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.cleaner.start2");
				this.m_backupStatus.Title = Settings.Language.GetEntry("dlg.forms.cleaner.main.backupstatus.text");
				this.m_cleanerStatus.Title = Settings.Language.GetEntry("dlg.forms.cleaner.main.cleanerstatus.text");
				this.m_automationLinkInfo.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.automationlink.info");
				this.m_automationLink.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.automationlink.text");
				this.m_ignoredAppsInfo.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.ignoredapps.info");
				this.m_ignoredApps.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.ignoredapps.text");
				this.m_filesNotDeleted.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.files.not,deleted.text");
				this.m_filesNotDeleted2.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.files.not,deleted.text2");
				this.m_restart.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.restart.text");
				this.m_showDeleteList.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.show.delete.list.text");
				this.m_protocolText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.protocol.text");
				this.m_reclean.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.reclean.text");
				this.m_backText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.back.text");
			}
			catch
			{
			}
		}

		private void Main_CurrentSearchChanged(object sender, EventArgs e)
		{
			this.init();
		}

		/// <summary>
		/// Rebuilds the helper for the current search. A search that is already DONE shows the
		/// buttons at once instead of waiting for Finished.
		/// </summary>
		private void init()
		{
			this.m_searchHelper = new SearchHelper(Main.CurrentSearch, this.m_status);
			this.m_searchHelper.Search.Finished += new EventHandler(this.Search_StatusChanged);
			if (this.m_searchHelper.Search.Status == StatusTypes.DONE)
			{
				this.m_buttons.Visibility = Visibility.Visible;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The constructor already calls init, so this only runs while the helper is still
			// null.
			if (this.m_searchHelper == null)
			{
				this.init();
			}
		}

		/// <summary>
		/// Subscribed to Search.Finished. When Force is set, a reclean is in progress, so cleaning
		/// starts at once and Clean stays null. Otherwise Clean is offered for the next reclean.
		/// </summary>
		private void Search_StatusChanged(object sender, EventArgs e)
		{
			if (Main.CurrentSearch.Status == StatusTypes.DONE)
			{
				// Invoke moves to the UI thread because the controls are touched here.
				this.Dispatcher.Invoke(new ThreadStart(delegate()
				{
					m_buttons.Visibility = Visibility.Visible;
					m_status.CurrentStatus = Status.StatusTypes.Ready;
					if (Force == true)
					{
						this.m_cleaning_Click(null, null);
						// Force is reset only after the click handler returns, including the path
						// where the app closes.
						Force = false;
						return;
					}
					Main.Clean = new RecleanEventHandler(this.reclean);
				}));
			}
		}

		private void m_buttons_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Fades the buttons in each time the grid becomes visible.
			if (sender == this.m_buttons && (bool)e.NewValue)
			{
				(base.FindResource("ButtonsFadeIn") as Storyboard).Begin(this);
			}
		}

		private void m_checkResults_Click(object sender, RoutedEventArgs e)
		{
			// Both Done and Canceled slide this screen back in from the bottom.
			IResultTreeNode childNodeWithName = Main.CurrentSearch.ResultsTree.GetChildNodeWithName("SEARCH");
			CheckSearchResult checkSearchResult = new CheckSearchResult(childNodeWithName, true);
			checkSearchResult.Done += delegate(object o, EventArgs eventArgs)
			{
				this.FormSwitcher.ShowForm(this, FormSwitcher.MoveingTypes.FROM_BOTTOM);
			};
			checkSearchResult.Canceled += delegate(object o, EventArgs eventArgs)
			{
				this.FormSwitcher.ShowForm(this, FormSwitcher.MoveingTypes.FROM_BOTTOM);
			};
			this.FormSwitcher.ShowForm(checkSearchResult);
		}

		private void m_cleaning_Click(object sender, RoutedEventArgs e)
		{
			this.m_buttons.Visibility = Visibility.Collapsed;
			// Recorded before any prompt, so it is set even if cleaning is abandoned below.
			Settings.LastClean = DateTime.Now;
			if (Settings.DoInitQuestions)
			{
				InitQuestions initQuestions = new InitQuestions();
				// Only a true result turns the questions off. False or null asks again next time.
				if (initQuestions.ShowDialog() == true)
				{
					Settings.DoInitQuestions = false;
				}
			}
			// A single process snapshot is shared by all five browser checks.
			Process[] processes = Process.GetProcesses();
			CheckProcesses chrome = new CheckProcesses(CheckProcesses.CHROME, processes);
			CheckProcesses internetExplorer = new CheckProcesses(CheckProcesses.INTERNETEXPLORER, processes);
			CheckProcesses firefox = new CheckProcesses(CheckProcesses.FIREFOX, processes);
			CheckProcesses opera = new CheckProcesses(CheckProcesses.OPERA, processes);
			CheckProcesses safari = new CheckProcesses(CheckProcesses.SAFARI, processes);
			if (chrome.IsRunning || internetExplorer.IsRunning || firefox.IsRunning || opera.IsRunning || safari.IsRunning)
			{
				List<long> list = new List<long>();
				if (chrome.IsRunning)
				{
					list.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.ChromeIds()));
				}
				if (internetExplorer.IsRunning)
				{
					list.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.InternetExplorerIds()));
				}
				if (firefox.IsRunning)
				{
					list.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.FirefoxIds()));
				}
				if (opera.IsRunning)
				{
					list.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.OperaIds()));
				}
				if (safari.IsRunning)
				{
					list.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.SafariIds()));
				}
				// Only ids the search actually found are kept. If none remain, no browser handling
				// happens.
				if (Main.CurrentSearch != null)
				{
					list = Main.CurrentSearch.RemoveIdsNotFound(list);
				}
				if (list.Count > 0)
				{
					// The saved action applies unless the dialog is shown. The dialog is skipped
					// while m_ignoreBrowser is set.
					CloseBrowser.Actions action = Settings.BrowserAction;
					if (!this.m_ignoreBrowser && Settings.ShowBrowserActionDialog)
					{
						CloseBrowser closeBrowser = new CloseBrowser();
						closeBrowser.Chrome = chrome.IsRunning;
						closeBrowser.InternetExplorer = internetExplorer.IsRunning;
						closeBrowser.FireFox = firefox.IsRunning;
						closeBrowser.Opera = opera.IsRunning;
						closeBrowser.Safari = safari.IsRunning;
						closeBrowser.ShowDialog();
						action = closeBrowser.Action;
					}
					this.m_ignoreBrowser = false;
					// Closes the main window and abandons cleaning, leaving the buttons collapsed.
					if (action == CloseBrowser.Actions.CloseWashAndGo)
					{
						MainWindow.Handle.Close();
						return;
					}
					if (action == CloseBrowser.Actions.Temporary)
					{
						// The browsers' ids go onto the search's temporary blacklist instead of
						// the browsers being closed.
						this.m_searchHelper.Search.TemporaryBlacklistedIds.AddRange(list);
					}
					else if (action == CloseBrowser.Actions.CloseBrowser)
					{
						if (chrome.IsRunning)
						{
							chrome.Kill();
						}
						if (internetExplorer.IsRunning)
						{
							internetExplorer.Kill();
						}
						if (firefox.IsRunning)
						{
							firefox.Kill();
						}
						if (opera.IsRunning)
						{
							opera.Kill();
						}
						if (safari.IsRunning)
						{
							safari.Kill();
						}
					}
				}
			}
			// With backups on, cleaning is started from m_backup_Finished, and the cleaner is
			// created from the backup. The return keeps cleaning from starting before the backup
			// ends.
			if (Settings.UseBackups)
			{
				this.m_backupStatus.Visibility = Visibility.Visible;
				this.m_backupProgressBar = new ProgressBar();
				this.m_backupProgressBar.MinWidth = 200.0;
				this.m_backupStatus.AddStatus(this.m_backupProgressBar);
				this.m_backupInfoText = new TextBlock();
				this.m_backupInfoText.Margin = new Thickness(15.0, 0.0, 0.0, 0.0);
				this.m_backupInfoText.MaxWidth = 500.0;
				this.m_backupInfoText.TextWrapping = TextWrapping.Wrap;
				this.m_backupStatus.AddStatus(this.m_backupInfoText);
				this.m_backup = Main.CurrentSearch.CreateBackup();
				if (Settings.HasBackupPassword)
				{
					this.m_backup.UserDefinedPassword = Settings.BackupPassword;
				}
				if (Settings.MaxFileSizeInGB == 0)
				{
					this.m_backup.MaxBackupFileSize = long.MaxValue;
				}
				else
				{
					// A setting of 0 means no limit. Otherwise it is converted from GB to bytes as
					// a long, e.g. 4 gives 4,294,967,296, which is beyond the int range.
					this.m_backup.MaxBackupFileSize = Settings.MaxFileSizeInGB * 1024L * 1024L * 1024L;
				}
				this.m_backup.StatusChanged += new EventHandler(this.m_backup_StatusChanged);
				this.m_backup.Finished += new EventHandler(this.m_backup_Finished);
				this.m_backup.Start();
				this.m_backupStatus.CurrentStatus = Status.StatusTypes.Loading;
				return;
			}
			// Swaps the first character of the translated title for "2" when no backup step runs.
			// The title must hold at least one character, or Substring(1) throws.
			this.m_cleanerStatus.Title = string.Format("2{0}", this.m_cleanerStatus.Title.Substring(1));
			this.m_cleaner = this.m_searchHelper.Search.CreateClean(Settings.DeleteMethod);
			this.startCleaner();
		}

		private void m_backup_StatusChanged(object sender, EventArgs e)
		{
			this.Dispatcher.Invoke(new ThreadStart(delegate()
			{
				// With a byte count of 0, the maximum falls back to 100 so the percentage never
				// divides by zero. An offset outside 0..BytesCount shows as 0, e.g. 512 of 2048
				// bytes gives 25%.
				this.m_backupProgressBar.Maximum = ((this.m_backup.BytesCount > 0.0) ? this.m_backup.BytesCount : 100.0);
				this.m_backupProgressBar.Value = ((this.m_backup.CurrentBytesOffset > 0.0 && this.m_backup.CurrentBytesOffset <= this.m_backup.BytesCount) ? this.m_backup.CurrentBytesOffset : 0.0);
				this.m_backupInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.back.info.text"), (int)(this.m_backupProgressBar.Value / this.m_backupProgressBar.Maximum * 100.0));
			}));
		}

		private void m_backup_Finished(object sender, EventArgs e)
		{
			this.Dispatcher.Invoke(new ThreadStart(delegate()
			{
				this.m_backupStatus.RemoveStatus(this.m_backupProgressBar);
				// 0 and 1 have their own texts. Any other value is formatted in as a count.
				if (Settings.SaveBackups == 0)
				{
					this.m_backupInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.savebackup.1");
				}
				else if (Settings.SaveBackups == 1)
				{
					this.m_backupInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.savebackup.2");
				}
				else
				{
					this.m_backupInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.savebackup.3"), Settings.SaveBackups);
				}
				this.m_backupStatus.CurrentStatus = Status.StatusTypes.Ready;
				GuiUtils.Link item = new GuiUtils.Link
				{
					Margin = new Thickness(15.0, 0.0, 0.0, 0.0),
					Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.backup.config"),
					HorizontalAlignment = HorizontalAlignment.Left
				};
				item.Click += delegate(object o, MouseButtonEventArgs eventArgs)
				{
					MainWindow.Handle.GoToSettings();
				};
				this.m_backupStatus.AddStatus(item);
				this.m_cleaner = this.m_backup.CreateClean(Settings.DeleteMethod);
				this.startCleaner();
			}));
		}

		private void startCleaner()
		{
			this.m_cleanerStatus.Visibility = Visibility.Visible;
			this.m_cleanerProgressBar = new ProgressBar();
			this.m_cleanerProgressBar.MinWidth = 200.0;
			this.m_cleanerProgressBar.Value = 0.0;
			this.m_cleanerProgressBar.Maximum = 100.0;
			this.m_cleanerStatus.AddStatus(this.m_cleanerProgressBar);
			this.m_cleanerInfoText = new TextBlock();
			this.m_cleanerInfoText.Margin = new Thickness(15.0, 0.0, 0.0, 0.0);
			this.m_cleanerInfoText.MaxWidth = 500.0;
			this.m_cleanerInfoText.TextWrapping = TextWrapping.Wrap;
			this.m_cleanerStatus.AddStatus(this.m_cleanerInfoText);
			this.m_cleaner.StatusChanged += new EventHandler(this.m_cleaner_StatusChanged);
			this.m_cleaner.Finished += new EventHandler(this.m_cleaner_Finished);
			// The registry setting is copied onto the search before the cleaner starts.
			Main.CurrentSearch.ScanRegistry = Settings.ScanRegistry;
			this.m_cleaner.Start();
			this.m_cleanerStatus.CurrentStatus = Status.StatusTypes.Loading;
		}

		private void m_cleaner_StatusChanged(object sender, EventArgs e)
		{
			this.Dispatcher.Invoke(new ThreadStart(delegate()
			{
				// The percentage is computed in float and truncated, e.g. 37 of 200 traces gives
				// 18. With no traces it stays 0, and the bar maximum is kept at least 1.
				int percent = (this.m_cleaner.TracesToBeDeletedCount > 0L) ? ((int)((float)this.m_cleaner.CurrentOffset / this.m_cleaner.TracesToBeDeletedCount * 100f)) : 0;
				this.m_cleanerProgressBar.Maximum = (this.m_cleaner.TracesToBeDeletedCount != 0L) ? this.m_cleaner.TracesToBeDeletedCount : 1L;
				this.m_cleanerProgressBar.Value = this.m_cleaner.CurrentOffset;
				if (this.m_cleaner.IsCreatingProtocol)
				{
					this.m_cleanerInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.createing.protocol");
					return;
				}
				this.m_cleanerInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.traces.cleaned"), percent);
			}));
		}

		private void m_cleaner_Finished(object sender, EventArgs e)
		{
			// The protocol is built and saved before the dispatcher hop, so the UI thread does not
			// wait on the save.
			CleanProtocol cleanProtocol = this.m_cleaner.CreateCleanProtocol();
			cleanProtocol.Save();
			this.Dispatcher.Invoke(new ThreadStart(delegate()
			{
				// The first title is used above 100 traces or above 50 MB of file garbage.
				if (this.m_cleaner.TracesToBeDeletedCount > 100L || cleanProtocol.FileGarbageMegaBytes > 50L)
				{
					this.m_resultTitle.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.resultTitle.text");
				}
				else
				{
					this.m_resultTitle.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.resultTitle.text2");
				}
				Main.Clean = new RecleanEventHandler(this.reclean);
				this.m_doneInfoText.Text = string.Format(Settings.Language.GetEntry("dlg.forms.cleaner.main.doneInfo.text"), this.m_cleaner.TracesToBeDeletedCount, cleanProtocol.FileGarbageMegaBytes);
				this.m_cleanerStatus.RemoveStatus(this.m_cleanerProgressBar);
				this.m_cleanerStatus.CurrentStatus = Status.StatusTypes.Ready;
				this.m_cleanerInfoText.Text = Settings.Language.GetEntry("dlg.forms.cleaner.main.resultTitle.text2");
				if (this.m_cleaner.GetTempIgnoredNotes().Count() > 0)
				{
					this.m_ignoredAppsStackPanel.Visibility = Visibility.Visible;
				}
				else
				{
					// Hidden, unlike Collapsed, keeps the panel's space in the layout.
					this.m_ignoredAppsStackPanel.Visibility = Visibility.Hidden;
				}
				this.m_reclean.Visibility = Visibility.Visible;
				this.m_doneInfo.Visibility = Visibility.Visible;
				this.m_backButton.Visibility = Visibility.Visible;
				this.m_protocolButton.Visibility = Visibility.Visible;
				if (this.m_cleaner.NotDeletedFiles.Count > 0)
				{
					// Files that could not be removed are queued for deletion at restart, and the
					// restart links are shown.
					this.m_cleaner.DeleteNotDeletedFilesOnRestart();
					this.m_restartInfo.Visibility = Visibility.Visible;
					return;
				}
				this.m_restartInfo.Visibility = Visibility.Collapsed;
			}));
		}

		private void m_automationLink_Click(object sender, MouseButtonEventArgs e)
		{
			MainWindow.Handle.GoToAutomation();
		}

		private void m_backButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Handle.GoToOverview();
		}

		private void m_protocolButton_Click(object sender, RoutedEventArgs e)
		{
			// The report sits next to the backup file, e.g. "b.bak" gives "b.bak.pdf.zip".
			CleanProtocol.OpenPDF(string.Format("{0}.pdf.zip", this.m_cleaner.Backup.BackupFile.LocalPath));
		}

		private void m_showDeleteList_Click(object sender, MouseButtonEventArgs e)
		{
			StringList stringList = new StringList(this.m_cleaner.NotDeletedFiles);
			stringList.ShowDialog();
		}

		private void m_restart_Click(object sender, MouseButtonEventArgs e)
		{
			Utils.SystemRestart();
		}

		private void m_reclean_Click(object sender, MouseButtonEventArgs e)
		{
			this.reclean(false, false);
		}

		private void reclean(bool force, bool ignoreBrowser = false)
		{
			// Consumed by the next cleaning click, which resets it after one use.
			this.m_ignoreBrowser = ignoreBrowser;
			// Cleared so no second reclean is offered until this one's search or clean finishes.
			Main.Clean = null;
			// Makes the new search start cleaning by itself once it finishes.
			Main.Force = true;
			this.Dispatcher.Invoke(new ThreadStart(delegate()
			{
				m_buttons.Visibility = Visibility.Collapsed;
				m_status.Clear();
				m_cleanerStatus.Visibility = Visibility.Collapsed;
				m_cleanerStatus.Clear();
				m_backupStatus.Visibility = Visibility.Collapsed;
				m_backupStatus.Clear();
				this.m_reclean.Visibility = Visibility.Collapsed;
				this.m_doneInfo.Visibility = Visibility.Collapsed;
				this.m_backButton.Visibility = Visibility.Collapsed;
				this.m_protocolButton.Visibility = Visibility.Collapsed;
				// Assigning CurrentSearch raises CurrentSearchChanged, which runs init and
				// subscribes to the new search before Start. That order lets Finished reach
				// Search_StatusChanged.
				Main.CurrentSearch = new Search(Log.ErrorHandler, "WashAndGo", App.SHREDDER_LOCK);
				Main.CurrentSearch.SearchExceptions = (from item in Settings.SearchExceptions
				where item.IsChecked
				select item.Text).ToArray();
				Main.CurrentSearch.ScanRegistry = Settings.ScanRegistry;
				Main.CurrentSearch.Start();
			}));
		}

		private void m_ignoredApps_Click(object sender, MouseButtonEventArgs e)
		{
			List<string> list = (from item in this.m_cleaner.GetTempIgnoredNotes()
			select item.Name).ToList();
			StringList stringList = new StringList(list);
			stringList.ShowDialog();
		}
	}
}
