/*
 * Static SQLite helpers that each open a new connection to the database file, run one SQL text and
 * close the connection again, so calls share only the path and password fields. Errors are not
 * thrown to callers: each method shows the message, then does nothing more, returns null, or
 * returns zero converted to the requested type. Callers pass complete SQL strings; only
 * TruncateTable binds a parameter.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace RestaurantPOS
{
    internal static class DoSQLite
    {
        /// <summary>
        /// Captured once when the class is first used; later changes to MainWindow.DatabaseFile do
        /// not reach these helpers.
        /// </summary>
        private static string path = MainWindow.DatabaseFile;
        /// <summary>
        /// When not empty, each connection string adds a Password key with this value.
        /// </summary>
        private static string pass = string.Empty;
        public static void ExecuteNonQuery(string sqlCommand)
        {
            string connectionString;
            if (pass != "")
                connectionString = "Data Source = " + path + "; Version = 3; Password=" + pass + ";";
            else
                connectionString = "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                            connection.Open();

                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        POSMessageBoxOK.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a DataTable with every row the query returns. On error the message is shown and
        /// null is returned, so callers must check for null before using the result.
        /// </summary>
        public static DataTable ExecuteReader(string sqlCommand)
        {
            string connectionString;
            if (pass != "")
                connectionString = "Data Source = " + path + "; Version = 3; Password=" + pass + ";";
            else
                connectionString = "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                            connection.Open();

                        DataTable dataTable = new DataTable();
                        SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                        adapter.Fill(dataTable);
                        return dataTable;
                    }
                    catch (Exception ex)
                    {
                        POSMessageBoxOK.Show(ex.Message);
                        return null;
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Converts the first column of the first row to T, so a COUNT(*) of 7 becomes 7 as int
        /// when T is int. With no row or a NULL result, converting to a value type throws and lands
        /// in the catch, so the caller gets the message and 0. For a string T the fallback is "0".
        /// </summary>
        public static T ExecuteScalar<T>(string sqlCommand)
        {
            string connectionString;
            if (pass != "")
                connectionString = "Data Source = " + path + "; Version = 3; Password=" + pass + ";";
            else
                connectionString = "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                            connection.Open();

                        return (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
                    }
                    catch (Exception ex)
                    {
                        POSMessageBoxOK.Show(ex.Message);
                        return (T)Convert.ChangeType(0d, typeof(T));
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every row of the table, then the table's row in sqlite_sequence, so an
        /// AUTOINCREMENT key starts again from 1 on the next insert. One command runs both
        /// statements.
        /// </summary>
        public static void TruncateTable(string tableName)
        {
            var connectionString = pass != "" ? $"Data Source = {path}; Version = 3; Password={pass};" :
                $"Data Source = {path}; Version = 3;";

            string deleteCommand = $"DELETE FROM {QuoteIdentifier(tableName)};" +
                " DELETE FROM sqlite_sequence WHERE name = @name;";

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand(deleteCommand, connection))
                {
                    // The table name is bound as a value here because it is compared with the name
                    // column, while above it has to be quoted into the SQL text as an identifier.
                    command.Parameters.AddWithValue("@name", tableName);
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                            connection.Open();

                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        POSMessageBoxOK.Show(ex.Message);
                    }
                }
            }
        }
        public static void CloseConnection()
        {
            var connectionString = pass != "" ? $"Data Source = {path}; Version = 3; Password={pass};" : $"Data Source = {path}; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any quote inside it, so Order Items becomes
        /// "Order Items".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
