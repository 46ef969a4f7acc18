/*
 * Shows a Search's progress in a Status control: the constructor adds a running bar and a
 * searching text, sets Loading and subscribes to Finished. On finish, showResult runs on the
 * control's thread, removes the bar, counts traces under the SEARCH node and sets Ready.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WashAndGo.Api;
using WashAndGo.Api.Results.ResultTree;
using WashAndGo.Controls;

namespace WashAndGo
{
	/// <summary>
	/// Shows a search's progress in a status control: Loading with a running bar while it searches,
	/// then the number of traces it found.
	/// </summary>
	public class SearchHelper
	{
		private Status m_status;

		private ProgressBar m_progressBar;

		private TextBlock m_infoText;

		public SearchHelper(Search search, Status status)
		{
			this.Search = search;
			this.m_status = status;
			this.m_progressBar = new ProgressBar();
			this.m_progressBar.MinWidth = 200.0;
			this.m_progressBar.IsIndeterminate = true;
			this.m_infoText = new TextBlock();
			this.m_infoText.Margin = new Thickness(15.0, 0.0, 0.0, 0.0);
			this.m_infoText.Text = Settings.Language.GetEntry("dlg.searchhelper.searching");
			this.m_status.AddStatus(this.m_progressBar);
			this.m_status.AddStatus(this.m_infoText);
			this.m_status.CurrentStatus = Status.StatusTypes.Loading;
			this.Search.Finished += new EventHandler(this.Search_Finished);
			if (this.Search.Status == StatusTypes.DONE)
			{
				this.showResult();
			}
		}

		public Search Search
		{
			get;
			private set;
		}

		private void Search_Finished(object sender, EventArgs e)
		{
			// Invoke runs showResult on the status control's thread and waits for it, since the
			// controls may only be changed there.
			this.m_status.Dispatcher.Invoke(new ThreadStart(this.showResult));
		}

		private void showResult()
		{
			this.m_status.RemoveStatus(this.m_progressBar);
			this.m_infoText.Margin = new Thickness(0.0);
			int count = SearchHelper.countTraces(this.Search.ResultsTree.GetChildNodeWithName("SEARCH"));
			this.m_infoText.Text = string.Format(Settings.Language.GetEntry("dlg.searchhelper.found"), count);
			this.m_status.CurrentStatus = Status.StatusTypes.Ready;
		}

		/// <summary>
		/// The traces below a node: the leaves that are no category.
		/// </summary>
		private static int countTraces(IResultTreeNode node)
		{
			if (node == null)
			{
				return 0;
			}
			// A leaf with Id 0 counts 1, and any other node is summed recursively. So children A
			// (Id 0, no children) and B (holding two such leaves) give 1 + 2 = 3. A childless node
			// with another Id adds 0.
			return node.Children.Sum(child => (child.Id == 0 && !child.Children.Any()) ? 1 : SearchHelper.countTraces(child));
		}
	}
}
