/*
 * Computes class point statistics from AppCore.records and AppCore.students and draws them as a
 * 30-day trend chart. StatHelper filters records by the current AppCore range, type and student,
 * then builds daily trend points, a per-student ranking and per-reason deduction summaries.
 * ChartUi looks up theme brushes and loads optional XAML layouts, falling back to built-in values.
 * TrendChart loads its layout or builds one in code, then creates its shapes once. After that,
 * Refresh rebuilds the data and axis ranges and Redraw positions everything. Mouse moves reuse the
 * geometry saved by the last successful Redraw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ClassPoints.Wpf
{
    public static class StatHelper
    {
        /// <summary>
        /// Also the divisor base for x positions in Redraw and OnMouseMove, so that point
        /// TrendDays-1 lands on the right edge of the plot.
        /// </summary>
        public const int TrendDays = 30;
        public const int TopCount = 10;

        /// <summary>
        /// Turns AppCore.FilterStudent into a seat, with -1 meaning no student filter. An empty
        /// name and a name matching no student both give -1, so an unknown name filters nothing.
        /// With duplicate names the first match wins.
        /// </summary>
        private static int FilterSeat()
        {
            if (string.IsNullOrEmpty(AppCore.FilterStudent)) return -1;
            Student f = AppCore.students.FirstOrDefault(x => x.Name == AppCore.FilterStudent);
            return f != null ? f.Seat : -1;
        }

        /// <summary>
        /// The date range is half-open, from a up to but not including b. Only the two exact type
        /// values narrow the result; any other FilterType lets every type through. GetRange and
        /// FilterSeat are evaluated again for each record checked.
        /// </summary>
        public static bool InFilter(Record r)
        {
            DateTime a, b;
            AppCore.GetRange(out a, out b);
            if (r.Time < a || r.Time >= b) return false;
            if (AppCore.FilterType == "加分" && r.Type != "加分") return false;
            if (AppCore.FilterType == "扣分" && r.Type != "扣分") return false;
            int seat = FilterSeat();
            if (seat >= 0 && r.Seat != seat) return false;
            return true;
        }

        /// <summary>
        /// Builds TrendDays consecutive days ending today, with today included. For example, with
        /// 30 days, begin is today minus 29. Positive values add to Add and negative ones add their
        /// size to Sub. Days without records stay at zero.
        /// </summary>
        public static List<TrendPoint> BuildTrend()
        {
            List<TrendPoint> list = new List<TrendPoint>();
            DateTime today = DateTime.Today;
            DateTime begin = today.AddDays(-(TrendDays - 1));
            // The map holds the same TrendPoint objects as the list, so totals added through the
            // map show up in the returned list.
            Dictionary<DateTime, TrendPoint> map = new Dictionary<DateTime, TrendPoint>();
            for (int i = 0; i < TrendDays; i++)
            {
                TrendPoint p = new TrendPoint { Date = begin.AddDays(i) };
                map[p.Date] = p;
                list.Add(p);
            }
            double sumBefore = 0;
            foreach (Record r in AppCore.records)
            {
                if (!InFilter(r)) continue;
                DateTime d = r.Time.Date;
                // Filtered records older than the window are not plotted, but they set the
                // starting cumulative value. This makes Cumulative the running total of the whole
                // filtered history.
                if (d < begin) { sumBefore += r.Value; continue; }
                if (d > today) continue;
                TrendPoint p;
                // Dates between begin and today are all in the map, so this skip only guards the
                // lookup.
                if (!map.TryGetValue(d, out p)) continue;
                if (r.Value >= 0) p.Add += r.Value; else p.Sub += -r.Value;
            }
            // Example: sumBefore 5, and day one has Add 3 and Sub 1, so Net is 2 and Cumulative is
            // 7. A following empty day has Net 0 and Cumulative stays 7.
            double run = sumBefore;
            foreach (TrendPoint p in list)
            {
                p.Net = p.Add - p.Sub;
                run += p.Net;
                p.Cumulative = run;
            }
            return list;
        }

        /// <summary>
        /// Gives fewer than TopCount items when fewer named students exist.
        /// </summary>
        public static List<RankItem> BuildTop10()
        {
            return BuildRanking().Take(TopCount).ToList();
        }

        /// <summary>
        /// Sums the filtered record values per seat, then scores each named student as BaseScore
        /// plus that sum. A student with no records scores exactly BaseScore. Sums for seats with
        /// no named student never appear. The result is ordered by highest score, with ties broken
        /// by lower seat first.
        /// </summary>
        public static List<RankItem> BuildRanking()
        {
            Dictionary<int, double> delta = new Dictionary<int, double>();
            foreach (Record r in AppCore.records)
            {
                if (!InFilter(r)) continue;
                double v;
                if (!delta.TryGetValue(r.Seat, out v)) v = 0;
                delta[r.Seat] = v + r.Value;
            }
            List<RankItem> list = new List<RankItem>();
            foreach (Student s in AppCore.students)
            {
                if (string.IsNullOrEmpty(s.Name)) continue;
                double d;
                if (!delta.TryGetValue(s.Seat, out d)) d = 0;
                double score = AppCore.BaseScore + d;
                // Example: BaseScore 100 with records +2 and -5 gives a score of 97 and sets Low.
                // A score equal to BaseScore is not Low.
                list.Add(new RankItem { Seat = s.Seat, Name = s.Name, Score = score, Low = score < AppCore.BaseScore });
            }
            return list.OrderByDescending(x => x.Score).ThenBy(x => x.Seat).ToList();
        }

        /// <summary>
        /// Stops at the first record passing InFilter. It does not check the 30-day window, so
        /// older filtered records also count as data.
        /// </summary>
        public static bool HasAnyData()
        {
            foreach (Record r in AppCore.records)
                if (InFilter(r)) return true;
            return false;
        }

        /// <summary>
        /// Returns a half-open range. For "本周", the week starts on Monday: Sunday (DayOfWeek 0)
        /// becomes 7, so Wednesday (3) gives today minus 2 up to the next Monday. "本月" runs from
        /// the first of this month to the first of next month. Any other string covers all time.
        /// </summary>
        public static void ResolveRange(string range, DateTime customStart, DateTime customEnd, out DateTime start, out DateTime end)
        {
            DateTime today = DateTime.Today;
            if (range == "本周")
            {
                int wd = (int)today.DayOfWeek; if (wd == 0) wd = 7;
                start = today.AddDays(-(wd - 1));
                end = start.AddDays(7);
            }
            else if (range == "本月")
            {
                start = new DateTime(today.Year, today.Month, 1);
                end = start.AddMonths(1);
            }
            else if (range == "自定义")
            {
                start = customStart.Date;
                // Adding one day makes the end date inclusive. If customEnd is before customStart,
                // start is not before end and no record can match.
                end = customEnd.Date.AddDays(1);
            }
            else
            {
                start = DateTime.MinValue;
                end = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Ignores the AppCore filters and applies its own range and student name. It counts only
        /// records with negative values, grouped by Item. A name with no matching student leaves
        /// seat at -1, which means all students.
        /// </summary>
        public static List<SubReasonStat> BuildSubReasonStats(string range, DateTime customStart, DateTime customEnd, string studentName)
        {
            DateTime begin, finish;
            ResolveRange(range, customStart, customEnd, out begin, out finish);
            int seat = -1;
            if (!string.IsNullOrEmpty(studentName))
            {
                Student f = AppCore.students.FirstOrDefault(x => x.Name == studentName);
                if (f != null) seat = f.Seat;
            }
            // Keeps keys in first-seen order. LINQ ordering is stable, so reasons tied on Total
            // and Count stay in that order after the final sort.
            List<string> order = new List<string>();
            Dictionary<string, SubReasonStat> map = new Dictionary<string, SubReasonStat>();
            Dictionary<string, HashSet<int>> mapSeats = new Dictionary<string, HashSet<int>>();
            double grand = 0;
            foreach (Record r in AppCore.records)
            {
                if (r.Value >= 0) continue;
                if (r.Time < begin || r.Time >= finish) continue;
                if (seat >= 0 && r.Seat != seat) continue;
                // Records with an empty Item are grouped under one placeholder key.
                string key = string.IsNullOrEmpty(r.Item) ? "（未填原因）" : r.Item;
                SubReasonStat stat;
                if (!map.TryGetValue(key, out stat))
                {
                    stat = new SubReasonStat { Item = key, Group = GroupOfReason(key) };
                    map[key] = stat;
                    mapSeats[key] = new HashSet<int>();
                    order.Add(key);
                }
                stat.Count += 1;
                stat.Total += -r.Value;
                mapSeats[key].Add(r.Seat);
                grand += -r.Value;
            }
            List<SubReasonStat> list = new List<SubReasonStat>();
            foreach (string key in order)
            {
                SubReasonStat stat = map[key];
                // Students counts distinct seats, including seats whose student has no name or no
                // longer exists; those seats are still left out of Who.
                stat.Students = mapSeats[key].Count;
                // Percent is a fraction, not a percentage. For example, totals of 6 and 4 give 0.6
                // and 0.4.
                stat.Percent = grand > 0 ? stat.Total / grand : 0;
                List<string> names = new List<string>();
                foreach (int sd in mapSeats[key])
                {
                    Student f = AppCore.students.FirstOrDefault(x => x.Seat == sd);
                    if (f != null && f.Name != "") names.Add(f.Name);
                }
                // Up to five names are joined by "、". With seven names, the first five are
                // followed by " 等 7 人". The name order follows the HashSet enumeration.
                stat.Who = names.Count <= 5 ? string.Join("、", names.ToArray()) : string.Join("、", names.Take(5).ToArray()) + " 等 " + names.Count + " 人";
                list.Add(stat);
            }
            return list.OrderByDescending(x => x.Total).ThenByDescending(x => x.Count).ToList();
        }

        /// <summary>
        /// The first sub-reason whose Name equals item supplies the group. Unmatched items,
        /// including the placeholder key, fall to "自定义".
        /// </summary>
        private static string GroupOfReason(string item)
        {
            foreach (Reason r in AppCore.subReasons)
                if (r.Name == item) return r.Group;
            return "自定义";
        }
    }

    internal static class ChartUi
    {
        /// <summary>
        /// Returns the application resource when it is a Brush. Errors during lookup are swallowed.
        /// The fallback color string is parsed outside the try, so it must be a format
        /// ColorConverter accepts.
        /// </summary>
        public static Brush BrushOf(string key, string fallback)
        {
            try
            {
                Application app = Application.Current;
                if (app != null)
                {
                    object v = app.TryFindResource(key);
                    if (v is Brush brush) return brush;
                }
            }
            catch { }
            SolidColorBrush br = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fallback));
            // Frozen brushes cannot be changed and can be shared by many elements.
            br.Freeze();
            return br;
        }

        public static TextBlock Label(double size, Brush fg)
        {
            return new TextBlock { FontSize = size, Foreground = fg, FontFamily = new FontFamily("Microsoft YaHei UI, Microsoft YaHei, Segoe UI") };
        }

        /// <summary>
        /// Reads a XAML file from the "界面" folder under the application base directory. Returns
        /// null when the file is missing, fails to load, or its root is not a FrameworkElement.
        /// Callers then build their UI in code.
        /// </summary>
        public static FrameworkElement LoadLayout(string fileName)
        {
            try
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "界面", fileName);
                if (!File.Exists(path)) return null;
                using (FileStream fs = File.OpenRead(path))
                    return XamlReader.Load(fs) as FrameworkElement;
            }
            catch { return null; }
        }

        /// <summary>
        /// Gives null for a null root, a missing name, or an element of another type.
        /// </summary>
        public static T Find<T>(FrameworkElement root, string name) where T : class
        {
            if (root == null) return null;
            try { return root.FindName(name) as T; }
            catch { return null; }
        }
    }

    public class TrendChart : UserControl
    {
        /// <summary>
        /// Plot margins in pixels. The left and right margins hold the two axis label columns, the
        /// top holds the legend and the bottom holds the date labels.
        /// </summary>
        private const double L = 52, R = 56, T = 28, B = 26;

        private Canvas plot;
        private Border tip;
        private TextBlock tipText;
        private TextBlock emptyText;
        private TextBlock subTitle;

        /// <summary>
        /// Five horizontal lines mark the quarters of the height. Seven vertical lines match the
        /// tick indices used in Redraw.
        /// </summary>
        private readonly Line[] hGrid = new Line[5];
        private readonly Line[] vGrid = new Line[7];
        private readonly TextBlock[] yLeft = new TextBlock[5];
        private readonly TextBlock[] yRight = new TextBlock[5];
        private readonly TextBlock[] xLabel = new TextBlock[7];

        private Polyline lineNet;
        private Polyline lineCum;
        private Line zeroLine;
        private Line cursorLine;
        private Ellipse cursorDot;
        private Rectangle legendNet;
        private Rectangle legendCum;
        private TextBlock legendNetText;
        private TextBlock legendCumText;
        private TextBlock axisHint;

        private Brush netBrush;
        private Brush cumBrush;
        private Brush gridBrush;
        private Brush textBrush;
        private Brush zeroBrush;

        private List<TrendPoint> data = new List<TrendPoint>();
        /// <summary>
        /// Axis value ranges set by ComputeRanges. Redraw uses them to draw, and OnMouseMove uses
        /// them to place the cursor dot on the net line.
        /// </summary>
        private double netMin = -1, netMax = 1, cumMin = -1, cumMax = 1;
        /// <summary>
        /// Plot geometry saved by the last Redraw that drew. curPw stays 0 until then, so earlier
        /// mouse moves are ignored.
        /// </summary>
        private double curL, curT, curPw, curPh;

        /// <summary>
        /// The layout root must be a Grid. Without a canvas named "Plot", whether the file is
        /// missing or not, BuildFallback replaces Content.
        /// </summary>
        public TrendChart()
        {
            Background = Brushes.White;

            Grid root = ChartUi.LoadLayout("TrendChart.xaml") as Grid;
            if (root != null)
            {
                Content = root;
                plot = ChartUi.Find<Canvas>(root, "Plot");
                tip = ChartUi.Find<Border>(root, "Tip");
                tipText = ChartUi.Find<TextBlock>(root, "TipText");
                emptyText = ChartUi.Find<TextBlock>(root, "Empty");
                subTitle = ChartUi.Find<TextBlock>(root, "SubTitle");
            }

            if (plot == null)
                BuildFallback();

            // Must run after plot exists, because every shape is added to the plot canvas.
            BuildElements();

            SizeChanged += delegate { Redraw(); };
            plot.MouseMove += OnMouseMove;
            plot.MouseLeave += delegate { HideTip(); };
            // Before layout ActualWidth is 0, so Redraw returns early here and the first real
            // drawing comes from SizeChanged.
            Refresh();
        }

        /// <summary>
        /// A two-row grid: the title row sizes to fit and the plot takes the rest. The subtitle has
        /// no row set, so it sits in row 0 below the title, pushed down by its top margin of 30.
        /// </summary>
        private void BuildFallback()
        {
            Grid g = new Grid { Background = Brushes.White };
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            TextBlock t = ChartUi.Label(14, ChartUi.BrushOf("App.Text", "#1B2430"));
            t.Text = "近 30 天积分趋势";
            t.FontWeight = FontWeights.Bold;
            t.Margin = new Thickness(14, 10, 14, 2);
            Grid.SetRow(t, 0);
            g.Children.Add(t);
            subTitle = ChartUi.Label(11, ChartUi.BrushOf("App.Muted", "#6B7688"));
            subTitle.Margin = new Thickness(14, 30, 14, 4);
            g.Children.Add(subTitle);
            Grid plotHost = new Grid();
            Grid.SetRow(plotHost, 1);
            g.Children.Add(plotHost);
            plot = new Canvas { Background = Brushes.Transparent };
            plotHost.Children.Add(plot);
            // The tooltip sits on the plot canvas so that OnMouseMove can place it at the cursor.
            // IsHitTestVisible is false so it does not take the mouse while hovering.
            tip = new Border { Background = ChartUi.BrushOf("App.Text", "#1B2430"), CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 7, 10, 7), Visibility = Visibility.Collapsed, IsHitTestVisible = false };
            tipText = ChartUi.Label(12, Brushes.White);
            tipText.LineHeight = 19;
            tip.Child = tipText;
            // A z-index of 10 keeps the tooltip above the series and grid shapes added later.
            Panel.SetZIndex(tip, 10);
            plot.Children.Add(tip);
            emptyText = ChartUi.Label(15, ChartUi.BrushOf("App.Muted", "#6B7688"));
            emptyText.Text = "暂无数据";
            emptyText.Visibility = Visibility.Collapsed;
            emptyText.HorizontalAlignment = HorizontalAlignment.Center;
            emptyText.VerticalAlignment = VerticalAlignment.Center;
            // The empty message lives in the plot host rather than on the canvas, so the grid
            // centers it over the plot.
            plotHost.Children.Add(emptyText);
            Content = g;
        }

        /// <summary>
        /// Children draw in the order they are added. Grid lines and labels come first, then the
        /// zero line, then the two series, then the cursor, so each later group draws on top.
        /// </summary>
        private void BuildElements()
        {
            netBrush = ChartUi.BrushOf("App.Accent", "#2563EB");
            cumBrush = ChartUi.BrushOf("App.Add", "#0E9F6E");
            gridBrush = ChartUi.BrushOf("App.GridLine", "#EDF1F6");
            textBrush = ChartUi.BrushOf("App.Muted", "#6B7688");
            zeroBrush = ChartUi.BrushOf("App.Border", "#E3E9F1");

            for (int i = 0; i < 5; i++)
            {
                hGrid[i] = new Line { Stroke = gridBrush, StrokeThickness = 1 };
                plot.Children.Add(hGrid[i]);
                yLeft[i] = ChartUi.Label(10, textBrush);
                plot.Children.Add(yLeft[i]);
                yRight[i] = ChartUi.Label(10, textBrush);
                plot.Children.Add(yRight[i]);
            }
            for (int i = 0; i < 7; i++)
            {
                vGrid[i] = new Line { Stroke = gridBrush, StrokeThickness = 1 };
                plot.Children.Add(vGrid[i]);
                xLabel[i] = ChartUi.Label(10, textBrush);
                plot.Children.Add(xLabel[i]);
            }

            zeroLine = new Line { Stroke = zeroBrush, StrokeThickness = 1.6 };
            plot.Children.Add(zeroLine);

            lineNet = new Polyline { Stroke = netBrush, StrokeThickness = 2.2, StrokeLineJoin = PenLineJoin.Round, StrokeEndLineCap = PenLineCap.Round };
            plot.Children.Add(lineNet);
            // The dash pattern tells the cumulative series apart from the solid net line.
            lineCum = new Polyline { Stroke = cumBrush, StrokeThickness = 2.0, StrokeLineJoin = PenLineJoin.Round, StrokeDashArray = new DoubleCollection(new double[] { 5, 3 }) };
            plot.Children.Add(lineCum);

            cursorLine = new Line { Stroke = netBrush, StrokeThickness = 1, StrokeDashArray = new DoubleCollection(new double[] { 3, 3 }), Visibility = Visibility.Collapsed };
            plot.Children.Add(cursorLine);
            cursorDot = new Ellipse { Width = 9, Height = 9, Fill = netBrush, Stroke = Brushes.White, StrokeThickness = 2, Visibility = Visibility.Collapsed };
            plot.Children.Add(cursorDot);

            legendNet = new Rectangle { Width = 16, Height = 4, Fill = netBrush };
            legendCum = new Rectangle { Width = 16, Height = 4, Fill = cumBrush };
            legendNetText = ChartUi.Label(11, textBrush);
            legendNetText.Text = "当日净变化（左轴）";
            legendCumText = ChartUi.Label(11, textBrush);
            legendCumText.Text = "累计净变化（右轴）";
            axisHint = ChartUi.Label(10, textBrush);
            axisHint.Visibility = Visibility.Collapsed;
            plot.Children.Add(legendNet);
            plot.Children.Add(legendNetText);
            plot.Children.Add(legendCum);
            plot.Children.Add(legendCumText);
            plot.Children.Add(axisHint);
        }

        /// <summary>
        /// Call after records or filters change. It rebuilds the trend data, axis ranges, subtitle
        /// and empty message, and clears any hover state before redrawing.
        /// </summary>
        public void Refresh()
        {
            data = StatHelper.BuildTrend();
            ComputeRanges();
            if (subTitle != null) subTitle.Text = "筛选 " + AppCore.FilterRange + " / " + AppCore.FilterType + "  ·  左轴净变化，右轴累计，无数据日期按 0";
            if (emptyText != null) emptyText.Visibility = StatHelper.HasAnyData() ? Visibility.Collapsed : Visibility.Visible;
            HideTip();
            Redraw();
        }

        /// <summary>
        /// Every range starts at 0, so zero always lies inside both axes. A span under 2 is padded
        /// by 1 on each side and widened to at least -1 to 1; a larger span gets 12% padding on
        /// each side. Example: net 0 to 10 gives m 1.2 and an axis of -1.2 to 11.2. All zeros give
        /// -1 to 1. Either way the span used by the y mappings is never zero.
        /// </summary>
        private void ComputeRanges()
        {
            netMin = 0; netMax = 0; cumMin = 0; cumMax = 0;
            foreach (TrendPoint p in data)
            {
                if (p.Net < netMin) netMin = p.Net;
                if (p.Net > netMax) netMax = p.Net;
                if (p.Cumulative < cumMin) cumMin = p.Cumulative;
                if (p.Cumulative > cumMax) cumMax = p.Cumulative;
            }
            if (netMax - netMin < 2) { netMax = Math.Max(1, netMax + 1); netMin = Math.Min(-1, netMin - 1); }
            else { double m = (netMax - netMin) * 0.12; netMax += m; netMin -= m; }
            if (cumMax - cumMin < 2) { cumMax = Math.Max(1, cumMax + 1); cumMin = Math.Min(-1, cumMin - 1); }
            else { double m = (cumMax - cumMin) * 0.12; cumMax += m; cumMin -= m; }
        }

        private void Redraw()
        {
            if (plot == null || data == null || data.Count == 0) return;
            double w = plot.ActualWidth, h = plot.ActualHeight;
            // Skips drawing in areas too small for the labels and keeps the previous shapes.
            if (w < 160 || h < 90) return;
            double pw = w - L - R, ph = h - T - B;
            if (pw <= 10 || ph <= 10) return;
            curL = L; curT = T; curPw = pw; curPh = ph;

            // Maps netMax to the top edge T and netMin to T+ph. Example: an axis of -1 to 1 with
            // ph 200 puts the value 0 at 28+100=128.
            Func<double, double> netY = (v) => T + (netMax - v) / (netMax - netMin) * ph;
            Func<double, double> cumY = (v) => T + (cumMax - v) / (cumMax - cumMin) * ph;
            // Example: with pw 290 and 30 days, each day step is 10 pixels, and point 29 sits at
            // L+290.
            Func<int, double> xp = (i) => L + i * pw / (StatHelper.TrendDays - 1);

            for (int i = 0; i < 5; i++)
            {
                double y = T + ph * i / 4.0;
                hGrid[i].X1 = L; hGrid[i].X2 = L + pw; hGrid[i].Y1 = y; hGrid[i].Y2 = y;
                double vl = netMax - (netMax - netMin) * i / 4.0;
                // The format shows positives with a plus sign, negatives with a minus sign and
                // zero as "0", with at most two decimals.
                yLeft[i].Text = vl.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture);
                Canvas.SetLeft(yLeft[i], 2); Canvas.SetTop(yLeft[i], y - 7);
                double vr = cumMax - (cumMax - cumMin) * i / 4.0;
                yRight[i].Text = vr.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture);
                Canvas.SetLeft(yRight[i], L + pw + 6); Canvas.SetTop(yRight[i], y - 7);
            }

            // Tick indices must stay inside the TrendDays-point list; the last one is its last day.
            int[] idxs = { 0, 5, 10, 15, 20, 25, StatHelper.TrendDays - 1 };
            for (int i = 0; i < 7; i++)
            {
                double x = xp(idxs[i]);
                vGrid[i].X1 = x; vGrid[i].X2 = x; vGrid[i].Y1 = T; vGrid[i].Y2 = T + ph;
                // BuildTrend always returns TrendDays points, so these indices address days in the
                // window.
                xLabel[i].Text = data[idxs[i]].Date.ToString("MM-dd", CultureInfo.InvariantCulture);
                Canvas.SetLeft(xLabel[i], x - 18); Canvas.SetTop(xLabel[i], T + ph + 6);
            }

            // The zero line follows the net axis only. Zero on the cumulative axis can sit at a
            // different height.
            double zy = netY(0);
            zeroLine.X1 = L; zeroLine.X2 = L + pw; zeroLine.Y1 = zy; zeroLine.Y2 = zy;

            lineNet.Points.Clear(); lineCum.Points.Clear();
            for (int i = 0; i < data.Count; i++)
            {
                lineNet.Points.Add(new Point(xp(i), netY(data[i].Net)));
                lineCum.Points.Add(new Point(xp(i), cumY(data[i].Cumulative)));
            }

            Canvas.SetLeft(legendNet, L); Canvas.SetTop(legendNet, 10);
            Canvas.SetLeft(legendNetText, L + 22); Canvas.SetTop(legendNetText, 4);
            // The cumulative legend starts at 52% of the plot width, leaving room for the net
            // legend text.
            Canvas.SetLeft(legendCum, L + pw * 0.52); Canvas.SetTop(legendCum, 10);
            Canvas.SetLeft(legendCumText, L + pw * 0.52 + 22); Canvas.SetTop(legendCumText, 4);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (data == null || data.Count == 0 || curPw <= 10) return;
            Point pos = e.GetPosition(plot);
            // Snaps the pointer to the nearest day and clamps it into range. Example: curL 52,
            // curPw 290, X 200 gives 148/290*29 ≈ 14.8, which rounds to 15.
            int i = (int)Math.Round((pos.X - curL) / curPw * (StatHelper.TrendDays - 1));
            if (i < 0) i = 0;
            if (i > StatHelper.TrendDays - 1) i = StatHelper.TrendDays - 1;
            TrendPoint p = data[i];
            tipText.Text =
                p.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\n" +
                "当日加分   +" + p.Add.ToString("0.##", CultureInfo.InvariantCulture) + "\n" +
                "当日扣分   -" + p.Sub.ToString("0.##", CultureInfo.InvariantCulture) + "\n" +
                "净变化     " + p.Net.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture) + "\n" +
                "累计值     " + p.Cumulative.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture);

            // Repeats Redraw's x and net y mappings with the saved geometry, so the cursor lines
            // up with the drawn points.
            double xp = curL + i * curPw / (StatHelper.TrendDays - 1);
            double yNet = curT + (netMax - p.Net) / (netMax - netMin) * curPh;
            cursorLine.X1 = xp; cursorLine.X2 = xp; cursorLine.Y1 = curT; cursorLine.Y2 = curT + curPh;
            cursorLine.Visibility = Visibility.Visible;
            Canvas.SetLeft(cursorDot, xp - 4.5); Canvas.SetTop(cursorDot, yNet - 4.5);
            cursorDot.Visibility = Visibility.Visible;

            tip.Visibility = Visibility.Visible;
            // Measuring with unlimited space gives the tooltip's DesiredSize before layout, which
            // the flip checks below need.
            tip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double tw = tip.DesiredSize.Width, th = tip.DesiredSize.Height;
            double tx = pos.X + 14, ty = pos.Y + 14;
            // The tooltip flips to the left or above the pointer when it would overflow the right
            // or bottom edge. It is then kept at least 2 pixels inside the top-left corner.
            if (tx + tw > plot.ActualWidth - 4) tx = pos.X - tw - 14;
            if (ty + th > plot.ActualHeight - 4) ty = pos.Y - th - 14;
            if (tx < 2) tx = 2;
            if (ty < 2) ty = 2;
            Canvas.SetLeft(tip, tx); Canvas.SetTop(tip, ty);
        }

        /// <summary>
        /// The null checks let this run before or without the tooltip and cursor elements.
        /// </summary>
        private void HideTip()
        {
            if (tip != null) tip.Visibility = Visibility.Collapsed;
            if (cursorLine != null) cursorLine.Visibility = Visibility.Collapsed;
            if (cursorDot != null) cursorDot.Visibility = Visibility.Collapsed;
        }
    }
}
