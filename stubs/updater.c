/* Stand-in for updater.dll: no update server can be reached here, so its one check reports
   the modules up to date (0). */
int CheckForUpdates(void)
{
    return 0;
}
