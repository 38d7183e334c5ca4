using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Lorvalor.Platform.Sandwich.WPF;

namespace Lorvalor.Platform.Sandwich.Example
{
    /// <summary>
    /// A window with two placeholders, one hosting a Windows Forms control and the other Notepad.
    /// The label under each shows its Registered and Crashed events; closing Notepad shows Crashed.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            AddPlaceholder(grid, 0, new System.Windows.Forms.MonthCalendar());
            AddPlaceholder(grid, 1, new ProcessStartInfo("notepad.exe"));

            application.Run(new Window { Title = "Sandwich example", Width = 900, Height = 500, Content = grid });
        }

        /// <summary>
        /// Content set before the placeholder is loaded is registered once it loads.
        /// </summary>
        private static void AddPlaceholder(Grid grid, int column, object content)
        {
            var placeholder = new SandwichPlaceholder { Margin = new Thickness(8), Content = content };
            var label = new TextBlock { Text = "Waiting for the content...", Margin = new Thickness(8) };

            // Crashed may be raised on another thread, so the label is updated through its dispatcher.
            placeholder.Registered += (s, e) => ShowState(label, "Registered");
            placeholder.Crashed += (s, e) => ShowState(label, "Crashed: the content is gone");

            Grid.SetColumn(placeholder, column);
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 1);
            grid.Children.Add(placeholder);
            grid.Children.Add(label);
        }

        private static void ShowState(TextBlock label, string state)
        {
            label.Dispatcher.BeginInvoke(new Action(() => label.Text = state));
        }
    }
}
