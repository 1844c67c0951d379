using System;
using System.Windows;

namespace ClassPoints.Wpf
{
    /// <summary>程序入口：读入数据和账号，登录成功后打开主窗口。</summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // The login dialog closes before the main window opens, so closing a window must not
            // end the application until the main window is shown.
            App app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            AppCore.Load();
            AccountManager.Load();
            LoginWindow login = new LoginWindow();
            login.ShowDialog();
            if (login.Result == null) return;
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run(new MainWindow());
        }
    }
}
