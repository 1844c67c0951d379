using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ClassPoints.Wpf
{
    /// <summary>
    /// The program's shared state: the roster, the records, the deduction reasons and the filter
    /// that StatHelper and the charts read.
    /// </summary>
    public static class AppCore
    {
        /// <summary>The folder holding the data files; by default the executable's folder.</summary>
        public static string DataDir = AppDomain.CurrentDomain.BaseDirectory;
        public static double BaseScore = 60;
        public static List<Student> students = new List<Student>();
        public static List<Record> records = new List<Record>();
        public static List<Reason> subReasons = new List<Reason>();
        /// <summary>全部, 本周, 本月 or 自定义; 自定义 uses CustomStart to CustomEnd, both days included.</summary>
        public static string FilterRange = "全部";
        /// <summary>全部, 加分 or 扣分.</summary>
        public static string FilterType = "全部";
        /// <summary>A student's name, or "" for everyone.</summary>
        public static string FilterStudent = "";
        public static DateTime CustomStart = DateTime.Today;
        public static DateTime CustomEnd = DateTime.Today;

        public static void GetRange(out DateTime start, out DateTime end)
        {
            StatHelper.ResolveRange(FilterRange, CustomStart, CustomEnd, out start, out end);
        }

        /// <summary>Reads students.csv, records.csv and subreasons.csv from DataDir; a missing file gives an empty list.</summary>
        public static void Load()
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            students = ReadCsv("students.csv", 3, c => new Student { Seat = int.Parse(c[0], inv), Name = c[1], Gender = c[2] });
            records = ReadCsv("records.csv", 9, c => new Record
            {
                Id = int.Parse(c[0], inv),
                Time = DateTime.ParseExact(c[1], "yyyy-MM-dd HH:mm:ss", inv),
                Seat = int.Parse(c[2], inv),
                Name = c[3],
                Type = c[4],
                Item = c[5],
                Value = double.Parse(c[6], NumberStyles.Float, inv),
                Mult = c[7],
                Note = c[8]
            });
            subReasons = ReadCsv("subreasons.csv", 6, c => new Reason
            {
                Group = c[0],
                Name = c[1],
                Value = double.Parse(c[2], NumberStyles.Float, inv),
                Variable = bool.Parse(c[3]),
                IsAdd = bool.Parse(c[4]),
                Hint = c[5]
            });
        }

        /// <summary>
        /// UTF-8, a header row, comma-separated; the last column keeps any further commas. Blank
        /// lines and rows with too few columns are passed over.
        /// </summary>
        static List<T> ReadCsv<T>(string fileName, int columns, Func<string[], T> make)
        {
            List<T> list = new List<T>();
            string path = Path.Combine(DataDir, fileName);
            if (!File.Exists(path)) return list;
            string[] lines = File.ReadAllLines(path);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] c = lines[i].Split(new[] { ',' }, columns);
                if (c.Length == columns) list.Add(make(c));
            }
            return list;
        }
    }
}
