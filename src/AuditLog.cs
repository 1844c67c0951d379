using System;
using System.Globalization;
using System.IO;

namespace ClassPoints.Wpf
{
    /// <summary>audit.log in the data folder: one tab-separated line for each action.</summary>
    public static class AuditLog
    {
        /// <summary>Null user and role stand for the signed-in account's name and role key.</summary>
        public static void Write(string action, string target, string detail, bool ok, string error, string user, string role)
        {
            Account who = PermissionManager.Current;
            if (user == null) user = who != null ? who.Name : "-";
            if (role == null) role = who != null ? PermissionManager.RoleKey(who.Role) : "-";
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                user, role, action, target, detail, ok ? "成功" : "失败", error ?? "");
            File.AppendAllText(Path.Combine(AppCore.DataDir, "audit.log"), line + Environment.NewLine);
        }
    }
}
