// Stand-in for the WPF-UI library's TitleBar (not served by the NuGet registry here): only the members src/ calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    /// <summary>The window's own title bar: its title, minimize, maximize and close buttons; dragging it moves the window.</summary>
    public class TitleBar : UserControl
    {
        readonly TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(14, 0, 0, 0), FontSize = 12 };
        readonly Button minimize = CaptionButton("\u2013"), maximize = CaptionButton("\u25A1"), close = CaptionButton("\u2715");

        public TitleBar()
        {
            Background = Brushes.Transparent;
            DockPanel dock = new DockPanel { LastChildFill = true };
            foreach (Button b in new[] { close, maximize, minimize }) { DockPanel.SetDock(b, Dock.Right); dock.Children.Add(b); }
            dock.Children.Add(title);
            Content = dock;
            minimize.Click += delegate { Window w = Window.GetWindow(this); if (w != null) w.WindowState = WindowState.Minimized; };
            maximize.Click += delegate { ToggleMaximize(); };
            close.Click += delegate
            {
                if (ForceShutdown) Application.Current.Shutdown();
                else { Window w = Window.GetWindow(this); if (w != null) w.Close(); }
            };
            MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                Window w = Window.GetWindow(this);
                if (w == null) return;
                if (e.ClickCount == 2) ToggleMaximize();
                else w.DragMove();
            };
        }

        /// <summary>
        /// These are plain properties, unlike WPF-UI's TitleBar where they are dependency
        /// properties, so here they cannot take bindings, styles or triggers.
        /// </summary>
        public string Title { get { return title.Text; } set { title.Text = value; } }
        public bool ShowMinimize { get { return minimize.Visibility == Visibility.Visible; } set { minimize.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool ShowMaximize { get { return maximize.Visibility == Visibility.Visible; } set { maximize.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool CanMaximize { get { return maximize.IsEnabled; } set { maximize.IsEnabled = value; } }
        /// <summary>True: the close button ends the application instead of closing only its window.</summary>
        public bool ForceShutdown { get; set; }

        void ToggleMaximize()
        {
            Window w = Window.GetWindow(this);
            if (w == null || !CanMaximize) return;
            w.WindowState = w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        static Button CaptionButton(string glyph)
        {
            return new Button { Content = glyph, Width = 46, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Focusable = false };
        }
    }
}
