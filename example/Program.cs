using System;

// Prints the server's storage groups and databases as the backup program reads them: first from
// the Exchange 2007/2010 class, then from the Exchange 2013 class.
class Program
{
    static void Main()
    {
        cytabex.CCylarelLocalServerBackup backup = new cytabex.CCylarelLocalServerBackup();
        Console.WriteLine(backup.GetServerDetailData());
        CytaBex.CCylarelLocalServerBackup backup2013 = new CytaBex.CCylarelLocalServerBackup();
        Console.WriteLine(backup2013.GetServerDetailData());
    }
}
