/*
 * Drives the editor's commands directly, without dialogs, against the shared program fixture and
 * its running server. Results are checked by exporting slot 0 of eConfigEditor and reading values
 * by name path. Each test gets a fresh editor and its own temp folder, and Dispose removes both
 * afterwards.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelmeNex.Tests
{
    [Collection("Program")]
    public class ConfigurationEditorTests : IDisposable
    {
        private readonly ConfigurationEditor editor = new ConfigurationEditor(ProgramFixture.Url);
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            editor.Dispose();
            Directory.Delete(folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            // The added line ending checks that OpenFile and MergeFile trim their input.
            File.WriteAllText(path, text + Environment.NewLine);
            return path;
        }

        private static string Value(string namePath)
        {
            return ProgramFixture.ValueAt(eConfigEditor.Export(0), namePath);
        }

        [Fact]
        public void NewLoadsTheSelectedProductsDefaultPolicy()
        {
            Assert.Equal("solveren.local.products.endpoint", editor.SelectedProduct.Path);
            editor.NewConfiguration();
            // The Endpoint default policy sets this connection port to 2222.
            Assert.Equal("2222", Value("RemoteAdministrator/Server/Configuration/Connection/VALUE/0/Port"));
        }

        [Fact]
        public void OpenLoadsAPolicyOrAConfiguration()
        {
            editor.OpenFile(Write("policy.json", "{\"header\":{\"id\":7},\"children\":[{\"id\":0,\"operation\":\"add\",\"data\":{\"Firewall\":{\"Enabled\":false}}}]}"));
            Assert.Equal("false", Value("Firewall/Enabled"));
            editor.OpenFile(Write("configuration.xml", "<SOLVEREN><ITEM NAME=\"Proxy\"><NODE NAME=\"Port\" TYPE=\"number\" VALUE=\"3128\"/></ITEM></SOLVEREN>"));
            Assert.Equal("3128", Value("Proxy/Port"));
            // Opening replaces the configuration rather than merging into it, so the Firewall
            // value from the first open is gone.
            Assert.Null(Value("Firewall/Enabled"));
            // The served page carries the loaded configuration, with its quotes escaped as &quot;.
            Assert.Contains("NAME=&quot;Proxy&quot;", new System.Net.WebClient().DownloadString(ProgramFixture.Url));
        }

        [Fact]
        public void MergeSetsThePolicysValuesOverTheConfiguration()
        {
            editor.OpenFile(Write("configuration.xml", "<SOLVEREN><ITEM NAME=\"Proxy\"><NODE NAME=\"Port\" TYPE=\"number\" VALUE=\"3128\"/>" +
                "<NODE NAME=\"Host\" TYPE=\"string\" VALUE=\"old\"/></ITEM></SOLVEREN>"));
            editor.MergeFile(Write("policy.json", "{\"header\":{\"id\":7},\"children\":[{\"id\":0,\"operation\":\"add\",\"data\":{\"Proxy\":{\"Host\":\"new\"}}}]}"));
            Assert.Equal("new", Value("Proxy/Host"));
            // Host takes the policy's new value, while Port, which the policy does not mention,
            // keeps 3128.
            Assert.Equal("3128", Value("Proxy/Port"));
        }

        [Fact]
        public void SaveWritesAConfigurationOrAPolicy()
        {
            editor.OpenFile(Write("configuration.xml", "<SOLVEREN><ITEM NAME=\"Proxy\"><NODE NAME=\"Port\" TYPE=\"number\" VALUE=\"3128\"/></ITEM></SOLVEREN>"));
            string xml = Path.Combine(folder, "saved.xml"), json = Path.Combine(folder, "saved.json");
            editor.SaveFile(xml);
            editor.SaveFile(json);
            Assert.Equal("3128", ProgramFixture.ValueAt(File.ReadAllText(xml), "Proxy/Port"));
            // The number-typed node becomes a JSON number, not a string, in the data of the
            // policy's first child.
            Assert.Equal(3128, (int)JObject.Parse(File.ReadAllText(json))["children"][0]["data"]["Proxy"]["Port"]);
        }

        [Fact]
        public void AFileThatIsNeitherLeavesTheConfigurationAsItWas()
        {
            editor.NewConfiguration();
            string before = eConfigEditor.Export(0);
            string path = Write("notes.txt", "neither a configuration nor a policy");
            Assert.Throws<InvalidDataException>(() => editor.OpenFile(path));
            Assert.Throws<InvalidDataException>(() => editor.MergeFile(path));
            // Both failures throw before importing, so the export still matches what
            // NewConfiguration loaded.
            Assert.Equal(before, eConfigEditor.Export(0));
        }
    }
}
