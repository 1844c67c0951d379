/*
 * Builds the sign-in dialog and checks a typed user name and password against AccountManager. The
 * constructor stacks a title bar above a body grid, which is either loaded from a XAML layout or
 * built in code. It then looks up five named controls in that body and routes Enter keys and the
 * button click into DoLogin. DoLogin checks the lockout state, verifies the account and writes
 * every attempt to AuditLog. On success it signs the account in through PermissionManager, stores
 * it in Result and closes the window with DialogResult true.
 */
using System;
using Wpf.Ui.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = System.Windows.Controls.TextBox;
using TextBlock = System.Windows.Controls.TextBlock;
using PasswordBox = System.Windows.Controls.PasswordBox;
using Button = System.Windows.Controls.Button;
using WpfUi = ClassPoints.Wpf.Ui;

namespace ClassPoints.Wpf {
    /// <summary>登录窗口：WPF-UI 无边框标题栏，布局来自 XAML。</summary>
    public class LoginWindow : FluentWindow {
        /// <summary>
        /// These five fields are filled either by name lookup in the XAML body or directly by
        /// BuildFallbackBodyInto, which overwrites all of them.
        /// </summary>
        TextBox userBox;
        PasswordBox pwdBox;
        TextBlock hint, footer;
        Button loginBtn;
        /// <summary>
        /// Stays null until DoLogin succeeds, so a caller can read it after the dialog closes to
        /// get the signed-in account.
        /// </summary>
        public Account Result;

        public LoginWindow() {
            Result = null;
            Title = "登录 · 班级积分统计系统";
            Width = 860; Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = true;
            ExtendsContentIntoTitleBar = true;
            WindowCornerPreference = WindowCornerPreference.Round;
            WindowBackdropType = WindowBackdropType.None;
            FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei UI, Microsoft YaHei, Segoe UI");

            var root = new Grid { Background = WpfUi.Bg };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            TitleBar tb = new TitleBar { Title = "登录", Height = 44, ShowMaximize = false, CanMaximize = false, ShowMinimize = false, ForceShutdown = true };
            Grid.SetRow(tb, 0); root.Children.Add(tb);

            Grid body;
            // If the layout does not load as a Grid, the code-built card is used instead, so the
            // window always has a body.
            if (ChartUi.LoadLayout("LoginWindow.xaml") is Grid lg) body = lg;
            else { body = BuildFallbackBody(); }
            Grid.SetRow(body, 1); root.Children.Add(body);
            Content = root;

            userBox = ChartUi.Find<TextBox>(body, "UserBox");
            pwdBox = ChartUi.Find<PasswordBox>(body, "PwdBox");
            hint = ChartUi.Find<TextBlock>(body, "Hint");
            footer = ChartUi.Find<TextBlock>(body, "Footer");
            loginBtn = ChartUi.Find<Button>(body, "LoginBtn");
            // Without any one of these three controls the window cannot log in, so the loaded
            // content is discarded and the fallback card is built inside the same grid that
            // already sits in row 1.
            if (userBox == null || pwdBox == null || loginBtn == null) {
                body.Children.Clear(); BuildFallbackBodyInto(body);
            }

            // Prefills the last successful user name, which DoLogin saves on success.
            userBox.Text = AccountManager.LastUser;
            loginBtn.Click += delegate { DoLogin(); };
            pwdBox.KeyDown += delegate(object s, KeyEventArgs e) { if (e.Key == Key.Return) DoLogin(); };
            // Enter in the user name box only moves focus to the password box. Enter in the
            // password box submits.
            userBox.KeyDown += delegate(object s, KeyEventArgs e) { if (e.Key == Key.Return) pwdBox.Focus(); };
            if (AccountManager.FirstRun) {
                hint.Foreground = WpfUi.Accent;
                hint.Text = "首次运行：已创建管理员账号 admin，初始密码 admin123。请登录后立即修改密码。";
            }
            footer.Text = "连续输错 5 次将锁定 5 分钟。密码以 PBKDF2 加盐哈希保存在 accounts.ini，不存明文。";
            // Focus is set once the window is loaded, so a prefilled name sends the cursor
            // straight to the password box.
            Loaded += delegate {
                if (userBox.Text.Length > 0) pwdBox.Focus(); else userBox.Focus();
            };
        }

