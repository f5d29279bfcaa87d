/*
 * Edits a product's configuration in a web page loaded from url, with toolbar commands to start
 * from a default, open, merge and save. Every load runs through LoadConfiguration, which converts
 * the input to XML for the selected product, imports it into eConfigEditor slot 0 and reloads the
 * page. Merge and save read the current state back with Export(0). The selected product's Path
 * feeds every conversion, so the same text can be read differently per product. Toolbar handlers
 * pass each command through RunCommand, which turns any exception into an error box.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PelmeNex.Properties;

namespace PelmeNex
{
    public partial class ConfigurationEditor : Form
    {
        /// <summary>
        /// Kept so LoadConfiguration can reload the same page after each import.
        /// </summary>
        private readonly string url;

        public ConfigurationEditor(string url)
        {
            InitializeComponent();
            this.url = url;
            // The list shows each Product by its Name.
            cboProducts.ComboBox.DisplayMember = "Name";
            cboProducts.Items.AddRange(new object[]
            {
                new Product("Endpoint", "solveren.local.products.endpoint"),
                new Product("Endpoint (Mac)", "solveren.local.products.endpoint_mac"),
                new Product("EFSW", "solveren.local.products.efsw"),
                new Product("EMSX", "solveren.local.products.emsx")
            });
            // Starting on Endpoint means SelectedProduct is set before any command runs.
            cboProducts.SelectedIndex = 0;
            webBrowser.Navigate(url);
        }

        internal Product SelectedProduct
        {
            get { return (Product)cboProducts.SelectedItem; }
        }

        internal void NewConfiguration()
        {
            // Products with a bundled default load it; any other path, such as Endpoint (Mac),
            // starts from an empty SOLVEREN root.
            switch (SelectedProduct.Path)
            {
                case "solveren.local.products.endpoint":
                    LoadConfiguration(Resources.endpointDefaultPolicy);
                    break;
                case "solveren.local.products.efsw":
                    LoadConfiguration(Resources.efswDefaultPolicy);
                    break;
                case "solveren.local.products.emsx":
                    LoadConfiguration(Resources.emsxDefaultPolicy);
                    break;
                default:
                    LoadConfiguration("<SOLVEREN/>");
                    break;
            }
        }

        internal void OpenFile(string path)
        {
            // Trim drops surrounding whitespace, such as a trailing newline, before the text is
            // read as a policy or a configuration.
            LoadConfiguration(File.ReadAllText(path).Trim());
        }

        internal void MergeFile(string path)
        {
            // The current state becomes a base64 policy and the file's policy is merged over it,
            // so the file's values win. An empty current policy merges to the file's text alone.
            // An empty merge result makes LoadConfiguration throw before Import, which leaves the
            // editor as it was.
            string current = Converters.ConvertConfigurationToB64Policy(SelectedProduct.Path, eConfigEditor.Export(0));
            LoadConfiguration(Converters.MergeB64Policies(current, File.ReadAllText(path).Trim()));
        }

        internal void SaveFile(string path)
        {
            string text = eConfigEditor.Export(0);
            // Only a .json extension, in any case such as "saved.JSON", writes a policy; every
            // other extension writes the exported configuration as is.
            if (Path.GetExtension(path).Equals(".json", StringComparison.OrdinalIgnoreCase))
            {
                // The policy comes back as base64, so it is decoded to plain UTF-8 JSON text. An
                // empty conversion throws through Converted before anything is written.
                text = Encoding.UTF8.GetString(Convert.FromBase64String(Converted(Converters.ConvertConfigurationToB64Policy(SelectedProduct.Path, text))));
            }
            File.WriteAllText(path, text);
        }

        private void LoadConfiguration(string policyOrConfiguration)
        {
            // Converted rejects an empty conversion result first, so a file that is neither kind
            // never reaches Import and the previous configuration stays loaded.
            string xml = Converted(Converters.ConvertPolicyToXmlConfiguration(SelectedProduct.Path, policyOrConfiguration));
            if (!eConfigEditor.Import(0, new StringBuilder(xml)))
            {
                throw new InvalidDataException("The configuration could not be imported.");
            }
            // Reloading the page lets it show the newly imported configuration.
            webBrowser.Navigate(url);
        }

        private string Converted(string result)
        {
            // The converters report failure with an empty string rather than an exception, so this
            // is where failure becomes an InvalidDataException naming the product.
            if (result == "")
            {
                throw new InvalidDataException("The file is neither a configuration nor a policy for " + SelectedProduct.Name + ".");
            }
            return result;
        }

        private void RunCommand(Action command)
        {
            try
            {
                // Any exception is shown under the form's title and swallowed, so the editor keeps
                // running with whatever state the failed step left.
                command();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            RunCommand(NewConfiguration);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Configurations and policies (*.xml;*.json)|*.xml;*.json|All files (*.*)|*.*" })
            {
                // The command runs only when the user confirms the dialog; Cancel does nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    RunCommand(() => OpenFile(dialog.FileName));
                }
            }
        }

        private void btnMerge_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Policies (*.json)|*.json|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    RunCommand(() => MergeFile(dialog.FileName));
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The extension of the chosen filter decides, in SaveFile, whether a configuration or
            // a policy is written.
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Configuration (*.xml)|*.xml|Policy (*.json)|*.json" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    RunCommand(() => SaveFile(dialog.FileName));
                }
            }
        }

        private void ConfigurationEditor_Shown(object sender, EventArgs e)
        {
            // Closes the splash screen once the editor is first on screen.
            SplashForm.CloseForm();
        }
    }
}
