/*
 * Wraps clipboard access so that failures are logged instead of propagated. Clear empties three
 * clipboards and retries once after a short pause, while SetText and SetDataObject rely on the
 * WinForms retry overload. When an attempt finally fails, every path goes through
 * ThrowProcessCausingError. That method asks Windows which window has the clipboard open and
 * appends its title to an error log entry. Nothing is rethrown to the caller.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BraraNex.Aves.ArchiviaDoc
{
    public class ClipboardError
    {
        /// <summary>
        /// Returns the handle of the window that currently has the clipboard open, used here to
        /// name the blocker in the log.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetOpenClipboardWindow", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern System.IntPtr GetOpenClipboardWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowText(System.IntPtr hwnd, StringBuilder lpString, int cch);

        public static void Clear()
        {
            try
            {
                // Provo a svuotare
                Clipboard.Clear();
                My.MyProject.Computer.Clipboard.Clear();
                Aves.AvesClipboard.Manager.Clear();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Provo ad aspettare un attimo ed a svuotare
                Thread.Sleep(199);
                // The retry repeats all three clears, so any clear skipped because an earlier one
                // threw in the first pass is attempted again.
                try
                {
                    // Provo a svuotare
                    Clipboard.Clear();
                    My.MyProject.Computer.Clipboard.Clear();
                    Aves.AvesClipboard.Manager.Clear();
                }
                catch (Exception ex2)
                {
                    ProjectData.SetProjectError(ex2);
                    // Non potendo farci niente genero un errore
                    Exception ex3 = ex2;
                    // A second failure is only logged, and Clear returns normally.
                    ThrowProcessCausingError(ex3.Message);
                    ProjectData.ClearProjectError();
                }
                ProjectData.ClearProjectError();
            }
        }

        public static void SetText(string txt)
        {
            // Copies txt with copy set to true and lets WinForms retry 14 times at 137 ms
            // intervals, about 1.9 seconds, before giving up.
            ClipboardError.SetDataObject(txt, true, 14, 137);
        }

        public static void SetDataObject(object data, bool copy, int retryTimes, int retryDelay)
        {
            try
            {
                Clipboard.SetDataObject(RuntimeHelpers.GetObjectValue(data), copy, retryTimes, retryDelay);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Non potendo farci niente genero un errore
                Exception ex2 = ex;
                ThrowProcessCausingError(ex2.Message);
                ProjectData.ClearProjectError();
            }
        }

        private static string getOpenClipboardWindowText()
        {
            System.IntPtr openClipboardWindow = ClipboardError.GetOpenClipboardWindow();
            StringBuilder stringBuilder = new StringBuilder(501);
            // The buffer holds 501 characters and 500 is passed as the limit, which includes the
            // terminator, so titles longer than 499 characters are cut.
            ClipboardError.GetWindowText(new System.IntPtr(openClipboardWindow.ToInt32()), stringBuilder, 500);
            return stringBuilder.ToString();
        }

        private static void ThrowProcessCausingError(string msg)
        {
            msg = msg + Environment.NewLine;
            msg = msg + Environment.NewLine;
            msg = msg + "Clipboard bloccata da:";
            msg = msg + Environment.NewLine;
            msg = msg + ClipboardError.getOpenClipboardWindowText();
            My.MyApp.Logs.AppendError("Errore di accesso alla clipboard: " + msg.ToString());
        }
    }
}
