using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using RestaurantPOS.Services;
using Xunit;

// DatabaseService is static and its DatabasePath is fixed once per process, so the test classes must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestaurantPOS.Tests;

// DatabasePath follows AppContext.BaseDirectory and is a static readonly field: one process can have only one data
// directory. The whole run therefore points it at one temporary directory (set before DatabaseService is first
// touched), and every test class derives from DatabaseTest, which gives each test a new database file in it.
public static class TestDatabase
{
    /// <summary>
    /// A unique directory per run keeps separate runs from sharing files.
    /// </summary>
    public static readonly string BaseDirectory =
        Path.Combine(Path.GetTempPath(), "RestaurantPOS.Tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseTemporaryBaseDirectory()
    {
        Directory.CreateDirectory(BaseDirectory);
        // Overrides the value AppContext.BaseDirectory returns. The trailing separator matches the
        // usual form of that value. This runs from a module initializer so that it happens before
        // DatabaseService is first touched.
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", BaseDirectory + Path.DirectorySeparatorChar);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            // Pooled connections keep the database file open. They are cleared before the delete,
            // and a directory that cannot be removed is left behind.
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(BaseDirectory, true); } catch (IOException) { }
        };
    }

    public static void Reset()
    {
        // Clearing the pools first releases the previous test's file so the directory can be
        // deleted. Initialize then builds a fresh database.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(DatabaseService.DatabaseDirectory))
            Directory.Delete(DatabaseService.DatabaseDirectory, true);
        DatabaseService.Initialize();
    }

    public static void Execute(string sql)
    {
        // Writes rows directly through a separate connection, to rows DatabaseService itself would
        // not write.
        using var connection = new SqliteConnection("Data Source=" + DatabaseService.DatabasePath);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}

public abstract class DatabaseTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with a fresh database.
    /// </summary>
    protected DatabaseTest() => TestDatabase.Reset();
}
