using System.IO;
using System.Net;
using Xunit;

namespace PelmeNex.Tests
{
    [Collection("Program")]
    public class StartupTests
    {
        [Fact]
        public void StartShowsProgressWritesTheLibrariesAndServesThePageUntilStopped()
        {
            Assert.Contains("Initializing configuration editor service...\n" +
                "Checking for configuration editor updates...\n" +
                "Configuration editor update complete.\n" +
                "Loading UI...\n", SplashForm.UpdateText.Replace("\r", ""));
            Assert.True(File.Exists("ecfg.dll"));
            Assert.True(File.Exists("updater.dll"));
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
                    ConfigEditorServer.Start(ProgramFixture.Port);
                }
            }
        }
    }
}
