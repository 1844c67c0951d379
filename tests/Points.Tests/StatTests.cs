/*
 * Checks AppCore.Load's CSV reading and StatHelper's ranking, trend, deduction-reason and
 * date-range results on files that Use writes into a data folder. Records and Row build
 * records.csv rows, and Roster builds a students.csv whose seat 3 has no name. The filters live in
 * AppCore's static fields, so a test that relies on a filter sets it after Use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClassPoints.Wpf;
using Xunit;
using static Points.Tests.TestData;
using Record = ClassPoints.Wpf.Record;

namespace Points.Tests
{
    public class StatTests
    {
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Roster(4) gives a header, then "1,学生1,男", "2,学生2,男", "3,,男" and "4,学生4,男": seat 3 is the
        /// nameless student.
        /// </summary>
        static string Roster(int count)
        {
            string csv = "Seat,Name,Gender\n";
            for (int seat = 1; seat <= count; seat++) csv += seat + "," + (seat == 3 ? "" : "学生" + seat) + ",男\n";
            return csv;
        }

        [Fact]
        public void Load_KeepsCommasInTheLastColumn_PassesOverShortRows_AndMissingFilesGiveEmptyLists()
        {
            // 李四's row has two columns, fewer than three, so it is passed over. Records split into
            // nine columns, so the comma in the note stays in the last one. subreasons.csv is not
            // written and gives an empty list.
            Use("students.csv", "Seat,Name,Gender\n1,张三,男\n2,李四\n",
                "records.csv", Records(Row(7, Today.AddHours(8), 1, "扣分", "迟到", -2, "早读,第二次")));
            Assert.Single(AppCore.students);
            Record r = Assert.Single(AppCore.records);
            Assert.Equal(Today.AddHours(8), r.Time);
            Assert.Equal(-2, r.Value);
            Assert.Equal("早读,第二次", r.Note);
            Assert.NotNull(AppCore.subReasons);
            Assert.Empty(AppCore.subReasons);
        }

        [Fact]
        public void Top10_OrdersByScoreThenSeat_MarksLow_LeavesOutNameless_AndFollowsTheFilter()
        {
            // From a base of 60: seat 5 reaches 70, seats 2 and 7 reach 65, seat 4 falls to 58 and
            // seat 9 to 57. Seat 3's +50 does not count because seat 3 has no name. Ordered by
            // score, then seat, the 11 named students run 5, 2, 7, 1, 6, 8, 10, 11, 12, 4, 9, and
            // the top ten drop seat 9. Seat 4's 58 is below 60, so it is Low.
            Use("students.csv", Roster(12), "records.csv", Records(
                Row(1, Today, 3, "加分", "作业", 50),
                Row(2, Today, 5, "加分", "作业", 10),
                Row(3, Today, 7, "加分", "发言", 5),
                Row(4, Today, 2, "加分", "发言", 5),
                Row(5, Today, 9, "扣分", "迟到", -3),
                Row(6, Today, 4, "扣分", "迟到", -2)));

            List<RankItem> top = StatHelper.BuildTop10();
            Assert.Equal(10, top.Count);
            Assert.DoesNotContain(top, x => x.Seat == 3);
            Assert.Equal(new[] { 5, 2, 7, 1, 6, 8, 10, 11, 12, 4 }, top.Select(x => x.Seat));
            Assert.Equal(70, top[0].Score);
            Assert.True(top[9].Low);
            Assert.False(top[0].Low);

            // Only record 5 passes both filters, so seat 9 gets 60 - 3 = 57, and every other
            // student stays listed at the base score.
            AppCore.FilterType = "扣分";
            AppCore.FilterStudent = "学生9";
            List<RankItem> rank = StatHelper.BuildRanking();
            Assert.Equal(57, rank.Single(x => x.Seat == 9).Score);
            Assert.All(rank.Where(x => x.Seat != 9), x => Assert.Equal(60, x.Score));
        }

        [Fact]
        public void Trend_Has30DaysEndingToday_SeedsFromEarlierRecords_AndDropsLaterOnes()
        {
            // The record from 40 days ago falls before the 30-day window and seeds the running
            // total with 4. The one three days ago is trend[26] and brings the total to 6. Today's
            // -1 is stored as Sub 1 with Net -1 and a total of 5, and tomorrow's +100 is dropped.
            Use("records.csv", Records(
                Row(1, Today.AddDays(-40), 1, "加分", "作业", 4),
                Row(2, Today.AddDays(-3).AddHours(9), 1, "加分", "作业", 2),
                Row(3, Today.AddHours(10), 2, "扣分", "迟到", -1),
                Row(4, Today.AddDays(1), 2, "加分", "作业", 100)));

            List<TrendPoint> trend = StatHelper.BuildTrend();
            Assert.Equal(StatHelper.TrendDays, trend.Count);
            Assert.Equal(Today.AddDays(-29), trend[0].Date);
            Assert.Equal(Today, trend[29].Date);
            Assert.Equal(4, trend[0].Cumulative);
            Assert.Equal(2, trend[26].Add);
            Assert.Equal(6, trend[26].Cumulative);
            Assert.Equal(1, trend[29].Sub);
            Assert.Equal(-1, trend[29].Net);
            Assert.Equal(5, trend[29].Cumulative);
        }

        [Fact]
        public void SubReasonStats_CountsDeductionsOnly_WithGroups_Shares_AndNames()
        {
            // Six 迟到 rows at -2 give 12, the blank reason -3 and 说话 -1, for 16 in all, so 迟到's
            // share is 12 / 16 = 0.75. The order 12, 3, 1 is by total. The +5 迟到 is an addition
            // and is not counted.
            var rows = new List<string>();
            for (int seat = 1; seat <= 6; seat++) rows.Add(Row(seat, Today, seat, "扣分", "迟到", -2));
            rows.Add(Row(10, Today, 1, "扣分", "", -3));
            rows.Add(Row(11, Today, 2, "扣分", "说话", -1));
            rows.Add(Row(12, Today, 1, "加分", "迟到", 5));
            // 说话 is listed in subreasons.csv under 课堂纪律 and 迟到 is not, so 迟到 gets 自定义. The hint's
            // comma stays in the last column.
            Use("students.csv", "Seat,Name,Gender\n1,甲,男\n2,乙,女\n3,丙,男\n4,丁,女\n5,戊,男\n6,己,女\n",
                "subreasons.csv", "Group,Name,Value,Variable,IsAdd,Hint\n课堂纪律,说话,-1,false,false,上课讲话, 提醒一次\n",
                "records.csv", Records(rows.ToArray()));

            List<SubReasonStat> stats = StatHelper.BuildSubReasonStats("全部", Today, Today, "");
            Assert.Equal(new[] { "迟到", "（未填原因）", "说话" }, stats.Select(x => x.Item));
            SubReasonStat late = stats[0];
            Assert.Equal("自定义", late.Group);
            Assert.Equal(6, late.Count);
            Assert.Equal(12, late.Total);
            Assert.Equal(6, late.Students);
            Assert.Equal(0.75, late.Percent, 6);
            // Who names the first five students and then gives the full count.
            Assert.Equal("甲、乙、丙、丁、戊 等 6 人", late.Who);
            Assert.Equal("课堂纪律", stats[2].Group);
            Assert.Equal("乙", stats[2].Who);
        }

        [Fact]
        public void Ranges_WeekStartsOnMondayAndHoldsToday_CustomIncludesItsLastDay()
        {
            DateTime start, end;
            // The week runs from Monday to the next Monday, with the end excluded, and today falls
            // inside it.
            StatHelper.ResolveRange("本周", Today, Today, out start, out end);
            Assert.Equal(DayOfWeek.Monday, start.DayOfWeek);
            Assert.InRange(Today, start, end.AddTicks(-1));
            Assert.Equal(7, (end - start).TotalDays);

            Use();
            // The custom end is the midnight after CustomEnd, excluded: 23:30 on the last day
            // counts, today's midnight does not, and one tick before the first day does not.
            AppCore.FilterRange = "自定义";
            AppCore.CustomStart = Today.AddDays(-2);
            AppCore.CustomEnd = Today.AddDays(-1);
            Assert.True(StatHelper.InFilter(new Record { Time = Today.AddDays(-1).AddHours(23.5) }));
            Assert.False(StatHelper.InFilter(new Record { Time = Today }));
            Assert.False(StatHelper.InFilter(new Record { Time = Today.AddDays(-2).AddTicks(-1) }));
        }
    }
}
