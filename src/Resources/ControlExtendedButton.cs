/*
 * Adds to the WPF Button two Style-valued dependency properties, an icon style and a mouse-over
 * icon style, which XAML and templates can set or bind.
 */
using System.Windows;

namespace RenraRen.Resources
{
    public class ControlExtendedButton : System.Windows.Controls.Button
    {
        public static System.Type s_ThisType = typeof(ControlExtendedButton);

        public static readonly DependencyProperty StyleIconProperty =
          DependencyProperty.Register("StyleIcon", typeof(Style), s_ThisType);

        /// <summary>
        /// XAML sets these through SetValue directly, so code added to the wrappers would not run
        /// then.
        /// </summary>
        public Style StyleIcon
        {
            set { SetValue(StyleIconProperty, value); }
            get { return (Style)GetValue(StyleIconProperty); }
        }

        public static readonly DependencyProperty StyleMouseOverIconProperty =
          DependencyProperty.Register("StyleMouseOverIcon", typeof(Style), s_ThisType);

        public Style StyleMouseOverIcon
        {
            set { SetValue(StyleMouseOverIconProperty, value); }
            get { return (Style)GetValue(StyleMouseOverIconProperty); }
        }
    }
}
