/*
 * Converts product settings between base64 XML configurations and JSON policies, and merges two
 * policies, through the native eConfigEditor library. Each conversion first tries to base64-decode
 * its input and falls back to the raw text when decoding fails. It then checks the text with
 * JExtensions.isValidJson and XExtensions.isValidXml to decide what to do. Text already in the
 * target format is passed back re-encoded, and text in the other format is sent to the native
 * library. Input that is blank or is neither JSON nor XML gives an empty string.
 */
using System;
using System.Text;

namespace PelmeNex
{
    class Converters
    {
        /// <summary>
        /// Returns a base64 policy string, or an empty string when the input is blank, neither JSON
        /// nor XML, or the native conversion returns null. The native result for XML is returned as
        /// received, not re-encoded here.
        /// </summary>
        internal static string ConvertConfigurationToB64Policy(string solverenProduct, string base64Configuration)
        {
            string returnPolicy = "";
            string decodedConfig = "";
            string sProduct = "";

            // Maps the full product identifier to the short name given to the native converter;
            // any other identifier leaves sProduct empty, and that empty name is still passed on
            // for XML input.
            switch (solverenProduct)
            {
                case "solveren.local.products.endpoint":
                    sProduct = "endpoint";
                    break;
                case "solveren.local.products.endpoint_mac":
                    sProduct = "endpoint_mac";
                    break;
                case "solveren.local.products.efsw":
                    sProduct = "efsw";
                    break;
                case "solveren.local.products.emsx":
                    sProduct = "emsx";
                    break;
            }

            if (!String.IsNullOrWhiteSpace(base64Configuration))
            {
                try
                {
                    decodedConfig = Encoding.UTF8.GetString(Convert.FromBase64String(base64Configuration));
                }
                catch
                {
                    // Input that is not valid base64, such as raw JSON starting with '{', throws
                    // here and is then checked as plain text.
                    decodedConfig = base64Configuration;
                }

                // JSON is tested before XML. Example: the raw input {"a":1} fails base64 decoding,
                // is kept as text, passes this test, and is returned as the base64 of its UTF-8
                // bytes.
                if (JExtensions.isValidJson(decodedConfig)) // check if its actually a policy already
                {
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedConfig));
                }
                else if (XExtensions.isValidXml(decodedConfig)) // check if xml
                {
                    // convert base64 encoded config file to ermm json
                    string policyStr = eConfigEditor.ConvertConfigToPolicy(sProduct, decodedConfig);

                    if (policyStr != null)
                    {
                        returnPolicy = policyStr;
                    }
                }
            }

            return returnPolicy;
        }

        /// <summary>
        /// Mirror of ConvertConfigurationToB64Policy: XML input is returned as base64, and JSON
        /// input becomes a native transaction whose exported XML is base64-encoded. Blank or
        /// unrecognised input gives an empty string.
        /// </summary>
        internal static string ConvertPolicyToB64Configuration(string solverenProduct, string base64Policy)
        {
            string returnConfig = "";
            string decodedPolicy = "";
            string xmlConfig = "";

            if (!String.IsNullOrWhiteSpace(base64Policy))
            {
                try
                {
                    decodedPolicy = Encoding.UTF8.GetString(Convert.FromBase64String(base64Policy));
                }
                catch
                {
                    decodedPolicy = base64Policy;
                }

                if (XExtensions.isValidXml(decodedPolicy))
                {
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedPolicy));
                }
                else if (JExtensions.isValidJson(decodedPolicy)) // check if json
                {
                    // The product identifier is passed as received, without the short-name mapping
                    // used above, and the transaction is built from the caller's original
                    // base64Policy argument, not from decodedPolicy.
                    xmlConfig = eConfigEditor.Export(eConfigEditor.CreateTransactionFromPolicy(solverenProduct, base64Policy)).ToString();

                    if (xmlConfig != null)
                    {
                        returnConfig = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlConfig));
                    }
                }
            }

            return returnConfig;
        }

        /// <summary>
        /// Same decision path as ConvertPolicyToB64Configuration, but the XML is returned as plain
        /// text instead of base64, both when the input already is XML and when it is exported from
        /// a new transaction.
        /// </summary>
        internal static string ConvertPolicyToXmlConfiguration(string solverenProduct, string base64Policy)
        {
            string returnConfig = "";
            string decodedPolicy = "";

            if (!String.IsNullOrWhiteSpace(base64Policy))
            {
                try
                {
                    decodedPolicy = Encoding.UTF8.GetString(Convert.FromBase64String(base64Policy));
                }
                catch
                {
                    decodedPolicy = base64Policy;
                }
                if (XExtensions.isValidXml(decodedPolicy)) // check if its actually a configuration already
                {
                    return decodedPolicy;
                }
                else if (JExtensions.isValidJson(decodedPolicy)) // check if json
                {
                    returnConfig = eConfigEditor.Export(eConfigEditor.CreateTransactionFromPolicy(solverenProduct, base64Policy)).ToString();
                }
            }

            return returnConfig;
        }

        /// <summary>
        /// When exactly one policy is non-blank, that policy is returned unchanged without calling
        /// the native merge. When both are blank, the result is an empty string.
        /// </summary>
        internal static string MergeB64Policies(string policy1, string policy2) 
        {
            if (String.IsNullOrWhiteSpace(policy1) && !String.IsNullOrWhiteSpace(policy2))
            {
                return policy2;
            }
            else if (!String.IsNullOrWhiteSpace(policy1) && String.IsNullOrWhiteSpace(policy2))
            {
                return policy1;
            }
            else if (String.IsNullOrWhiteSpace(policy1) && String.IsNullOrWhiteSpace(policy2))
            {
                return "";
            }
            string policy = "";
            try
            {
                // The first MergePolicies call uses an empty buffer and a size of zero, so that
                // the library can report the required size. Only an InsufficientBuffer status
                // leads to the second call.
                IntPtr policySize = IntPtr.Zero;
                StringBuilder policyBuffer = new StringBuilder();
                if (eConfigEditor.MergePolicies(
                    policy1,
                    policy2,
                    policyBuffer,
                    ref policySize) == eConfigEditor.MergePoliciesStatus.InsufficientBuffer)
                {
                    // The buffer is resized to the size reported by the first call, and the merge
                    // is run again. The status of this second call is not checked. Whatever the
                    // buffer holds is returned, and any exception gives an empty string.
                    policyBuffer.Capacity = policySize.ToInt32();
                    eConfigEditor.MergePolicies(policy1, policy2, policyBuffer, ref policySize);
                }
                policy = policyBuffer.ToString();
            }
            catch
            {
                policy = "";
            }
            return policy;
        }
    }
}
