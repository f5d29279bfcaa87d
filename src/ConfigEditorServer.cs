/*
 * Starts and stops the configuration editor service through eConfigEditor and reports each startup
 * stage on the splash screen. Start runs Initialize, Update and Start in that order and adds a
 * status line after each step. If a native DLL fails to load, it closes the splash, offers a
 * download page and exits the process. Any other failure is rethrown with the original message
 * wrapped.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
namespace PelmeNex
{
    static class ConfigEditorServer
    {
        internal static void Stop()
        {
            // Stop runs before Deinitialize, which reverses the startup order used in Start.
            eConfigEditor.Stop(false);
            eConfigEditor.Deinitialize();
        }

        internal static void Start(ushort port = Globals.cePort)
        {
            try
            {
                SplashForm.UpdateText += "Initializing configuration editor service..." + Environment.NewLine;
                eConfigEditor.Initialize("", port, null, IntPtr.Zero);
                SplashForm.UpdateText += "Checking for configuration editor updates..." + Environment.NewLine;
                eConfigEditor.Update(IntPtr.Zero, IntPtr.Zero);
                SplashForm.UpdateText += "Configuration editor update complete." + Environment.NewLine;
                eConfigEditor.Start();
                SplashForm.UpdateText += "Loading UI..." + Environment.NewLine;
            }
            catch (Exception e)
            {
                // The DLL case is detected only by the message text, so a load failure worded
                // differently falls through to the rethrow.
                if(e.Message.Contains("Unable to load DLL"))
                {
                    SplashForm.CloseForm();
                    if (MessageBox.Show("Missing Microsoft Visual C++ 2015 Redistributable." + Environment.NewLine + "Please download package(s) available here: " + Environment.NewLine + "https://www.microsoft.com/en-us/download/details.aspx?id=53587" + Environment.NewLine + "Would you like to go there now?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        Process.Start("https://www.microsoft.com/en-us/download/details.aspx?id=53587");
                    }
                    // Exit code -1 ends the process here, so Start never returns to its caller in
                    // this case.
                    Environment.Exit(-1);
                }
                else
                {
                    throw new Exception("An error occurred while attempting to load the SOLVEREN Configuration Editor. Please visit our online help for suggestions to troubleshoot this issue. (Exception: " + e.Message + ")");
                }
            }
        }
    }
}
