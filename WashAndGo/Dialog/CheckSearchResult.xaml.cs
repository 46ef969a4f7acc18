using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WashAndGo.Api.Results.ResultTree;

namespace WashAndGo.Dialog
{
	/// <summary>
	/// Shows a result tree. When checkable, each category carries a tick box; a category left
	/// unticked is not cleaned. Done keeps the ticks, Canceled puts them back as they were.
	/// </summary>
	public partial class CheckSearchResult : UserControl
	{
		private Dictionary<IResultTreeNode, bool> m_ticksBefore = new Dictionary<IResultTreeNode, bool>();

		private bool m_checkable;

		public event EventHandler Done;

		public event EventHandler Canceled;

		/// <summary>
		/// The node may be null (a failed search): the tree is empty then.
		/// </summary>
		public CheckSearchResult(IResultTreeNode node, bool checkable)
		{
			this.InitializeComponent();
			this.m_checkable = checkable;
			this.m_title.Text = Settings.Language.GetEntry("dlg.dialog.checksearchresult.title");
			this.m_ok.Content = Settings.Language.GetEntry("dlg.dialog.checksearchresult.ok");
			this.m_cancel.Content = Settings.Language.GetEntry("dlg.dialog.checksearchresult.cancel");
			if (node != null)
			{
				this.addItems(this.m_tree.Items, node);
			}
		}

		/// <summary>
		/// Adds the node's children; the items below a child are made when it is first expanded, as
		/// a search may find many thousand traces.
		/// </summary>
		private void addItems(ItemCollection items, IResultTreeNode node)
		{
			foreach (IResultTreeNode child in node.Children)
			{
				TreeViewItem item = new TreeViewItem();
				if (this.m_checkable && child.Id != 0)
				{
					this.m_ticksBefore[child] = child.IsChecked;
					CheckBox checkBox = new CheckBox();
					checkBox.Content = child.Name;
					checkBox.IsChecked = child.IsChecked;
					checkBox.Click += delegate(object o, RoutedEventArgs e)
					{
						child.IsChecked = (checkBox.IsChecked == true);
					};
					item.Header = checkBox;
				}
				else
				{
					item.Header = child.Name;
				}
				if (child.Children.Any())
				{
					item.Items.Add(string.Empty);
					item.Expanded += delegate(object o, RoutedEventArgs e)
					{
						if (item.Items.Count == 1 && item.Items[0] is string)
						{
							item.Items.Clear();
							this.addItems(item.Items, child);
						}
					};
				}
				items.Add(item);
			}
		}

		private void m_ok_Click(object sender, RoutedEventArgs e)
		{
			if (this.Done != null)
			{
				this.Done(this, EventArgs.Empty);
			}
		}

		private void m_cancel_Click(object sender, RoutedEventArgs e)
		{
			foreach (KeyValuePair<IResultTreeNode, bool> tick in this.m_ticksBefore)
			{
				tick.Key.IsChecked = tick.Value;
			}
			if (this.Canceled != null)
			{
				this.Canceled(this, EventArgs.Empty);
			}
		}
	}
}