        Grid BuildFallbackBody() {
            Grid body = new Grid { Background = WpfUi.Bg };
            BuildFallbackBodyInto(body);
            return body;
        }

        /// <summary>
        /// Fills the given grid with a fixed-width centred card and assigns all five control
        /// fields, replacing any earlier lookups.
        /// </summary>
        void BuildFallbackBodyInto(Grid g) {
            Border card = new Border { Width = 392, Background = System.Windows.Media.Brushes.White,
                BorderBrush = WpfUi.Border, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(30, 26, 30, 26) };
            StackPanel sp = new StackPanel();
            sp.Children.Add(WpfUi.Txt("班级积分统计系统", 22, true, null));
            sp.Children.Add(WpfUi.Txt("请登录以继续", 12.5, false, WpfUi.Muted));
            sp.Children.Add(WpfUi.Txt("用户名", 12.5, false, WpfUi.Muted));
            userBox = new TextBox { Height = 38, FontSize = 14, Margin = new Thickness(0, 6, 0, 12) };
            sp.Children.Add(userBox);
            sp.Children.Add(WpfUi.Txt("密码", 12.5, false, WpfUi.Muted));
            pwdBox = new PasswordBox { Height = 38, FontSize = 14, Margin = new Thickness(0, 6, 0, 12) };
            sp.Children.Add(pwdBox);
            hint = WpfUi.Txt("", 12, false, WpfUi.Sub);
            hint.TextWrapping = TextWrapping.Wrap;
            sp.Children.Add(hint);
            loginBtn = new Button { Content = "登  录", Height = 40, FontSize = 15, Background = WpfUi.Accent,
                Foreground = System.Windows.Media.Brushes.White, BorderThickness = new Thickness(0), Margin = new Thickness(0, 10, 0, 0) };
            sp.Children.Add(loginBtn);
            footer = WpfUi.Txt("", 11, false, WpfUi.Muted);
            footer.TextWrapping = TextWrapping.Wrap;
            sp.Children.Add(footer);
            card.Child = sp;
            g.Children.Add(card);
        }

        void DoLogin() {
            int remain;
            // A lockout ends the attempt before any input is read, so a locked state adds no
            // further failure and no audit entry.
            if (AccountManager.IsLocked(out remain)) {
                hint.Foreground = WpfUi.Sub;
                hint.Text = "登录已锁定，请在 " + remain + " 秒后重试。";
                return;
            }
            // Only the user name is trimmed. The password is used exactly as typed, and a null
            // value becomes an empty string.
            string usr = (userBox.Text ?? "").Trim();
            string pwd = pwdBox.Password ?? "";
            Account a = AccountManager.Find(usr);
            // The result of Find is passed on even when it is null, so an unknown user takes the
            // same failure path as a wrong password.
            if (!AccountManager.Verify(a, pwd)) {
                AccountManager.NoteFailure();
                // The role column is "-" when no account matched the name.
                AuditLog.Write("登录", usr, "账号 " + usr, false, "密码错误或账号停用", usr,
                    a == null ? "-" : PermissionManager.RoleKey(a.Role));
                // The lock is checked again after NoteFailure, so the failure that reaches the
                // limit shows the lockout message instead of a remaining-attempts count.
                if (AccountManager.IsLocked(out remain)) hint.Text = "密码错误。连续失败 5 次，已锁定 " + AccountManager.LockMinutes + " 分钟。";
                else hint.Text = "用户名或密码不正确，还可尝试 " + AccountManager.RemainingAttempts + " 次。";
                hint.Foreground = WpfUi.Sub;
                pwdBox.Password = ""; pwdBox.Focus();
                return;
            }
            // The failure counter is reset before sign-in, so earlier misses do not carry over to
            // the next login.
            AccountManager.ClearFailures();
            AccountManager.LastUser = usr;
            PermissionManager.SignIn(a);
            Result = a;
            AuditLog.Write("登录", usr, "角色 " + PermissionManager.RoleName(a.Role), true, "", null, null);
            // Setting DialogResult to true tells the caller the login succeeded. Close follows as
            // an explicit step.
            DialogResult = true;
            Close();
        }
    }
}
