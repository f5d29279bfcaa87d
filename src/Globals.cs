namespace PelmeNex
{
    class Globals
    {
        /// <summary>
        /// These relative names end in a backslash and are joined to the application base directory
        /// in SetupApp.
        /// </summary>
        public static string ModulesDirectory = @"modules\";
        public static string UpdaterDirectory = @"updater\";

        ///<summary>
        /// Default port for the eConfigEditor integrated web server.
        /// </summary>
        public const ushort cePort = 8082;
    }
}
