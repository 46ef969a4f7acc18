// Stand-in for the GuiUtils library: shows one form (UserControl) at a time in its host, sliding each new one in from a side.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GuiUtils
{
    public class FormSwitcher
    {
        public enum MoveingTypes
        {
            FROM_RIGHT,
            FROM_LEFT,
            FROM_TOP,
            FROM_BOTTOM
        }

        private readonly ContentControl m_host;

        public FormSwitcher(ContentControl host)
        {
            this.m_host = host;
            this.m_host.ClipToBounds = true;
        }

        public void ShowForm(UserControl form)
        {
            this.ShowForm(form, MoveingTypes.FROM_RIGHT);
        }

        public void ShowForm(UserControl form, MoveingTypes moveingType)
        {
            TranslateTransform transform = new TranslateTransform();
            form.RenderTransform = transform;
            this.m_host.Content = form;
            DependencyProperty property = TranslateTransform.XProperty;
            double from = this.m_host.ActualWidth;
            if (moveingType == MoveingTypes.FROM_LEFT)
            {
                from = -this.m_host.ActualWidth;
            }
            else if (moveingType == MoveingTypes.FROM_TOP)
            {
                property = TranslateTransform.YProperty;
                from = -this.m_host.ActualHeight;
            }
            else if (moveingType == MoveingTypes.FROM_BOTTOM)
            {
                property = TranslateTransform.YProperty;
                from = this.m_host.ActualHeight;
            }
            DoubleAnimation animation = new DoubleAnimation(from, 0.0, TimeSpan.FromSeconds(0.3));
            animation.EasingFunction = new QuadraticEase();
            transform.BeginAnimation(property, animation);
        }
    }
}
