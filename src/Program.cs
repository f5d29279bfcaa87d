/*
 * Starts the editor as a single Windows Forms instance. Main shows a splash screen and then calls
 * SetupApp. SetupApp claims a global mutex, makes the application folder writable if needed,
 * writes the native DLLs that match the process bitness, and creates the module folders. Main then
 * starts ConfigEditorServer on Globals.cePort and runs the ConfigurationEditor form against that
 * loopback address. The server is stopped on process exit.
 */
using System;
using System.Windows.Forms;
using System.IO;
using PelmeNex.Properties;
using PelmeNex.Helpers;
using System.Threading;

namespace PelmeNex
{
    /// <summary>
    /// Holds a name and path pair. The properties read and write the public fields directly.
    /// </summary>
    class Product
    {
        public string _Name;
        public string _Path;

        public Product(string name, string path)
        {
            _Name = name;
            _Path = path;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string Path
        {
            get
            {
                return _Path;
            }
            set
            {
                _Path = value;
            }
        }
    }
    static class Program
    {
        static Mutex mutex;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Registered before any setup, so the server's Stop runs on process exit even if
            // startup failed part way.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                SplashForm.ShowSplashScreen();

                SetupApp();

                ConfigEditorServer.Start(Globals.cePort);

                StartEditor();
            }
            catch (Exception e)
            {
                SplashForm.CloseForm();
                // An exception whose message is exactly "dll" closes the splash screen without
                // showing a message box.
                if(e.Message != "dll")
                {
                    MessageBox.Show("Error: " + e.Message);
                }
            }
        }

        static void OnProcessExit(object sender, EventArgs e)
        {
            ConfigEditorServer.Stop();
        }

        static void StartEditor()
        {
            try
            {
                Application.Run(new ConfigurationEditor($"http://127.0.0.1:{Globals.cePort}"));
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message);
                Environment.Exit(-1);
            }

        }

        static void SetupApp()
        {
            bool createdNew;
            // Holding the mutex in a static field keeps it referenced for the life of the process.
            // A second instance finds the name already taken and throws, and Main shows the error.
            mutex = new Mutex(true, @"Global\eConfigEditor", out createdNew);
            if (!createdNew) { throw new Exception("The SOLVEREN Configuration Editor is already running."); }

            // The write check runs before the DLLs and folders are written into the base
            // directory. Non-administrators are warned first, and GrantAccess runs either way.
            if (Permissions.CheckAccess(AppDomain.CurrentDomain.BaseDirectory) == false)
            {
                Console.WriteLine("Write access currently disabled to " + AppDomain.CurrentDomain.BaseDirectory);
                if (Permissions.IsAdministrator() == false)
                {
                    MessageBox.Show("The SOLVEREN Configuration Editor would like to update its components. Please press OK when prompted to run permsfix.exe to update and apply the patch.");
                }
                Permissions.GrantAccess(AppDomain.CurrentDomain.BaseDirectory);
            }

            // The DLL written as ecfg.dll is picked to match the process bitness. The DLLs are
            // written on every start, before ConfigEditorServer.Start runs in Main.
            if (Environment.Is64BitProcess)
            {
                File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ecfg.dll"), Resources.eConfigEditor64);
                File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.dll"), Resources.updater64);
            }
            else
            {
                File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ecfg.dll"), Resources.eConfigEditor32);
                File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.dll"), Resources.updater32);
            }


            // The modules and updater folders are created under the base directory when they are
            // missing. Existing folders are left as they are.
            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.ModulesDirectory)))
            {
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.ModulesDirectory));
            }

            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.UpdaterDirectory)))
            {
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.UpdaterDirectory));
            }
        }
    }
}
