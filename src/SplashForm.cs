/*
 * Shows a startup splash window whose label displays progress text. The constructor stores the
 * newest instance in a static field so that static members can reach it. UpdateText writes to the
 * first open SplashForm and redraws the label at once, and CloseForm closes the stored instance.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace PelmeNex
{
    public partial class SplashForm : Form
    {
        private bool formClosed = false;
        private static SplashForm m_Form;
        public Size iniFormSize;
        public SplashForm()
        {
            // Each new instance replaces the stored one, so CloseForm and the UpdateText getter
            // act on the most recently constructed form.
            m_Form = this;
            InitializeComponent();
            iniFormSize = Size;
        }
        public static string UpdateText
        {
            get { return m_Form.lblInfo.Text; }
            set
            {
                if (m_Form == null) return;
                // The text is set only while a SplashForm is open.
                if (Application.OpenForms.OfType<SplashForm>().FirstOrDefault() != null)
                {
                    Application.OpenForms.OfType<SplashForm>().First().lblInfo.Text = value;
                    // Refresh repaints at once, so the text appears even while the UI thread is
                    // busy with startup work.
                    Application.OpenForms.OfType<SplashForm>().First().lblInfo.Refresh();
                    Application.OpenForms.OfType<SplashForm>().First().lblInfo.Show();
                }
            }
        }
        public static void ShowSplashScreen()
        {
            new SplashForm().Show();
            // Lets the form paint before the caller goes on to blocking work.
            Application.DoEvents();
        }
        public static void CloseForm()
        {
            m_Form.Close();
        }
        private void SplashForm_FormClosed(object sender, FormClosedEventArgs e) { formClosed = true; }
    }
}
