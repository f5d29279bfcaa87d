// Stand-in for permsfix.exe: grants write access for all to the folder given as its argument.
using Mono.Unix;

class PermsFix
{
    static void Main(string[] args)
    {
        UnixDirectoryInfo folder = new UnixDirectoryInfo(args[0].TrimStart('"'));
        folder.FileAccessPermissions |= FileAccessPermissions.UserWrite | FileAccessPermissions.GroupWrite | FileAccessPermissions.OtherWrite;
    }
}
