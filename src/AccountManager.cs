using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ClassPoints.Wpf
{
    /// <summary>
    /// One sign-in account; the password is kept only as a PBKDF2 hash with its own salt (Base64).
    /// </summary>
    public class Account
    {
        public string Name = "";
        public Role Role;
        public bool Disabled;
        public string Salt = "";
        public string Hash = "";
    }

    /// <summary>
    /// The accounts in accounts.ini in the data folder, and the sign-in lockout. The file is plain
    /// INI: LastUser before the first section, then one [user name] section for each account.
    /// </summary>
    public static class AccountManager
    {
        /// <summary>How long five failures in a row lock sign-in.</summary>
        public const int LockMinutes = 5;
        const int MaxFailures = 5, Iterations = 100000, SaltBytes = 16, HashBytes = 32;

        static List<Account> accounts = new List<Account>();
        static string lastUser = "";
        static int failures;
        static DateTime lockedUntil = DateTime.MinValue;

        /// <summary>True when Load had to create accounts.ini with the administrator account.</summary>
        public static bool FirstRun;

        static string FilePath { get { return Path.Combine(AppCore.DataDir, "accounts.ini"); } }

        /// <summary>The last signed-in user name; setting it writes it into accounts.ini.</summary>
        public static string LastUser
        {
            get { return lastUser; }
            set
            {
                lastUser = value ?? "";
                List<string> lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath).ToList() : new List<string>();
                int first = lines.FindIndex(l => l.TrimStart().StartsWith("["));
                string key, val;
                int at = lines.FindIndex(0, first < 0 ? lines.Count : first, l => KeyValue(l, out key, out val) && key == "LastUser");
                if (at >= 0) lines[at] = "LastUser=" + lastUser; else lines.Insert(0, "LastUser=" + lastUser);
                File.WriteAllLines(FilePath, lines);
            }
        }

        public static int RemainingAttempts { get { return Math.Max(0, MaxFailures - failures); } }

        /// <summary>
        /// Reads accounts.ini; when it is missing, creates it with admin / admin123. An account
        /// whose Role names no known role is left out.
        /// </summary>
        public static void Load()
        {
            accounts = new List<Account>();
            lastUser = "";
            ClearFailures();
            FirstRun = !File.Exists(FilePath);
            if (FirstRun)
            {
                Account admin = Create("admin", "admin123", Role.Admin);
                File.WriteAllLines(FilePath, new[] {
                    "; 班级积分统计系统账号。密码只以 PBKDF2 加盐哈希保存；把 Disabled 改为 true 即停用该账号。",
                    "LastUser=", "",
                    "[" + admin.Name + "]",
                    "Role=" + PermissionManager.RoleKey(admin.Role),
                    "Disabled=false",
                    "Salt=" + admin.Salt,
                    "Hash=" + admin.Hash });
            }
            Account a = null;
            foreach (string raw in File.ReadAllLines(FilePath))
            {
                string line = raw.Trim(), key, val;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    a = new Account { Name = line.Substring(1, line.Length - 2).Trim() };
                    accounts.Add(a);
                }
                else if (!KeyValue(line, out key, out val)) continue;
                else if (a == null) { if (key == "LastUser") lastUser = val; }
                else if (key == "Role") { if (!TryRole(val, out a.Role)) accounts.Remove(a); }
                else if (key == "Disabled") a.Disabled = string.Equals(val, "true", StringComparison.OrdinalIgnoreCase);
                else if (key == "Salt") a.Salt = val;
                else if (key == "Hash") a.Hash = val;
            }
        }

        public static Account Find(string name)
        {
            return accounts.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>False for no account and for a disabled one; else whether the password's hash matches.</summary>
        public static bool Verify(Account account, string password)
        {
            if (account == null || account.Disabled) return false;
            byte[] hash = Derive(password, Convert.FromBase64String(account.Salt));
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(account.Hash));
        }

        /// <summary>Counts a failed sign-in; the fifth in a row locks sign-in for five minutes.</summary>
        public static void NoteFailure()
        {
            failures++;
            if (failures >= MaxFailures) lockedUntil = DateTime.UtcNow.AddMinutes(LockMinutes);
        }

        /// <summary>Whether sign-in is locked, and for how many more seconds; a lock that has run out starts the count afresh.</summary>
        public static bool IsLocked(out int secondsLeft)
        {
            secondsLeft = 0;
            if (lockedUntil == DateTime.MinValue) return false;
            double left = (lockedUntil - DateTime.UtcNow).TotalSeconds;
            if (left <= 0) { ClearFailures(); return false; }
            secondsLeft = (int)Math.Ceiling(left);
            return true;
        }

        public static void ClearFailures()
        {
            failures = 0;
            lockedUntil = DateTime.MinValue;
        }

        static Account Create(string name, string password, Role role)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltBytes);
            return new Account { Name = name, Role = role, Salt = Convert.ToBase64String(salt), Hash = Convert.ToBase64String(Derive(password, salt)) };
        }

        static byte[] Derive(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, Iterations, HashAlgorithmName.SHA256, HashBytes);
        }

        static bool TryRole(string key, out Role role)
        {
            foreach (Role r in Enum.GetValues(typeof(Role)))
                if (PermissionManager.RoleKey(r) == key) { role = r; return true; }
            role = default(Role);
            return false;
        }

        /// <summary>Splits "key=value"; false for comments and lines without '='.</summary>
        static bool KeyValue(string line, out string key, out string val)
        {
            key = val = null;
            line = line.Trim();
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.StartsWith(";") || line.StartsWith("#")) return false;
            key = line.Substring(0, eq).Trim();
            val = line.Substring(eq + 1).Trim();
            return true;
        }
    }
}
