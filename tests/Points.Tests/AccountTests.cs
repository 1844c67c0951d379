/*
 * Checks AccountManager's sign-in rules and AuditLog's line format in the folder that Use returns.
 * AccountManager and PermissionManager keep static state, so each test calls Load after Use to
 * start from the file; Load also clears the failure count and the lock. A first Load with no
 * accounts.ini creates the admin account, which most tests then use.
 */
using System.IO;
using System.Linq;
using ClassPoints.Wpf;
using Xunit;
using static Points.Tests.TestData;

namespace Points.Tests
{
    public class AccountTests
    {
        [Fact]
        public void FirstLoad_CreatesAdminWithHashedPassword_SecondLoadIsNoFirstRun()
        {
            string dir = Use();
            AccountManager.Load();
            Assert.True(AccountManager.FirstRun);
            Assert.True(AccountManager.Verify(AccountManager.Find("admin"), "admin123"));
            string ini = File.ReadAllText(Path.Combine(dir, "accounts.ini"));
            // Only the salt and the PBKDF2 hash are written, so the plain password never appears
            // in the file.
            Assert.DoesNotContain("admin123", ini);
            // Now the file exists, so FirstRun is false, and the salt and hash read back from the
            // file still verify.
            AccountManager.Load();
            Assert.False(AccountManager.FirstRun);
            Assert.True(AccountManager.Verify(AccountManager.Find("admin"), "admin123"));
        }

        [Fact]
        public void Verify_RejectsWrongPassword_UnknownUser_AndDisabledAccount()
        {
            string dir = Use();
            AccountManager.Load();
            Account admin = AccountManager.Find("admin");
            Assert.False(AccountManager.Verify(admin, "admin124"));
            Assert.Null(AccountManager.Find("nobody"));
            // A null account gives false rather than an exception.
            Assert.False(AccountManager.Verify(null, "admin123"));

            string path = Path.Combine(dir, "accounts.ini");
            // Load compares Disabled with "true" ignoring case, so after this reload the account
            // is disabled and even the right password fails.
            File.WriteAllText(path, File.ReadAllText(path).Replace("Disabled=false", "Disabled=true"));
            AccountManager.Load();
            Assert.False(AccountManager.Verify(AccountManager.Find("admin"), "admin123"));
        }

        [Fact]
        public void FifthFailureInARow_LocksForFiveMinutes()
        {
            Use();
            AccountManager.Load();
            int seconds;
            // After four failures RemainingAttempts is 5 - 4 = 1, and no lock is set, since it
            // starts only when the count reaches 5.
            for (int i = 0; i < 4; i++) AccountManager.NoteFailure();
            Assert.Equal(1, AccountManager.RemainingAttempts);
            Assert.False(AccountManager.IsLocked(out seconds));
            AccountManager.NoteFailure();
            Assert.True(AccountManager.IsLocked(out seconds));
            // The lock is five minutes, and IsLocked rounds up, so the value is at most 300; 295
            // leaves room for a slow run.
            Assert.InRange(seconds, 295, 300);
            AccountManager.ClearFailures();
            Assert.False(AccountManager.IsLocked(out seconds));
            Assert.Equal(5, AccountManager.RemainingAttempts);
        }

        [Fact]
        public void LastUser_SurvivesAReload()
        {
            Use();
            AccountManager.Load();
            // The setter rewrites the LastUser line above the first section and leaves the [admin]
            // section as it was, so the reload finds both.
            AccountManager.LastUser = "admin";
            AccountManager.Load();
            Assert.Equal("admin", AccountManager.LastUser);
            Assert.True(AccountManager.Verify(AccountManager.Find("admin"), "admin123"));
        }

        [Fact]
        public void AuditLog_NamesTheSignedInAccount_WhenUserAndRoleAreNull()
        {
            string dir = Use();
            AccountManager.Load();
            // Passed before anyone signs in, with the user and role given explicitly.
            AuditLog.Write("登录", "bob", "账号 bob", false, "密码错误或账号停用", "bob", "-");
            PermissionManager.SignIn(AccountManager.Find("admin"));
            AuditLog.Write("登录", "admin", "角色 " + PermissionManager.RoleName(Role.Admin), true, "", null, null);
            string[] lines = File.ReadAllLines(Path.Combine(dir, "audit.log"));
            Assert.Equal(2, lines.Length);
            // Skip(1) drops the timestamp, and the null error is written as an empty last field.
            Assert.Equal(new[] { "bob", "-", "登录", "bob", "账号 bob", "失败", "密码错误或账号停用" }, lines[0].Split('\t').Skip(1));
            Assert.Equal(new[] { "admin", "admin", "登录", "admin", "角色 管理员", "成功", "" }, lines[1].Split('\t').Skip(1));
        }
    }
}
