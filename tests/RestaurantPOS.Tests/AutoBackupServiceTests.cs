/*
 * Checks AutoBackupService.BackupNow. A backup goes into a Backups subfolder, named by its
 * argument, under the database directory, and the copy opens as a SQLite database that still holds
 * the saved settings. When the database directory is gone, BackupNow returns an empty string.
 */
using Microsoft.Data.Sqlite;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class AutoBackupServiceTests : DatabaseTest
{
    [Fact]
    public void Backup_now_copies_the_database_into_its_folder_and_returns_the_copy()
    {
        DatabaseService.SetSetting("BusinessNote", "kept");

        string path = AutoBackupService.BackupNow("MANUAL");

        Assert.Equal(Path.Combine(DatabaseService.DatabaseDirectory, "Backups", "MANUAL"), Path.GetDirectoryName(path));
        using var copy = new SqliteConnection("Data Source=" + path);
        copy.Open();
        using var command = copy.CreateCommand();
        command.CommandText = "SELECT Value FROM AppSettings WHERE Key='BusinessNote'";
        Assert.Equal("kept", command.ExecuteScalar());
    }

    [Fact]
    public void Backup_now_returns_nothing_when_there_is_no_database_yet()
    {
        // Pooled connections can keep the database file open, so the pools are cleared first to
        // let the directory be deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(DatabaseService.DatabaseDirectory, true);

        Assert.Equal("", AutoBackupService.BackupNow("MANUAL"));
    }
}
