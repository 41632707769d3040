/*
 * Runs MainForm after routing every unhandled exception, whether on the UI thread or another
 * thread, to one handler that logs it and ends the process with exit code 1.
 */
using System;
using System.Windows.Forms;
using Jalridex.Classes.Application;

namespace Jalridex
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var exceptionLogger = new ExceptionLogger();

            // CatchException sends UI-thread exceptions to ThreadException instead of the default
            // error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => Close(exceptionLogger, e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Close(exceptionLogger, (Exception)e.ExceptionObject);

            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }

        private static void Close(ExceptionLogger exceptionLogger, Exception ex)
        {
            exceptionLogger.LogException(ex);
            Environment.Exit(1);
        }
    }
}
