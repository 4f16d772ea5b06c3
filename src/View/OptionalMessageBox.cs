using System;
using System.Windows;
using System.Windows.Controls;

namespace DalvaTro.View
{
    /// <summary>
    /// Modal WPF dialog that asks the user to pick one of several options, one button each.
    /// </summary>
    public static class OptionalMessageBox
    {
        /// <summary>
        /// Returns the index of the chosen option, or -1 when the window is closed without a
        /// choice.
        /// </summary>
        public static int Show(string text, string caption, string[] options)
        {
            int chosen = -1;

            Window dialog = new Window();
            dialog.Title = caption;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.ShowInTaskbar = false;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            TextBlock message = new TextBlock();
            message.Text = text;
            message.Margin = new Thickness(0, 0, 0, 10);
            panel.Children.Add(message);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Center;
            for (int i = 0; i < options.Length; i++)
            {
                int index = i;
                Button button = new Button();
                button.Content = options[i];
                button.MinWidth = 75;
                button.Margin = new Thickness(5, 0, 5, 0);
                button.Click += (sender, e) =>
                {
                    chosen = index;
                    dialog.Close();
                };
                buttons.Children.Add(button);
            }
            panel.Children.Add(buttons);

            dialog.Content = panel;
            dialog.ShowDialog();
            return chosen;
        }
    }
}
