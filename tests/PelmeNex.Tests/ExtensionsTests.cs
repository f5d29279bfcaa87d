/*
 * Checks the JSON and XML helper extensions against a small configuration tree: validity checks,
 * positional and name-based paths, and the special-element tests.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PelmeNex.Tests
{
    public class ExtensionsTests
    {
        private static readonly XElement Configuration = XElement.Parse(
            "<SOLVEREN><ITEM NAME=\"a\"/><ITEM NAME=\"b\"><NODE NAME=\"c\"/><NODE NAME=\"d\" DELETE=\"1\"/></ITEM>" +
            "<ITEM NAME=\"Ermm\"><ITEM NAME=\"e\"/></ITEM></SOLVEREN>");

        [Fact]
        public void ValidityChecksRefuseWhatTheyCannotParse()
        {
            Assert.True(JExtensions.isValidJson("{\"a\":1}"));
            // Only a JSON object counts as valid; a top-level array fails, as do incomplete text
            // and a trailing extra brace.
            Assert.False(JExtensions.isValidJson("[1]"));
            Assert.False(JExtensions.isValidJson("{a:"));
            Assert.False(JExtensions.isValidJson("{\"a\":1,}}"));
            Assert.True(XExtensions.isValidXml("<a/>"));
            Assert.False(XExtensions.isValidXml("<a>"));
            Assert.False(XExtensions.isValidXml(""));
        }

        [Fact]
        public void AbsolutePathsIndexRepeatedElementsAndNameNestedOnes()
        {
            XElement d = Configuration.Descendants("NODE").Last();
            // Positional paths index from 1 among same-named siblings, so d, the second NODE in
            // the second ITEM, is NODE[2] under ITEM[2]. The name path leaves out the root.
            Assert.Equal("/SOLVEREN/ITEM[2]/NODE[2]", d.GetAbsoluteXPath());
            Assert.Equal("//b/d", d.GetAbsoluteXPathNameValues());
            Assert.Equal("/SOLVEREN", Configuration.GetAbsoluteXPath());
        }

        [Fact]
        public void NameValuePathsFindTheElementOrNull()
        {
            // A leading slash is optional, an empty path gives the root, and a name that is not
            // found gives null. The unnamed first ITEM is skipped, so "a" resolves to ITEM[2].
            Assert.Equal("/SOLVEREN/ITEM[2]/NODE[2]", XExtensions.GetElementPathByNameValuesPath("/b/d", Configuration));
            Assert.Equal("/SOLVEREN", XExtensions.GetElementPathByNameValuesPath("", Configuration));
            Assert.Null(XExtensions.GetElementPathByNameValuesPath("b/x", Configuration));
            Assert.Equal("/SOLVEREN/ITEM[2]", XExtensions.GetElementPathByNameValuesPath("a", XElement.Parse("<SOLVEREN><ITEM/><ITEM NAME=\"a\"/></SOLVEREN>")));
        }

        [Fact]
        public void SpecialElementsAndTheirDescendants()
        {
            // In document order these are a, b, c, d, Ermm and e. The tests expect d and Ermm to
            // count as special and e, which lies under Ermm, to count as a special descendant,
            // while c does not.
            XElement[] items = Configuration.Descendants().ToArray();
            Assert.False(items[0].IsSpecialElement());
            Assert.True(items[3].IsSpecialElement());
            Assert.True(items[4].IsSpecialElement());
            Assert.True(items[5].IsSpecialElementDescendant());
            Assert.False(items[2].IsSpecialElementDescendant());
        }
    }
}
