using System;
using System.Globalization;
using System.IO;
using ClassPoints.Wpf;
using Xunit;

// AppCore, AccountManager and PermissionManager are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Points.Tests
{
    static class TestData
    {
        /// <summary>Writes the given files (name, text, name, text, ...) into a new data folder, points AppCore at it and loads it.</summary>
        public static string Use(params string[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "points-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i += 2) File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
            AppCore.DataDir = dir;
            AppCore.FilterRange = "全部"; AppCore.FilterType = "全部"; AppCore.FilterStudent = "";
            AppCore.Load();
            return dir;
        }

        public static string Records(params string[] rows)
        {
            return "Id,Time,Seat,Name,Type,Item,Value,Mult,Note\n" + string.Join("\n", rows) + "\n";
        }

        public static string Row(int id, DateTime time, int seat, string type, string item, double value, string note = "")
        {
            return string.Join(",", id.ToString(CultureInfo.InvariantCulture), time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                seat.ToString(CultureInfo.InvariantCulture), "", type, item, value.ToString(CultureInfo.InvariantCulture), "1", note);
        }
    }
}
