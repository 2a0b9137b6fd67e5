using System;

// Prints the server's storage groups and databases as the backup program reads them.
class Program
{
    static void Main()
    {
        cytabex.CCylarelLocalServerBackup backup = new cytabex.CCylarelLocalServerBackup();
        Console.WriteLine(backup.GetServerDetailData());
    }
}
