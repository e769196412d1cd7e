using System.IO;

namespace RestaurantPOS.Services;

public static class AutoBackupService
{
    // Copies the database into Data/Backups/<folder> under a time-stamped name and returns the copy's path,
    // or "" when there is no database file to copy yet.
    public static string BackupNow(string folder)
    {
        if (!File.Exists(DatabaseService.DatabasePath))
            return "";

        // The year-first stamp makes file names sort in time order, with one-second resolution.
        string path = Path.Combine(DatabaseService.DatabaseDirectory, "Backups", folder, $"restaurantpos_{DateTime.Now:yyyyMMdd_HHmmss}.db");
        DatabaseService.BackupDatabase(path);
        return path;
    }
}
