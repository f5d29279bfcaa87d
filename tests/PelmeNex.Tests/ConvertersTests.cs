/*
 * Checks the four Converters functions for the EFSW product: converting between XML configurations
 * and base64 JSON policies, merging policies, and handling empty, plain-text, already-converted
 * and invalid input. Each failure is expected as an empty string, not an exception. Encode and
 * Decode apply and remove the base64-over-UTF-8 wrapping that policies travel in.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelmeNex.Tests
{
    [Collection("Program")]
    public class ConvertersTests
    {
        private const string Product = "solveren.local.products.efsw";
        /// <summary>
        /// Holds a number, a bool, and a one-entry array whose NODE is named by its index and whose
        /// value has an escaped ampersand.
        /// </summary>
        private const string Configuration = "<SOLVEREN><ITEM NAME=\"Scanner\"><NODE NAME=\"Level\" TYPE=\"number\" VALUE=\"5\"/>" +
            "<NODE NAME=\"Enabled\" TYPE=\"bool\" VALUE=\"true\"/><ITEM NAME=\"Hosts\" TYPE=\"array\">" +
            "<NODE NAME=\"0\" TYPE=\"string\" VALUE=\"a &amp; b\"/></ITEM></ITEM></SOLVEREN>";
        /// <summary>
        /// Two children both set Scanner.Level, first to 5 and then to 9, and only the first sets
        /// Name.
        /// </summary>
        private const string Policy = "{\"header\":{\"id\":1,\"releaseTag\":0},\"children\":[" +
            "{\"id\":0,\"operation\":\"add\",\"data\":{\"Scanner\":{\"Level\":5,\"Name\":\"first\"}},\"settings\":{}}," +
            "{\"id\":1,\"operation\":\"add\",\"data\":{\"Scanner\":{\"Level\":9}},\"settings\":{}}]}";

        private static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        [Fact]
        public void ConfigurationToPolicyAndBackKeepsItsValues()
        {
            // A converted configuration lands in the data of the policy's first child, keeping
            // each node's type and unescaping "a &amp; b" to "a & b". Converting back restores the
            // same values as text.
            string policy = Converters.ConvertConfigurationToB64Policy(Product, Encode(Configuration));
            JToken data = JObject.Parse(Decode(policy))["children"][0]["data"];
            Assert.Equal(5, (int)data["Scanner"]["Level"]);
            Assert.True((bool)data["Scanner"]["Enabled"]);
            Assert.Equal("a & b", (string)data["Scanner"]["Hosts"][0]);

            string xml = Converters.ConvertPolicyToXmlConfiguration(Product, policy);
            Assert.Equal("5", ProgramFixture.ValueAt(xml, "Scanner/Level"));
            Assert.Equal("true", ProgramFixture.ValueAt(xml, "Scanner/Enabled"));
            Assert.Equal("a & b", ProgramFixture.ValueAt(xml, "Scanner/Hosts/0"));
        }

        [Fact]
        public void PolicyToB64ConfigurationAppliesItsChildrenInOrder()
        {
            // Children apply in order: Level ends at 9 from child 1, while Name from child 0
            // survives.
            string xml = Decode(Converters.ConvertPolicyToB64Configuration(Product, Policy));
            Assert.Equal("9", ProgramFixture.ValueAt(xml, "Scanner/Level"));
            Assert.Equal("first", ProgramFixture.ValueAt(xml, "Scanner/Name"));
        }

        [Fact]
        public void MergeLetsTheSecondPolicyWinAndKeepsTheFirstPolicysOtherValues()
        {
            string second = Encode("{\"header\":{\"id\":2},\"children\":[{\"id\":0,\"operation\":\"add\",\"data\":{\"Scanner\":{\"Name\":\"second\"}}}]}");
            JObject merged = JObject.Parse(Decode(Converters.MergeB64Policies(Encode(Policy), second)));
            // The merged policy keeps the first header (id 1) and appends the second policy's
            // child as id 2, after ids 0 and 1.
            Assert.Equal(1, (int)merged["header"]["id"]);
            Assert.Equal(new[] { 0, 1, 2 }, new[] { (int)merged["children"][0]["id"], (int)merged["children"][1]["id"], (int)merged["children"][2]["id"] });

            string xml = Converters.ConvertPolicyToXmlConfiguration(Product, Encode(merged.ToString()));
            // The second policy's Name wins, while Level 9 from the first policy is kept.
            Assert.Equal("second", ProgramFixture.ValueAt(xml, "Scanner/Name"));
            Assert.Equal("9", ProgramFixture.ValueAt(xml, "Scanner/Level"));
        }

        [Fact]
        public void EmptyInputGivesEmptyResults()
        {
            // Blank, empty or null input gives an empty string. Merging with one side empty
            // returns the other side's text unchanged.
            Assert.Equal("", Converters.ConvertConfigurationToB64Policy(Product, " "));
            Assert.Equal("", Converters.ConvertPolicyToB64Configuration(Product, ""));
            Assert.Equal("", Converters.ConvertPolicyToXmlConfiguration(Product, null));
            Assert.Equal("", Converters.MergeB64Policies("", " "));
            Assert.Equal(Policy, Converters.MergeB64Policies("", Policy));
            Assert.Equal(Policy, Converters.MergeB64Policies(Policy, ""));
        }

        [Fact]
        public void InputAlreadyOfTheTargetKindPassesThrough()
        {
            // Input already of the target kind comes back untouched, except that the XML-returning
            // function gives it as plain text.
            Assert.Equal(Encode(Policy), Converters.ConvertConfigurationToB64Policy(Product, Encode(Policy)));
            Assert.Equal(Encode(Configuration), Converters.ConvertPolicyToB64Configuration(Product, Encode(Configuration)));
            Assert.Equal(Configuration, Converters.ConvertPolicyToXmlConfiguration(Product, Encode(Configuration)));
        }

        [Fact]
        public void InputThatIsNotBase64IsReadAsPlainText()
        {
            // Plain, non-base64 policies and configurations are accepted, while text that parses
            // as neither gives an empty string.
            Assert.Equal("9", ProgramFixture.ValueAt(Converters.ConvertPolicyToXmlConfiguration(Product, Policy), "Scanner/Level"));
            Assert.NotEqual("", Converters.ConvertConfigurationToB64Policy(Product, Configuration));
            Assert.Equal("", Converters.ConvertPolicyToXmlConfiguration(Product, "neither <xml> nor {json"));
        }

        [Fact]
        public void UnknownProductsAndInputsThatAreNoPolicyFail()
        {
            // An unknown product path fails, and so does a merge whose second policy has children
            // that are not an array.
            Assert.Equal("", Converters.ConvertConfigurationToB64Policy("solveren.local.products.unknown", Configuration));
            Assert.Equal("", Converters.MergeB64Policies(Policy, "{\"children\":1}"));
        }
    }
}
