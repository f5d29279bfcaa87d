/*
 * Validates JSON and XML text and builds or resolves paths to elements in an XML configuration
 * tree. A path can be positional, such as /a/b[2], or built from the NAME attribute values along
 * the way, such as /R/X. GetElementPathByNameValuesPath turns a NAME-value path into a positional
 * one: it walks the NAME matches down from a start element, then calls GetAbsoluteXPath, which
 * relies on IndexPosition. IsSpecialElement and IsSpecialElementDescendant flag elements, or
 * elements inside subtrees, that carry DELETE or APPEND attributes or certain NAME values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace PelmeNex
{
    public static class JExtensions
    {
        public static bool isValidJson(string json)
        {
            // Only a JSON object counts. Arrays, bare values and text with leading or trailing
            // whitespace fail the brace check before parsing is tried.
            if ((json.StartsWith("{") && json.EndsWith("}"))) //For object
            {
                try
                {
                    JToken.Parse(json);
                    return true;
                }
                catch
                {
                    return false;
                }
            } else
            {
                return false;
            }
        }
    }

    public static class XExtensions
    {
        /// <summary>
        /// Builds a positional path from the root down. Example: in
        /// &lt;a&gt;&lt;b/&gt;&lt;b&gt;&lt;c/&gt;&lt;/b&gt;&lt;/a&gt;, the element c gives
        /// /a/b[2]/c[1]. The root has no index, because IndexPosition returns -1 for it.
        /// </summary>
        public static string GetAbsoluteXPath(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Func<XElement, string> relativeXPath = e =>
            {
                int index = e.IndexPosition();
                string name = e.Name.LocalName;

                // if the element is the root, no index is required

                return (index == -1)
                    ? "/" + name
                    : string.Format
                    (
                        "/{0}[{1}]",
                        name,
                        index.ToString()
                    );
            };

            var ancestors = from e in element.Ancestors()
                            select relativeXPath(e);

            return string.Concat
            (
                ancestors.Reverse().ToArray()) +
                relativeXPath(element);
        }

        /// <summary>
        /// Uses NAME attribute values in place of element names and adds no indices. Both branches
        /// produce "/" plus the name, and an element without NAME adds an empty segment, so root
        /// NAME="R" with child NAME="X" gives /R/X.
        /// </summary>
        public static string GetAbsoluteXPathNameValues(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Func<XElement, string> relativeXPath = e =>
            {
                int index = e.IndexPosition();
                string name = (string)e.Attribute("NAME") ?? "";

                // if the element is the root, no index is required

                return (index == -1)
                    ? "/" + name
                    : string.Format
                    (
                        "/{0}",
                        name
                    );
            };

            var ancestors = from e in element.Ancestors()
                            select relativeXPath(e);

            return string.Concat
            (
                ancestors.Reverse().ToArray()) +
                relativeXPath(element);
        }
        /// <summary>
        /// Searches only the children of Haystack for the first element whose NAME equals the first
        /// segment. It then removes that segment and recurses. Example: "/Ermm/S" matches Ermm,
        /// then S, then reaches the empty path and returns the positional XPath of S. The result is
        /// null as soon as any segment has no match, and an empty path returns Haystack's own path.
        /// </summary>
        public static string GetElementPathByNameValuesPath(string NameValuesPath, XElement Haystack)
        {
            List<string> pathValues = NameValuesPath.TrimStart('/').Split('/').ToList();
            if (pathValues != null && NameValuesPath != "" && pathValues.Count >= 1)
            {
                XElement elem = Haystack.Elements().Where(att => (string)att.Attribute("NAME") == pathValues[0]).FirstOrDefault();

                if (elem != null)
                {
                    pathValues.RemoveAt(0);

                    NameValuesPath = String.Join("/", pathValues.ToArray());
                    return GetElementPathByNameValuesPath(NameValuesPath, elem);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return Haystack.GetAbsoluteXPath();
            }
        }

        /// <summary>
        /// An element counts as special if it has a DELETE or APPEND attribute, whatever their
        /// values, or if its NAME is exactly Ermm or eShellExecutionPolicy.
        /// </summary>
        public static bool IsSpecialElement(this XElement element)
        {
            if (element.Attribute("DELETE") != null
                || element.Attribute("APPEND") != null
                || (string)element.Attribute("NAME") == "Ermm" || (string)element.Attribute("NAME") == "eShellExecutionPolicy")
            {
                return true;
            }
            return false;
        }

        public static bool IsSpecialElementDescendant(this XElement element)
        {
            // AncestorsAndSelf includes the element itself, so a special element also counts as
            // its own descendant.
            if (element.AncestorsAndSelf().Where(anc => anc.IsSpecialElement()).Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the 1-based position among siblings that have the same element name, and ignores
        /// siblings with other names. An element with no parent returns -1.
        /// </summary>
        public static int IndexPosition(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (element.Parent == null)
            {
                // don't throw an exception as the expression may be executed on
                // the root element

                return -1;
            }

            // As the XPath 1.0 specification states, "The first node on the axis 
            // has position 1, the second position 2, and so on."

            int position = 1;

            foreach (var e in element.Parent.Elements(element.Name))
            {
                if (e == element)
                {
                    return position;
                }

                position++;
            }

            // should never happen as element is a child of element.Parent so at 
            // least one iteration of the foreach will run
            throw new InvalidOperationException("element has been removed from its parent.");
        }
        /// <summary>
        /// Any parse exception, including one for null input, gives false. Unlike isValidJson,
        /// there is no check on the first or last character.
        /// </summary>
        public static bool isValidXml(string xml)
        {
            try
            {
                XDocument.Parse(xml);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
