using System;

namespace ClassPoints.Wpf
{
    /// <summary>
    /// One row of the ranking; Low marks a score below the base score.
    /// </summary>
    public class RankItem
    {
        public int Seat;
        public string Name = "";
        public double Score;
        public bool Low;
    }

    /// <summary>
    /// One day of the trend; Sub is kept positive, Net is Add - Sub, Cumulative the running total.
    /// </summary>
    public class TrendPoint
    {
        public DateTime Date;
        public double Add;
        public double Sub;
        public double Net;
        public double Cumulative;
    }

    /// <summary>
    /// One deduction reason: Total is a positive magnitude, Percent a 0..1 share of all deductions.
    /// </summary>
    public class SubReasonStat
    {
        public string Item = "";
        public string Group = "";
        public int Count;
        public double Total;
        public int Students;
        public double Percent;
        public string Who = "";
    }
}
