/*
 * Startup and teardown for the "Program" test collection, plus a lookup that reads a VALUE
 * attribute by name path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using Xunit;

namespace PelmeNex.Tests
{
    // Starts the program as Main does, up to the editor window, from another folder than its own, once for
    // the tests that need the library.
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// The server listens on this fixed port, so the port must be free on the test machine.
        /// </summary>
        public const ushort Port = 18082;
        public static readonly string Url = "http://127.0.0.1:" + Port + "/";
        public static readonly string LaunchFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        public static readonly MethodInfo SetupApp = typeof(Program).GetMethod("SetupApp", BindingFlags.NonPublic | BindingFlags.Static);

        public ProgramFixture()
        {
            // Moving into a fresh temp folder lets StartupTests check that nothing is written to
            // the launch folder.
            Directory.SetCurrentDirectory(LaunchFolder);
            SplashForm.ShowSplashScreen();
            // SetupApp is private and static, so it is reached through reflection.
            SetupApp.Invoke(null, null);
            ConfigEditorServer.Start(Port);
        }

        public void Dispose()
        {
            ConfigEditorServer.Stop();
            Directory.Delete(LaunchFolder, true);
        }

        public static string ValueAt(string xml, string namePath)
        {
            XDocument doc = XDocument.Parse(xml);
            string path = XExtensions.GetElementPathByNameValuesPath(namePath, doc.Root);
            // A name path that matches no element yields null, and so does an element without a
            // VALUE attribute.
            return path == null ? null : (string)doc.XPathSelectElement(path).Attribute("VALUE");
        }
    }

    /// <summary>
    /// Every test class tagged "Program" shares this one fixture instance, and xUnit runs those
    /// classes one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
