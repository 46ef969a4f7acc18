using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WashAndGo.Controls
{
	/// <summary>
	/// One step of the cleaning: a title with a mark showing whether the step runs or is done, and
	/// below it the elements the step adds (progress bars, texts, links).
	/// </summary>
	public partial class Status : UserControl
	{
		public enum StatusTypes
		{
			Ready,
			Loading
		}

		private Status.StatusTypes m_currentStatus;

		public Status()
		{
			this.InitializeComponent();
			this.CurrentStatus = Status.StatusTypes.Ready;
		}

		public string Title
		{
			get { return this.m_title.Text; }
			set { this.m_title.Text = value; }
		}

		/// <summary>
		/// Loading shows an hourglass before the title, Ready a tick.
		/// </summary>
		public Status.StatusTypes CurrentStatus
		{
			get
			{
				return this.m_currentStatus;
			}
			set
			{
				this.m_currentStatus = value;
				this.m_state.Text = (value == Status.StatusTypes.Loading) ? "\u231B" : "\u2714";
				this.m_state.Foreground = (value == Status.StatusTypes.Loading) ? Brushes.DarkOrange : Brushes.Green;
			}
		}

		public void AddStatus(UIElement element)
		{
			this.m_items.Children.Add(element);
		}

		public void RemoveStatus(UIElement element)
		{
			this.m_items.Children.Remove(element);
		}

		public void Clear()
		{
			this.m_items.Children.Clear();
		}
	}
}
