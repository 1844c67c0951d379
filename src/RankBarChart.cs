/*
 * Draws a horizontal bar chart of the top-ranked entries from StatHelper.BuildTop10 on a Canvas,
 * with five vertical grid lines, a dashed base-score marker and a two-item legend. The constructor
 * gets the Canvas, empty-state text and subtitle from a XAML layout, or builds them in code when
 * no Canvas is found. BuildElements then creates every shape and label once. Refresh reloads the
 * data, sets the score scale and the visibility of the rows, and calls Redraw. Redraw only moves
 * and resizes the existing elements, and it also runs on every size change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ClassPoints.Wpf {
    /// <summary>班级积分 Top10：横向条形图，布局来自 XAML。</summary>
    public class RankBarChart : UserControl {
        /// <summary>
        /// Left, right, top and bottom margins in pixels between the Canvas edge and the plotting
        /// area. The left margin leaves room for the name labels, and the right margin for the
        /// score text after the longest bar.
        /// </summary>
        const double L = 78, R = 58, T = 28, B = 26;
        Canvas plot;
        TextBlock emptyText, subTitle;
        /// <summary>
        /// One name label, one bar and one score label for each rank. They are created once and
        /// reused on every redraw instead of being rebuilt.
        /// </summary>
        readonly TextBlock[] names = new TextBlock[StatHelper.TopCount];
        readonly Rectangle[] bars = new Rectangle[StatHelper.TopCount];
        readonly TextBlock[] scores = new TextBlock[StatHelper.TopCount];
        /// <summary>
        /// Grid lines and tick labels at 0, 25, 50, 75 and 100 percent of maxScore.
        /// </summary>
        readonly Line[] vGrid = new Line[5];
        readonly TextBlock[] xTicks = new TextBlock[5];
        Line baseLine; TextBlock baseHint;
        TextBlock legendOk, legendLow; Rectangle swatchOk, swatchLow;
        Brush accentBrush, lowBrush, gridBrush, textBrush, baseBrush;
        List<RankItem> data = new List<RankItem>();
        double maxScore = 66;

        public RankBarChart() {
            Background = Brushes.White;
            if (ChartUi.LoadLayout("RankBarChart.xaml") is Grid g) {
                Content = g;
                plot = ChartUi.Find<Canvas>(g, "Plot");
                emptyText = ChartUi.Find<TextBlock>(g, "Empty");
                subTitle = ChartUi.Find<TextBlock>(g, "SubTitle");
            }
            if (plot == null) BuildFallback();
            BuildElements();
            // Before the first layout ActualWidth is 0, so the Redraw called from the constructor
            // returns early. This handler places the elements once the control has a real size.
            SizeChanged += delegate { Redraw(); };
            Refresh();
        }

        void BuildFallback() {
            Grid g = new Grid { Background = Brushes.White };
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            var t = ChartUi.Label(14, ChartUi.BrushOf("App.Text", "#1B2430"));
            t.Text = "班级积分 Top 10"; t.FontWeight = FontWeights.Bold; t.Margin = new Thickness(14, 10, 14, 2);
            Grid.SetRow(t, 0); g.Children.Add(t);
            subTitle = ChartUi.Label(11, ChartUi.BrushOf("App.Muted", "#6B7688"));
            subTitle.Margin = new Thickness(14, 30, 14, 4); g.Children.Add(subTitle);
            var grid = new Grid(); Grid.SetRow(grid, 1); g.Children.Add(grid);
            plot = new Canvas { Background = Brushes.Transparent };
            grid.Children.Add(plot);
            emptyText = ChartUi.Label(15, ChartUi.BrushOf("App.Muted", "#6B7688"));
            emptyText.Text = "暂无数据"; emptyText.Visibility = Visibility.Collapsed;
            emptyText.HorizontalAlignment = HorizontalAlignment.Center;
            emptyText.VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(emptyText);
            Content = g;
        }

        void BuildElements() {
            accentBrush = ChartUi.BrushOf("App.Accent", "#2563EB");
            lowBrush = ChartUi.BrushOf("App.Sub", "#D92D20");
            gridBrush = ChartUi.BrushOf("App.GridLine", "#EDF1F6");
            textBrush = ChartUi.BrushOf("App.Muted", "#6B7688");
            baseBrush = ChartUi.BrushOf("App.Border", "#E3E9F1");
            // Children added later paint on top in a Canvas, so the grid lines and base line go in
            // first and the bars and labels cover them.
            for (int i = 0; i < 5; i++) {
                vGrid[i] = new Line { Stroke = gridBrush, StrokeThickness = 1 };
                plot.Children.Add(vGrid[i]);
                xTicks[i] = ChartUi.Label(10, textBrush);
                plot.Children.Add(xTicks[i]);
            }
            baseLine = new Line { Stroke = baseBrush, StrokeThickness = 1.4,
                StrokeDashArray = new DoubleCollection(new double[] { 4, 4 }) };
            plot.Children.Add(baseLine);
            baseHint = ChartUi.Label(10, textBrush); baseHint.Text = "基础分 60"; plot.Children.Add(baseHint);
            for (int i = 0; i < StatHelper.TopCount; i++) {
                names[i] = ChartUi.Label(12, ChartUi.BrushOf("App.Text", "#1B2430")); plot.Children.Add(names[i]);
                bars[i] = new Rectangle { Height = 18, RadiusX = 4, RadiusY = 4, Fill = accentBrush }; plot.Children.Add(bars[i]);
                scores[i] = ChartUi.Label(12, ChartUi.BrushOf("App.Text", "#1B2430"));
                scores[i].FontWeight = FontWeights.SemiBold; plot.Children.Add(scores[i]);
            }
            swatchOk = new Rectangle { Width = 12, Height = 12, RadiusX = 3, RadiusY = 3, Fill = accentBrush };
            swatchLow = new Rectangle { Width = 12, Height = 12, RadiusX = 3, RadiusY = 3, Fill = lowBrush };
            legendOk = ChartUi.Label(10, textBrush); legendOk.Text = "达到基础分";
            legendLow = ChartUi.Label(10, textBrush); legendLow.Text = "低于基础分";
            plot.Children.Add(swatchOk); plot.Children.Add(legendOk); plot.Children.Add(swatchLow); plot.Children.Add(legendLow);
        }

        /// <summary>当前筛选范围内积分前 10，横向条形图。</summary>
        public void Refresh() {
            data = StatHelper.BuildTop10();
            // The scale starts at no less than 60 and no less than the base score, rises to the
            // highest score, and then gets 8 percent headroom. For example, base 60 and a top
            // score of 80 give 86.4, with ticks reading 0, 22, 43, 65 and 86.
            maxScore = Math.Max(AppCore.BaseScore, 60.0);
            foreach (var it in data) if (it.Score > maxScore) maxScore = it.Score;
            maxScore *= 1.08; if (maxScore <= 0) maxScore = 66;
            // Visibility follows HasAnyData, not the size of data. When it reports no data, every
            // row is collapsed and the empty-state text is shown.
            bool any = StatHelper.HasAnyData();
            if (subTitle != null) subTitle.Text = "筛选 " + AppCore.FilterRange + " / " + AppCore.FilterType + "  ·  按范围内积分取前 10 名";
            if (emptyText != null) emptyText.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
            for (int i = 0; i < StatHelper.TopCount; i++) {
                Visibility v = any ? Visibility.Visible : Visibility.Collapsed;
                names[i].Visibility = v; bars[i].Visibility = v; scores[i].Visibility = v;
            }
            Redraw();
        }

        void Redraw() {
            if (plot == null) return;
            double pw = plot.ActualWidth, ph = plot.ActualHeight;
            // When the Canvas is too small, or the inner area would be 10 pixels or less, the
            // elements keep their previous positions.
            if (pw < 160 || ph < 90) return;
            double w = pw - L - R, h = ph - T - B;
            if (w <= 10 || h <= 10) return;
            for (int i = 0; i < 5; i++) {
                double x = L + w * i / 4.0;
                vGrid[i].X1 = x; vGrid[i].X2 = x; vGrid[i].Y1 = T; vGrid[i].Y2 = T + h;
                xTicks[i].Text = (maxScore * i / 4.0).ToString("0", CultureInfo.InvariantCulture);
                Canvas.SetLeft(xTicks[i], x - 10); Canvas.SetTop(xTicks[i], T + h + 6);
            }
            // The base marker uses the same scale as the bars. With base 60, maxScore 86.4 and a
            // 400 pixel plot width, it sits at 78 + 60/86.4×400 ≈ 355.8.
            double bx = L + AppCore.BaseScore / maxScore * w;
            baseLine.X1 = bx; baseLine.X2 = bx; baseLine.Y1 = T; baseLine.Y2 = T + h;
            // The hint is clamped to 66 pixels from the right edge so its text stays inside the
            // Canvas.
            Canvas.SetLeft(baseHint, Math.Min(bx + 4, pw - 66)); Canvas.SetTop(baseHint, 6);
            // Each rank gets an equal share of the height. Bar thickness is 62 percent of a row,
            // capped at 18 pixels, and the bar is centred vertically in its row.
            double rowH = h / StatHelper.TopCount, maxBar = Math.Min(18, rowH * 0.62);
            for (int i = 0; i < StatHelper.TopCount; i++) {
                double by = T + rowH * i + (rowH - maxBar) / 2;
                if (i < data.Count) {
                    RankItem it = data[i];
                    // Seat numbers are padded to two digits, so seat 7 shows as "07".
                    names[i].Text = it.Seat.ToString("00", CultureInfo.InvariantCulture) + " " + it.Name;
                    // Bars are at least 2 pixels wide, so a zero or very small score still shows a
                    // sliver.
                    double bw = Math.Max(2, it.Score / maxScore * w);
                    bars[i].Width = bw; bars[i].Height = maxBar;
                    // The corner radius is capped at half the bar thickness so rounding cannot
                    // exceed a thin bar.
                    bars[i].RadiusX = Math.Min(4, maxBar / 2); bars[i].RadiusY = Math.Min(4, maxBar / 2);
                    bars[i].Fill = it.Low ? lowBrush : accentBrush;
                    // The format "0.##" shows at most two decimals, so 72.5 stays "72.5" and 80
                    // shows as "80".
                    scores[i].Text = it.Score.ToString("0.##", CultureInfo.InvariantCulture);
                    scores[i].Foreground = it.Low ? lowBrush : ChartUi.BrushOf("App.Text", "#1B2430");
                    Canvas.SetLeft(scores[i], L + bw + 6);
                } else {
                    // Ranks beyond the number of entries are blanked instead of hidden, so they
                    // keep their slots in the layout.
                    names[i].Text = ""; bars[i].Width = 0; scores[i].Text = "";
                }
                Canvas.SetLeft(names[i], 2); Canvas.SetTop(names[i], T + rowH * i + (rowH - 16) / 2);
                Canvas.SetLeft(bars[i], L); Canvas.SetTop(bars[i], by);
                Canvas.SetTop(scores[i], T + rowH * i + (rowH - 16) / 2);
            }
            // The legend sits at fixed pixel positions in the top margin, independent of the plot
            // size.
            Canvas.SetLeft(swatchOk, 82); Canvas.SetTop(swatchOk, 5);
            Canvas.SetLeft(legendOk, 98); Canvas.SetTop(legendOk, 3);
            Canvas.SetLeft(swatchLow, 194); Canvas.SetTop(swatchLow, 5);
            Canvas.SetLeft(legendLow, 210); Canvas.SetTop(legendLow, 3);
        }
    }
}
