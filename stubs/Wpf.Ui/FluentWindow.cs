// Stand-in for the WPF-UI library's FluentWindow (not served by the NuGet registry here): only the members src/ calls.
using System.Windows;
using System.Windows.Shell;

namespace Wpf.Ui.Controls
{
    /// <summary>Rounded corners on Windows 11; kept as set.</summary>
    public enum WindowCornerPreference { Round }

    /// <summary>Windows 11 backdrop material; kept as set.</summary>
    public enum WindowBackdropType { None }

    /// <summary>A Window whose system title bar can give way to the window's own TitleBar.</summary>
    public class FluentWindow : Window
    {
        bool extends;

        public WindowCornerPreference WindowCornerPreference { get; set; }
        public WindowBackdropType WindowBackdropType { get; set; }

        /// <summary>True drops the system title bar; the borders still resize the window.</summary>
        public bool ExtendsContentIntoTitleBar
        {
            get { return extends; }
            set
            {
                extends = value;
                WindowChrome.SetWindowChrome(this, value
                    ? new WindowChrome { CaptionHeight = 0, GlassFrameThickness = new Thickness(0), UseAeroCaptionButtons = false }
                    : null);
            }
        }
    }
}
