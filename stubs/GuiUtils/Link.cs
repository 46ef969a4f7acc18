// Stand-in for the GuiUtils library: a link, an underlined text that raises Click when it is clicked with the left button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GuiUtils
{
    public class Link : TextBlock
    {
        public event MouseButtonEventHandler Click;

        public Link()
        {
            this.Cursor = Cursors.Hand;
            this.Foreground = SystemColors.HotTrackBrush;
            this.TextDecorations = System.Windows.TextDecorations.Underline;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (this.Click != null)
            {
                this.Click(this, e);
            }
        }
    }
}
