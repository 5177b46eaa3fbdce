/*
 * Starts the application. It reads a clamped scale factor, wraps the login form in a full-screen
 * main form and creates the platform from it. It then initialises the file helper through
 * MNPlatform.Inst and starts a background connection check. Finally it runs the message loop on
 * the main form.
 */
using Microsoft.WindowsCE.Forms;
using System;
using System.Threading;
using System.Windows.Forms;
using AldeLin.Login;
using AldeLin.Utils;
using System.Net;
using AldeLin.Utils.Modal;
using AldeLin.WebService;

namespace AldeLin.WinCE
{
    static class Program
    {
        [MTAThread]
        static void Main()
        {
            LoadScale();
            LoginForm loginForm = new LoginForm();
            var mainForm = ModalDialogHandler.CreateForm(null, loginForm, null,
                ModalDialogSize.FullScreen, (d, byButton, buttons) => { });

            var platformCreator = new PlatformCreator();
            platformCreator.Create(mainForm);

            MNPlatform.Inst.CreateFileHelper(null).Init();
            // IsBackground lets the process exit when the message loop ends, even if the check is
            // still running.
            var initialSetupTask = new System.Threading.Thread(() => ThreadFunction()) { IsBackground = true };
            initialSetupTask.Start();

            var loginController = new LoginController(loginForm, null);
            loginForm.ApplyColors();
            Application.Run(mainForm);
        }

        private static void LoadScale()
        {
            int iResult = 1; // Default = 1

            // Any failure reading or parsing the setting keeps the default of 1. The value is then
            // clamped to 1..3, so 5 becomes 3 and 0 becomes 1.
            try
            {
                iResult = int.Parse(AppSettings.Settings["ScaleFactor"]);
            }
            catch (Exception ex) { }

            if (iResult > 3) { iResult = 3; }
            if (iResult < 1) { iResult = 1; }

            MNUserControl.Scale = iResult; // Default = 1
        }

        private static void ThreadFunction()
        {
            try
            {
                // Builds a configuration from fixed one-letter values just to call CheckConnection
                // with 3000. Any exception is swallowed, so a failure ends only this thread.
                var loginConfig = new LoginConfiguration { Server = "a", Instance = "b", Domain = "c", Company = "d", Password = "p", Username = "u", Language = "h" };
                var servercaller = new ServerCaller(loginConfig, new LogoutHandler(), null, null, null);
                servercaller.CheckConnection(3000);
            }
            catch
            {

            }
        }
    }//class
}
