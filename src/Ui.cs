using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ClassPoints.Wpf
{
    /// <summary>The windows' colours, taken with the charts' keys and fallbacks so both agree.</summary>
    public static class Ui
    {
        public static readonly Brush Bg = ChartUi.BrushOf("App.Bg", "#F4F6FA");
        public static readonly Brush Accent = ChartUi.BrushOf("App.Accent", "#2563EB");
        public static readonly Brush Border = ChartUi.BrushOf("App.Border", "#E3E9F1");
        public static readonly Brush Muted = ChartUi.BrushOf("App.Muted", "#6B7688");
        public static readonly Brush Sub = ChartUi.BrushOf("App.Sub", "#D92D20");

        /// <summary>A text line; a null foreground takes the text colour.</summary>
        public static TextBlock Txt(string text, double size, bool bold, Brush foreground)
        {
            TextBlock t = ChartUi.Label(size, foreground ?? ChartUi.BrushOf("App.Text", "#1B2430"));
            t.Text = text;
            if (bold) t.FontWeight = FontWeights.Bold;
            return t;
        }
    }
}
