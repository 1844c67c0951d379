/*
 * Builds the main window as a three-row grid: its own title bar, a row of filter controls, then a
 * ranking card and a trend card side by side. Each filter control writes its choice into AppCore's
 * static filter fields and then calls RefreshCharts, which asks both chart instances to redraw.
 * The controls are appended to filterRow in the order of the Add calls, so that order is their
 * left-to-right order. The date pickers and the student list take their starting values from
 * AppCore at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using WpfUi = ClassPoints.Wpf.Ui;

namespace ClassPoints.Wpf {
    /// <summary>主窗口：筛选栏（范围、类型、学生），下方并排 Top10 条形图和 30 天趋势图。</summary>
    public class MainWindow : FluentWindow {
        /// <summary>
        /// Both charts are created once and kept; a filter change redraws these same instances
        /// rather than building new ones.
        /// </summary>
        readonly RankBarChart rank = new RankBarChart();
        readonly TrendChart trend = new TrendChart();
        /// <summary>
        /// Shared by AddLabel, AddChoice and AddDate, which append to it; as a field initializer it
        /// exists before the constructor body runs those calls.
        /// </summary>
        readonly StackPanel filterRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(14, 4, 14, 8) };

        public MainWindow() {
            Title = "班级积分统计系统";
            Width = 1280; Height = 720;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ExtendsContentIntoTitleBar = true;
            WindowCornerPreference = WindowCornerPreference.Round;
            WindowBackdropType = WindowBackdropType.None;
            FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei UI, Microsoft YaHei, Segoe UI");

            // Rows: the title bar and the filter row take their natural height, and the charts
            // take all the height that is left.
            var root = new Grid { Background = WpfUi.Bg };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            TitleBar tb = new TitleBar { Title = "班级积分统计系统", Height = 44 };
            Grid.SetRow(tb, 0); root.Children.Add(tb);

            // Each choice sets AppCore's filter, which StatHelper.InFilter reads, then redraws both charts.
            AddChoice("范围", new[] { "全部", "本周", "本月", "自定义" }, v => AppCore.FilterRange = v);
            // Both date pickers are always shown, so picking a date redraws the charts even when
            // the range is not 自定义.
            AddDate("自", AppCore.CustomStart, d => AppCore.CustomStart = d);
            AddDate("至", AppCore.CustomEnd, d => AppCore.CustomEnd = d);
            AddChoice("类型", new[] { "全部", "加分", "扣分" }, v => AppCore.FilterType = v);
            // 全部 is the empty student filter.
            AddChoice("学生", new[] { "全部" }.Concat(AppCore.students.Where(s => s.Name != "").Select(s => s.Name)),
                v => AppCore.FilterStudent = v == "全部" ? "" : v);
            // The student names are read from AppCore.students once, here, with empty names
            // skipped; students added later do not appear in the list.
            Grid.SetRow(filterRow, 1); root.Children.Add(filterRow);

            // ColumnDefinition's default width is one star, so the two cards split the width
            // equally, rank in column 0 and trend in column 1.
            Grid charts = new Grid { Margin = new Thickness(10, 0, 10, 10) };
            charts.ColumnDefinitions.Add(new ColumnDefinition());
            charts.ColumnDefinitions.Add(new ColumnDefinition());
            charts.Children.Add(Card(rank, 0));
            charts.Children.Add(Card(trend, 1));
            Grid.SetRow(charts, 2); root.Children.Add(charts);
            Content = root;
        }

        /// <summary>
        /// Runs after every filter change and redraws both charts, even when a change could only
        /// affect one.
        /// </summary>
        void RefreshCharts() {
            rank.Refresh();
            trend.Refresh();
        }

        void AddLabel(string text) {
            var t = WpfUi.Txt(text, 12.5, false, WpfUi.Muted);
            t.VerticalAlignment = VerticalAlignment.Center; t.Margin = new Thickness(12, 0, 6, 0);
            filterRow.Children.Add(t);
        }

        void AddChoice(string label, IEnumerable<string> items, Action<string> set) {
            AddLabel(label);
            // The first item is AppCore's default, so nothing needs setting until the choice changes.
            ComboBox box = new ComboBox { ItemsSource = items.ToList(), SelectedIndex = 0, MinWidth = 90, Height = 30 };
            // The handler is attached after SelectedIndex is set in the initializer, so building
            // the box fires no set and no redraw; the cast holds because every item is a string.
            box.SelectionChanged += delegate { set((string)box.SelectedItem); RefreshCharts(); };
            filterRow.Children.Add(box);
        }

        void AddDate(string label, DateTime value, Action<DateTime> set) {
            AddLabel(label);
            DatePicker pick = new DatePicker { SelectedDate = value, Width = 120, Height = 30 };
            pick.SelectedDateChanged += delegate {
                // A cleared picker has no value; AppCore keeps its last date and nothing is
                // redrawn.
                if (pick.SelectedDate.HasValue) { set(pick.SelectedDate.Value); RefreshCharts(); }
            };
            filterRow.Children.Add(pick);
        }

        static Border Card(UIElement chart, int column) {
            Border b = new Border { Child = chart, Margin = new Thickness(4), BorderBrush = WpfUi.Border,
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), ClipToBounds = true };
            // The column is set on the border, not the chart, because the border is the child of
            // the charts grid.
            Grid.SetColumn(b, column);
            return b;
        }
    }
}
