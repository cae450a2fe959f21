/*
 * A content control that exposes a bindable ICommand, a caption and an icon code as dependency
 * properties, and takes its look from a default style keyed to its own type. Text and IconCode
 * default to an empty string and Command to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalmeVo.Core.Controls
{
    public class IconButton : ContentControl
    {
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty IconCodeProperty;

        static IconButton()
        {
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(IconButton));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(IconButton), new PropertyMetadata(""));
            IconCodeProperty = DependencyProperty.Register("IconCode", typeof(string), typeof(IconButton), new PropertyMetadata(""));

            // Overriding the default style key makes WPF look up a theme style keyed by
            // typeof(IconButton), so the template lives in a resource dictionary instead of in
            // this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton),
                new FrameworkPropertyMetadata(typeof(IconButton)));
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string IconCode
        {
            get { return (string)GetValue(IconCodeProperty); }
            set { SetValue(IconCodeProperty, value); }
        }
    }

}
