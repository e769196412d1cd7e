/*
 * Creates, upgrades and seeds the SQLite database behind the point-of-sale app, and reads single
 * settings from it. Initialize opens one connection and first runs a batch of CREATE IF NOT EXISTS
 * statements and seed rows. On that same connection it then adds columns that older files lack,
 * rebuilds the attendance and vacation-plan tables when their unique constraint is not the
 * expected one, and copies vacation days into one table once. It seeds printers and a sample menu
 * only when those tables are empty. Each step checks the current state first, so running
 * Initialize again on a current file leaves it unchanged, while GetSetting opens its own
 * short-lived connection per call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace RestaurantPOS.Services
{
    public static partial class DatabaseService
    {
        /// <summary>
        /// Rebuilt from DatabasePath on every access, so each connection opened below uses whatever
        /// that path is at that moment; no other connection-string keywords are added.
        /// </summary>
        private static string ConnectionString => $"Data Source={DatabasePath}";

        public static void Initialize()
        {
            // SQLite creates a missing database file on Open but not its parent folder, so a first
            // run would fail to open without this; CreateDirectory does nothing when the folder
            // already exists.
            Directory.CreateDirectory(DatabaseDirectory);

            // This single connection is passed to every schema helper below, and they run in the
            // order written.
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();

            using var command = connection.CreateCommand();
            // Every statement is CREATE ... IF NOT EXISTS or INSERT OR IGNORE, so on an existing
            // file this batch only adds what is missing and never overwrites rows. A table that
            // already exists is skipped even when its columns differ, which is why the
            // EnsureColumn calls follow. The AppSettings rows are defaults for first creation
            // only, so values changed later survive restarts. ReceiptSettings is held to a single
            // row by CHECK(Id = 1), seeded here as Id 1.
            command.CommandText = @"CREATE TABLE IF NOT EXISTS Payments (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TableNumber TEXT NOT NULL,
    OrderGroupName TEXT NOT NULL,
    PaymentMethod TEXT NOT NULL,
    CardType TEXT NOT NULL DEFAULT '',
    BaseAmount REAL NOT NULL,
    TipAmount REAL NOT NULL DEFAULT 0,
    TotalPaid REAL NOT NULL,
    CashReceived REAL NOT NULL DEFAULT 0,
    ChangeAmount REAL NOT NULL DEFAULT 0,
    CreatedAt TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS PosUsers (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL UNIQUE,
    Pin TEXT NOT NULL DEFAULT '',
    IsActive INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS SaleItems (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PaymentId INTEGER NOT NULL,
    ProductName TEXT NOT NULL,
    Category TEXT NOT NULL DEFAULT '',
    Quantity INTEGER NOT NULL,
    UnitPrice REAL NOT NULL,
    LineTotal REAL NOT NULL,
    FOREIGN KEY(PaymentId) REFERENCES Payments(Id)
);

CREATE TABLE IF NOT EXISTS AppSettings (
    Key TEXT PRIMARY KEY,
    Value TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS TableConfigs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TableNumber TEXT NOT NULL,
    X REAL NOT NULL,
    Y REAL NOT NULL,
    Width REAL NOT NULL,
    Height REAL NOT NULL,
    ShapeType TEXT NOT NULL DEFAULT 'RECTANGLE',
    AreaName TEXT NOT NULL DEFAULT '1층'
);

CREATE TABLE IF NOT EXISTS MenuCategories (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL UNIQUE,
    SortOrder INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS MenuItems (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    CategoryName TEXT NOT NULL,
    Price REAL NOT NULL,
    PrinterTarget TEXT NOT NULL DEFAULT 'NO IMPRIMIR'
);

CREATE TABLE IF NOT EXISTS ReceiptSettings (
    Id INTEGER PRIMARY KEY CHECK (Id = 1),
    BusinessName TEXT NOT NULL DEFAULT '',
    Address TEXT NOT NULL DEFAULT '',
    Phone TEXT NOT NULL DEFAULT '',
    TaxId TEXT NOT NULL DEFAULT '',
    FooterText TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS PrinterConfigs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    LocationName TEXT NOT NULL,
    WindowsPrinterName TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Employees (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    DayOff TEXT NOT NULL DEFAULT '',
    WorkHours TEXT NOT NULL DEFAULT '',
    WeeklyPay REAL NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS EmployeeAttendance (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    WorkDate TEXT NOT NULL,
    Status TEXT NOT NULL DEFAULT 'PRESENT',
    EarlyLeaveTime TEXT NOT NULL DEFAULT '',
    SavedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, WorkDate)
);

CREATE TABLE IF NOT EXISTS EmployeeVacationPlans (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    VacationDate TEXT NOT NULL,
    CreatedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, VacationDate)
);

CREATE TABLE IF NOT EXISTS EmployeeVacationDates (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    VacationDate TEXT NOT NULL,
    CreatedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, VacationDate)
);

CREATE INDEX IF NOT EXISTS IX_EmployeeVacationDates_EmployeeDate
    ON EmployeeVacationDates(EmployeeId, VacationDate);

CREATE TABLE IF NOT EXISTS EmployeePayrollSnapshots (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    PeriodStart TEXT NOT NULL,
    PeriodEnd TEXT NOT NULL,
    DailyRate REAL NOT NULL DEFAULT 0,
    AccruedDays INTEGER NOT NULL DEFAULT 0,
    AbsentDays INTEGER NOT NULL DEFAULT 0,
    VacationDays INTEGER NOT NULL DEFAULT 0,
    BaseAccrued REAL NOT NULL DEFAULT 0,
    VacationPremium REAL NOT NULL DEFAULT 0,
    TotalAccrued REAL NOT NULL DEFAULT 0,
    CalculatedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, PeriodStart, PeriodEnd)
);

CREATE INDEX IF NOT EXISTS IX_EmployeeAttendance_EmployeeDate
    ON EmployeeAttendance(EmployeeId, WorkDate);
CREATE INDEX IF NOT EXISTS IX_EmployeeVacationPlans_EmployeeDate
    ON EmployeeVacationPlans(EmployeeId, VacationDate);

CREATE TABLE IF NOT EXISTS EmployeeTerminations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    EmployeeName TEXT NOT NULL,
    StartDate TEXT NOT NULL,
    TerminationDate TEXT NOT NULL,
    ProcessedAt TEXT NOT NULL,
    WeeklyPay REAL NOT NULL DEFAULT 0,
    PendingWage REAL NOT NULL DEFAULT 0,
    AguinaldoProportional REAL NOT NULL DEFAULT 0,
    VacationPay REAL NOT NULL DEFAULT 0,
    VacationPremium REAL NOT NULL DEFAULT 0,
    SeniorityPremium REAL NOT NULL DEFAULT 0,
    FiniquitoTotal REAL NOT NULL DEFAULT 0,
    GrandTotal REAL NOT NULL DEFAULT 0,
    Reason TEXT NOT NULL DEFAULT 'VOLUNTARY',
    ProcessedBy TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ExpenseTemplates (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Category TEXT NOT NULL DEFAULT 'GENERAL',
    Frequency TEXT NOT NULL DEFAULT 'MONTHLY',
    DefaultAmount REAL NOT NULL DEFAULT 0,
    IsActive INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS Expenses (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ExpenseDate TEXT NOT NULL,
    TemplateId INTEGER NULL,
    Description TEXT NOT NULL,
    Category TEXT NOT NULL DEFAULT 'OTHER',
    Amount REAL NOT NULL DEFAULT 0,
    CreatedBy TEXT NOT NULL DEFAULT '',
    CreatedAt TEXT NOT NULL
);

CREATE INDEX IF NOT EXISTS IX_EmployeeTerminations_EmployeeId
    ON EmployeeTerminations(EmployeeId);
CREATE INDEX IF NOT EXISTS IX_Expenses_ExpenseDate
    ON Expenses(ExpenseDate);

CREATE TABLE IF NOT EXISTS AuditLogs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, CreatedAt TEXT NOT NULL,
    Employee TEXT NOT NULL DEFAULT '', Action TEXT NOT NULL,
    TableNumber TEXT NOT NULL DEFAULT '', Details TEXT NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS CashMovements (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, CreatedAt TEXT NOT NULL,
    Type TEXT NOT NULL, Amount REAL NOT NULL,
    Description TEXT NOT NULL DEFAULT '', Employee TEXT NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS PrintFailures (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, CreatedAt TEXT NOT NULL,
    PrinterTarget TEXT NOT NULL DEFAULT '', TableNumber TEXT NOT NULL DEFAULT '',
    Guest TEXT NOT NULL DEFAULT '', Payload TEXT NOT NULL DEFAULT '',
    Resolved INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS MobileStaffPins (
    EmployeeId INTEGER PRIMARY KEY, Pin TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS OpenOrders (
    TableNumber TEXT PRIMARY KEY,
    JsonData TEXT NOT NULL,
    UpdatedAt TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS MobileOrderRequests (
    RequestId TEXT PRIMARY KEY,
    CreatedAt TEXT NOT NULL);

CREATE TABLE IF NOT EXISTS BusinessSessions (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BusinessDate TEXT NOT NULL,
    OpenedAt TEXT NOT NULL,
    ClosedAt TEXT NULL,
    OpeningCash REAL NOT NULL DEFAULT 0,
    CashSales REAL NOT NULL DEFAULT 0,
    CreditSales REAL NOT NULL DEFAULT 0,
    DebitSales REAL NOT NULL DEFAULT 0,
    OtherSales REAL NOT NULL DEFAULT 0,
    CashTips REAL NOT NULL DEFAULT 0,
    CardTips REAL NOT NULL DEFAULT 0,
    TotalSales REAL NOT NULL DEFAULT 0,
    ExpectedCash REAL NOT NULL DEFAULT 0,
    ActualCash REAL NOT NULL DEFAULT 0,
    Difference REAL NOT NULL DEFAULT 0,
    OpenedBy TEXT NOT NULL DEFAULT '',
    ClosedBy TEXT NOT NULL DEFAULT '',
    Status TEXT NOT NULL DEFAULT 'OPEN'
);

CREATE INDEX IF NOT EXISTS IX_BusinessSessions_Status ON BusinessSessions(Status);
CREATE INDEX IF NOT EXISTS IX_BusinessSessions_OpenedAt ON BusinessSessions(OpenedAt);

CREATE INDEX IF NOT EXISTS IX_Payments_CreatedAt ON Payments (CreatedAt);
CREATE INDEX IF NOT EXISTS IX_Payments_PaymentMethod ON Payments (PaymentMethod);
CREATE INDEX IF NOT EXISTS IX_SaleItems_PaymentId ON SaleItems (PaymentId);

INSERT OR IGNORE INTO AppSettings(Key, Value) VALUES ('AdminId', 'admin');
INSERT OR IGNORE INTO AppSettings(Key, Value) VALUES ('AdminPassword', '12345');
INSERT OR IGNORE INTO AppSettings(Key, Value) VALUES ('IvaPercent', '16');
INSERT OR IGNORE INTO AppSettings(Key, Value) VALUES ('AutoOpenCashDrawer', '1');

INSERT OR IGNORE INTO ReceiptSettings(Id, BusinessName, Address, Phone, TaxId, FooterText)
VALUES (1, '', '', '', '', 'Gracias por su visita.');";
            // Microsoft.Data.Sqlite runs each statement in CommandText in sequence within this one
            // ExecuteNonQuery call.
            command.ExecuteNonQuery();

            // Add EmployeeId to existing PosUsers databases created by older versions
            EnsureColumn(connection, "PosUsers",  "EmployeeId",    "INTEGER NULL");

            // Add PosUser columns to existing Payments databases created by older versions
            EnsureColumn(connection, "Payments",  "PosUserId",   "INTEGER NOT NULL DEFAULT 0");
            // SQLite accepts ADD COLUMN ... NOT NULL only with a non-null default; every NOT NULL
            // definition here supplies one, and existing rows take that default.
            EnsureColumn(connection, "Payments",  "PosUserName", "TEXT NOT NULL DEFAULT ''");
            EnsureColumn(connection, "Payments",  "IsDeleted",   "INTEGER NOT NULL DEFAULT 0");
            EnsureColumn(connection, "Payments",  "DeletedAt",   "TEXT NULL");
            EnsureColumn(connection, "Payments",  "DeletedBy",   "TEXT NOT NULL DEFAULT ''");
            EnsureColumn(connection, "Payments",  "FacturaStatus", "TEXT NOT NULL DEFAULT ''");
            EnsureColumn(connection, "ReceiptSettings", "FacturaInfo", "TEXT NOT NULL DEFAULT ''");
            // ShapeType and AreaName are already in the CREATE statement above, so these two calls
            // change only files whose TableConfigs predates them; the defaults match so old and
            // new rows read alike.
            EnsureColumn(connection, "TableConfigs", "ShapeType", "TEXT NOT NULL DEFAULT 'RECTANGLE'");
            EnsureColumn(connection, "TableConfigs", "AreaName", "TEXT NOT NULL DEFAULT '1층'");
            // Open orders saved before this column existed read back with TableId 0.
            EnsureColumn(connection, "OpenOrders", "TableId", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumn(connection, "MenuCategories", "IvaApplicable", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumn(connection, "MenuCategories", "PrinterTarget", "TEXT NOT NULL DEFAULT 'NO IMPRIMIR'");
            EnsureColumn(connection, "MenuItems",      "IvaApplicable", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumn(connection, "MenuItems",      "IsVisible",     "INTEGER NOT NULL DEFAULT 1");
            // Existing employee rows receive these defaults until edited, e.g. every one gets
            // WorkDays MON through SAT, 09:00 to 18:00 and WeeklyPayDay 6.
            EnsureColumn(connection, "Employees",      "StartDate",      "TEXT NOT NULL DEFAULT ''");
            EnsureColumn(connection, "Employees",      "WorkDays",       "TEXT NOT NULL DEFAULT 'MON,TUE,WED,THU,FRI,SAT'");
            EnsureColumn(connection, "Employees",      "WorkStartTime",  "TEXT NOT NULL DEFAULT '09:00'");
            EnsureColumn(connection, "Employees",      "WorkEndTime",    "TEXT NOT NULL DEFAULT '18:00'");
            EnsureColumn(connection, "Employees",      "WeeklyPayDay",   "INTEGER NOT NULL DEFAULT 6");
            EnsureColumn(connection, "Employees",      "IsActive",       "INTEGER NOT NULL DEFAULT 1");
            EnsureColumn(connection, "Employees",      "TerminationDate", "TEXT NULL");
            // The source tables are brought to one row per employee per date before their vacation
            // rows are copied in the next call.
            EnsureVacationStorageSchema(connection);
            MigrateVacationDatesToUnifiedTable(connection);
            // Seeding runs last because EnsureExampleMenu writes MenuCategories.IvaApplicable and
            // PrinterTarget, columns that older files only gain through the EnsureColumn calls
            // above.
            EnsureDefaultPrinters(connection);
            EnsureExampleMenu(connection);
        }

        /// <summary>
        /// Inserts two categories and eight items, only when MenuItems has zero rows; since the
        /// check counts items alone, a menu emptied by deleting every item is reseeded on the next
        /// Initialize.
        /// </summary>
        private static void EnsureExampleMenu(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM MenuItems;";
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                    return; // 이미 메뉴가 있으면 건드리지 않음
            }
            // The count check above runs outside this transaction; the transaction makes
            // categories and items appear together or not at all.
            using var tx = connection.BeginTransaction();
            using (var c = connection.CreateCommand())
            {
                // Microsoft.Data.Sqlite throws when a command runs on a connection with a pending
                // transaction without Transaction set to it, so each command here is bound to tx.
                c.Transaction = tx;
                // OR IGNORE relies on MenuCategories.Name being UNIQUE: if COMIDA or BEBIDA
                // survived while items were deleted, the existing row keeps its own SortOrder and
                // PrinterTarget.
                c.CommandText = "INSERT OR IGNORE INTO MenuCategories(Name,SortOrder,IvaApplicable,PrinterTarget) VALUES('COMIDA',1,1,'주방'),('BEBIDA',2,1,'바');";
                c.ExecuteNonQuery();
            }
            (string N,string C,double P,string T)[] items =
            {
                ("Kimchi Jjigae","COMIDA",180,"주방"),("Bulgogi","COMIDA",230,"주방"),
                ("Bibimbap","COMIDA",190,"주방"),("Tteokbokki","COMIDA",160,"주방"),
                ("Mandu","COMIDA",120,"주방"),("Samgyeopsal","COMIDA",250,"주방"),
                ("Soju","BEBIDA",150,"바"),("Coca Cola","BEBIDA",45,"바"),
            };
            // Each item gets its own parameterized command; CategoryName holds the same text as a
            // seeded category name, so items link to categories by name rather than by Id.
            foreach (var it in items)
            {
                using var c = connection.CreateCommand();
                c.Transaction = tx;
                // IvaApplicable is fixed to 1 for every sample item.
                c.CommandText = "INSERT INTO MenuItems(Name,CategoryName,Price,PrinterTarget,IvaApplicable) VALUES($n,$c,$p,$t,1);";
                c.Parameters.AddWithValue("$n", it.N); c.Parameters.AddWithValue("$c", it.C);
                c.Parameters.AddWithValue("$p", it.P); c.Parameters.AddWithValue("$t", it.T);
                c.ExecuteNonQuery();
            }
            // If any insert throws, Commit is not reached and disposing tx rolls back, leaving
            // MenuItems empty so the next start tries again.
            tx.Commit();
        }

        /// <summary>
        /// Copies vacation days from attendance rows marked VACATION and from EmployeeVacationPlans
        /// into EmployeeVacationDates, once per database, guarded by an AppSettings marker.
        /// </summary>
        private static void MigrateVacationDatesToUnifiedTable(SqliteConnection connection)
        {
            using (var create = connection.CreateCommand())
            {
                // The same table and index are in Initialize's batch; repeating them with IF NOT
                // EXISTS does nothing when they exist and lets the inserts below stand on their
                // own.
                create.CommandText = @"CREATE TABLE IF NOT EXISTS EmployeeVacationDates (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    VacationDate TEXT NOT NULL,
    CreatedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, VacationDate)
);

CREATE INDEX IF NOT EXISTS IX_EmployeeVacationDates_EmployeeDate
    ON EmployeeVacationDates(EmployeeId, VacationDate);";
                create.ExecuteNonQuery();
            }

            bool alreadyMigrated = false;
            using (var read = connection.CreateCommand())
            {
                read.CommandText = "SELECT Value FROM AppSettings WHERE Key='VacationUnifiedMigrationV2' LIMIT 1;";
                // Only the exact text "1" counts as done; a missing row makes ExecuteScalar return
                // null, which compares as not migrated.
                alreadyMigrated = read.ExecuteScalar()?.ToString() == "1";
            }
            if (alreadyMigrated) return;

            using var tx = connection.BeginTransaction();
            using (var migrateAttendance = connection.CreateCommand())
            {
                migrateAttendance.Transaction = tx;
                // OR IGNORE against UNIQUE(EmployeeId, VacationDate) keeps one row per day.
                // Attendance is copied first, so when employee 7 has date D both as VACATION
                // attendance saved at T1 and as a plan created at T2, the single row keeps
                // CreatedAt T1. Empty SavedAt becomes datetime('now'), which SQLite gives in UTC.
                migrateAttendance.CommandText = @"INSERT OR IGNORE INTO EmployeeVacationDates(EmployeeId, VacationDate, CreatedAt)
SELECT EmployeeId, WorkDate,
       CASE WHEN SavedAt IS NULL OR SavedAt='' THEN datetime('now') ELSE SavedAt END
FROM EmployeeAttendance
WHERE Status='VACATION';";
                migrateAttendance.ExecuteNonQuery();
            }
            using (var migratePlans = connection.CreateCommand())
            {
                migratePlans.Transaction = tx;
                // Source rows in EmployeeAttendance and EmployeeVacationPlans are left in place;
                // nothing is deleted by this migration.
                migratePlans.CommandText = @"INSERT OR IGNORE INTO EmployeeVacationDates(EmployeeId, VacationDate, CreatedAt)
SELECT EmployeeId, VacationDate,
       CASE WHEN CreatedAt IS NULL OR CreatedAt='' THEN datetime('now') ELSE CreatedAt END
FROM EmployeeVacationPlans;";
                migratePlans.ExecuteNonQuery();
            }
            using (var marker = connection.CreateCommand())
            {
                marker.Transaction = tx;
                // The upsert sets the marker even if the key already exists with another value; it
                // is in the same transaction as the copies, so a failure leaves both absent and
                // the whole copy is retried on the next start.
                marker.CommandText = @"INSERT INTO AppSettings(Key, Value)
VALUES('VacationUnifiedMigrationV2', '1')
ON CONFLICT(Key) DO UPDATE SET Value='1';";
                marker.ExecuteNonQuery();
            }
            tx.Commit();
        }

        /// <summary>
        /// Applies the unique-constraint check and rebuild to the two tables, each with its
        /// expected column pair, new-table DDL, copy statement and index.
        /// </summary>
        private static void EnsureVacationStorageSchema(SqliteConnection connection)
        {
            // The copy uses INSERT OR REPLACE ordered by Id, so when legacy rows share employee
            // and date the later one wins: Ids 3 and 9 for employee 2 on date D leave only row 9.
            EnsureVacationTableSchema(
                connection,
                "EmployeeAttendance",
                new[] { "EmployeeId", "WorkDate" },
                @"CREATE TABLE EmployeeAttendance__new (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    WorkDate TEXT NOT NULL,
    Status TEXT NOT NULL DEFAULT 'PRESENT',
    EarlyLeaveTime TEXT NOT NULL DEFAULT '',
    SavedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, WorkDate)
);",
                @"INSERT OR REPLACE INTO EmployeeAttendance__new
    (Id, EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt)
SELECT
    Id, EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt
FROM EmployeeAttendance
ORDER BY Id;",
                "CREATE INDEX IF NOT EXISTS IX_EmployeeAttendance_EmployeeDate ON EmployeeAttendance(EmployeeId, WorkDate);");

            // Same rebuild for plans; duplicate employee/date rows likewise collapse to the
            // highest Id.
            EnsureVacationTableSchema(
                connection,
                "EmployeeVacationPlans",
                new[] { "EmployeeId", "VacationDate" },
                @"CREATE TABLE EmployeeVacationPlans__new (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EmployeeId INTEGER NOT NULL,
    VacationDate TEXT NOT NULL,
    CreatedAt TEXT NOT NULL DEFAULT '',
    UNIQUE(EmployeeId, VacationDate)
);",
                @"INSERT OR REPLACE INTO EmployeeVacationPlans__new
    (Id, EmployeeId, VacationDate, CreatedAt)
SELECT
    Id, EmployeeId, VacationDate, CreatedAt
FROM EmployeeVacationPlans
ORDER BY Id;",
                "CREATE INDEX IF NOT EXISTS IX_EmployeeVacationPlans_EmployeeDate ON EmployeeVacationPlans(EmployeeId, VacationDate);");
        }

        private static void EnsureVacationTableSchema(
            SqliteConnection connection,
            string tableName,
            IReadOnlyList<string> expectedUniqueColumns,
            string createNewSql,
            string copySql,
            string createIndexSql)
        {
            bool hasExpectedUniqueIndex = false;
            bool hasLegacyEmployeeOnlyUnique = false;

            using (var indexCommand = connection.CreateCommand())
            {
                indexCommand.CommandText = $"PRAGMA index_list('{tableName}');";
                using var indexReader = indexCommand.ExecuteReader();
                var uniqueIndexes = new List<string>();
                while (indexReader.Read())
                {
                    // In index_list, column 1 is the index name and column 2 is 1 for unique
                    // indexes.
                    bool isUnique = indexReader.GetInt32(2) == 1;
                    if (isUnique)
                        uniqueIndexes.Add(indexReader.GetString(1));
                }

                foreach (string indexName in uniqueIndexes)
                {
                    var columns = new List<string>();
                    using (var infoCommand = connection.CreateCommand())
                    {
                        infoCommand.CommandText = $"PRAGMA index_info('{indexName.Replace("'", "''")}');";
                        using var infoReader = infoCommand.ExecuteReader();
                        // In index_info, column 2 is the indexed column's name, returned in key
                        // order.
                        while (infoReader.Read())
                            columns.Add(infoReader.GetString(2));
                    }

                    // SequenceEqual is order-sensitive, so a unique index on (WorkDate,
                    // EmployeeId) does not count as the expected one.
                    if (columns.Count == expectedUniqueColumns.Count &&
                        columns.SequenceEqual(expectedUniqueColumns, StringComparer.OrdinalIgnoreCase))
                    {
                        hasExpectedUniqueIndex = true;
                    }

                    // A unique index on EmployeeId alone would allow one row per employee in
                    // total; finding one forces a rebuild even when the expected index also
                    // exists.
                    if (columns.Count == 1 &&
                        string.Equals(columns[0], "EmployeeId", StringComparison.OrdinalIgnoreCase))
                    {
                        hasLegacyEmployeeOnlyUnique = true;
                    }
                }
            }

            // Example: only a UNIQUE(EmployeeId, WorkDate) autoindex present returns here;
            // UNIQUE(EmployeeId), or no unique index at all, falls through to the rebuild.
            if (hasExpectedUniqueIndex && !hasLegacyEmployeeOnlyUnique)
                return;

            using var tx = connection.BeginTransaction();
            using (var dropLegacy = connection.CreateCommand())
            {
                dropLegacy.Transaction = tx;
                // The CREATE in createNewSql has no IF NOT EXISTS, so any table already named with
                // the __new suffix is cleared first.
                dropLegacy.CommandText = $"DROP TABLE IF EXISTS {tableName}__new;";
                dropLegacy.ExecuteNonQuery();
            }

            using (var createNew = connection.CreateCommand())
            {
                createNew.Transaction = tx;
                createNew.CommandText = createNewSql;
                createNew.ExecuteNonQuery();
            }

            using (var copy = connection.CreateCommand())
            {
                copy.Transaction = tx;
                copy.CommandText = copySql;
                // The copy lists columns and includes Id, so surviving rows keep their ids in the
                // new table.
                copy.ExecuteNonQuery();
            }

            using (var dropOld = connection.CreateCommand())
            {
                dropOld.Transaction = tx;
                // Dropping the old table also drops its secondary indexes, which is why
                // createIndexSql runs after the rename.
                dropOld.CommandText = $"DROP TABLE {tableName};";
                dropOld.ExecuteNonQuery();
            }

            using (var rename = connection.CreateCommand())
            {
                rename.Transaction = tx;
                rename.CommandText = $"ALTER TABLE {tableName}__new RENAME TO {tableName};";
                rename.ExecuteNonQuery();
            }

            using (var index = connection.CreateCommand())
            {
                index.Transaction = tx;
                index.CommandText = createIndexSql;
                index.ExecuteNonQuery();
            }

            // SQLite DDL is transactional, so a failure at any step rolls back on dispose and the
            // original table stays as it was.
            tx.Commit();
        }

        private static void EnsureColumn(SqliteConnection connection, string tableName, string columnName, string definition)
        {
            bool exists = false;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = $"PRAGMA table_info({tableName});";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Column 1 of table_info is the column name.
                    if (string.Equals(reader.GetString(1), columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        exists = true;
                        break;
                    }
                }
            }

            if (exists)
                return;

            using var alter = connection.CreateCommand();
            // ADD COLUMN appends the column at the end of the table; the definition text is
            // inserted verbatim.
            alter.CommandText = $"ALTER TABLE {tableName} ADD COLUMN {columnName} {definition};";
            alter.ExecuteNonQuery();
        }

        /// <summary>
        /// Seeds three printer locations with empty printer names, only when PrinterConfigs has no
        /// rows, so later edits or deletions of individual rows are kept.
        /// </summary>
        private static void EnsureDefaultPrinters(SqliteConnection connection)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM PrinterConfigs;";
            if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                return;

            using var insert = connection.CreateCommand();
            // Two of these location names are the same text used as PrinterTarget in the sample
            // menu and its categories.
            insert.CommandText = @"INSERT INTO PrinterConfigs(LocationName, WindowsPrinterName) VALUES
('계산대', ''),
('주방', ''),
('바', '');";
            insert.ExecuteNonQuery();
        }

        /// <summary>
        /// Opens a fresh connection per call, so it works without Initialize's connection but needs
        /// Initialize to have created AppSettings, or the query throws for the missing table.
        /// defaultValue is returned only when the key has no row. Value is NOT NULL, so a stored
        /// empty string comes back as "" rather than the default, e.g. GetSetting("IvaPercent",
        /// "0") returns "16" after a first Initialize.
        /// </summary>
        public static string GetSetting(string key, string defaultValue = "")
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT Value FROM AppSettings WHERE Key=$key;";
            command.Parameters.AddWithValue("$key", key);
            return command.ExecuteScalar()?.ToString() ?? defaultValue;
        }
    }
}
