/*
 * Exercises DatabaseService.BackupDatabase and RestoreDatabase through one backup file. A restore
 * brings back the state saved by the last backup to that path and leaves
 * restaurantpos_before_restore.db beside the live database. A blank path, a missing file and a
 * file that is not SQLite are each refused with an exception, and the current data stays as it
 * was.
 */
using Microsoft.Data.Sqlite;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class BackupTests : DatabaseTest
{
    private static readonly string BackupFile = Path.Combine(TestDatabase.BaseDirectory, "backups", "copy.db");

    [Fact]
    public void A_backup_restored_brings_back_its_data_and_keeps_a_copy_of_what_it_replaced()
    {
        DatabaseService.SetSetting("BusinessNote", "earlier");
        DatabaseService.BackupDatabase(BackupFile);
        DatabaseService.SetSetting("BusinessNote", "before");
        DatabaseService.BackupDatabase(BackupFile); // a second backup to the same file replaces the first
        DatabaseService.SetSetting("BusinessNote", "after");

        // The expected value is "before", not "earlier" or "after": the second backup overwrote
        // the first, and the restore discards the change made afterwards.
        DatabaseService.RestoreDatabase(BackupFile);

        Assert.Equal("before", DatabaseService.GetSetting("BusinessNote"));
        Assert.True(File.Exists(Path.Combine(DatabaseService.DatabaseDirectory, "restaurantpos_before_restore.db")));
    }

    [Fact]
    public void Backup_and_restore_refuse_what_they_cannot_use_and_keep_the_current_data()
    {
        DatabaseService.SetSetting("BusinessNote", "current");
        string notADatabase = Path.Combine(TestDatabase.BaseDirectory, "notes.db");
        // The file is long text rather than empty, so the refusal asserted below is SQLite's own
        // SqliteException.
        File.WriteAllText(notADatabase, "this is not a database, only some text that is long enough to be read");

        Assert.Throws<ArgumentException>(() => DatabaseService.BackupDatabase(" "));
        Assert.Throws<FileNotFoundException>(() => DatabaseService.RestoreDatabase(Path.Combine(TestDatabase.BaseDirectory, "missing.db")));
        Assert.Throws<SqliteException>(() => DatabaseService.RestoreDatabase(notADatabase));

        // None of the three refused calls may have changed the live database.
        Assert.Equal("current", DatabaseService.GetSetting("BusinessNote"));
    }
}
