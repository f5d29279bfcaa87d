/*
 * Checks what startup left behind: the splash progress text, the libraries written beside the
 * executable rather than in the launch folder, the served page, and the refusal of a second start.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Xunit;

namespace PelmeNex.Tests
{
    [Collection("Program")]
    public class StartupTests
    {
        [Fact]
        public void StartShowsProgressWritesTheLibrariesAndServesThePageUntilStopped()
        {
            // Carriage returns are stripped so that the expected lines match whichever line ending
            // the splash text uses.
            Assert.Contains("Initializing configuration editor service...\n" +
                "Checking for configuration editor updates...\n" +
                "Configuration editor update complete.\n" +
                "Loading UI...\n", SplashForm.UpdateText.Replace("\r", ""));
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ecfg.dll")));
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.dll")));
            Assert.False(File.Exists(Path.Combine(ProgramFixture.LaunchFolder, "ecfg.dll")));
            using (WebClient client = new WebClient())
            {
                Assert.Contains("<title>SOLVEREN Configuration Editor</title>", client.DownloadString(ProgramFixture.Url));
                ConfigEditorServer.Stop();
                try
                {
                    Assert.Throws<WebException>(() => client.DownloadString(ProgramFixture.Url));
                }
                finally
                {
                    // Restarting in finally keeps the server up for the other tests that share the
                    // fixture, even when the assertion fails.
                    ConfigEditorServer.Start(ProgramFixture.Port);
                }
            }
        }

        [Fact]
        public void ASecondInstanceIsRefused()
        {
            // Reflection wraps SetupApp's exception in a TargetInvocationException, so the message
            // is read from the inner exception.
            Exception e = Assert.Throws<TargetInvocationException>(() => ProgramFixture.SetupApp.Invoke(null, null));
            Assert.Contains("already running", e.InnerException.Message);
        }
    }
}
