/*
 * Opens a new MySQL connection for each GetClient call and runs all of that client's queries
 * through one reused command, so parameters added to a client stay on it for its later queries.
 * Every query goes through run, which turns an exception into a logged line and an empty result.
 * Callers wrap the client in using so that the connection is closed.
 */
namespace Ion.Storage
{
    using Holo;
    using MySqlConnector;
    using System;
    using System.Data;

    // Gives a client on the database that the settings name.
    public class DatabaseManager
    {
        private string connectionString;

        public DatabaseManager(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DatabaseClient GetClient()
        {
            return new DatabaseClient(this.connectionString);
        }
    }

    // One connection to the database. Parameters hold for the client's next queries.
    // A query that fails is written out and gives the empty value (0, "", no row), so that the caller reads on.
    public class DatabaseClient : IDisposable
    {
        private MySqlConnection connection;
        /// <summary>
        /// Each query only replaces the command text, which is why parameters carry over from one
        /// query to the next.
        /// </summary>
        private MySqlCommand command;

        public DatabaseClient(string connectionString)
        {
            this.connection = new MySqlConnection(connectionString);
            // A failure to open isn't caught and leaves the constructor, unlike a failing query.
            this.connection.Open();
            this.command = this.connection.CreateCommand();
            // Clears sql_mode for the session, so its queries run without strict mode.
            this.runQuery("SET SESSION sql_mode = ''");
        }

        public void AddParamWithValue(string name, object value)
        {
            this.command.Parameters.AddWithValue(name, value);
        }

        public void runQuery(string query)
        {
            this.run(query, command => command.ExecuteNonQuery(), 0);
        }

        public int getInt(string query)
        {
            // A NULL value gives 0; with no row, ExecuteScalar returns null, which Convert.ToInt32
            // also turns into 0.
            return this.run(query, command => { object value = command.ExecuteScalar(); return value is DBNull ? 0 : Convert.ToInt32(value); }, 0);
        }

        public string getString(string query)
        {
            // NULL and no row both give "".
            return this.run(query, command => Convert.ToString(command.ExecuteScalar()), "");
        }

        public DataTable getTable(string query)
        {
            return this.run(query, command =>
            {
                DataTable table = new DataTable();
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }, new DataTable());
        }

        public DataRow getRow(string query)
        {
            DataTable table = this.getTable(query);
            // Only the first row is kept; no row, including after a failed query, gives null.
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        private T run<T>(string query, Func<MySqlCommand, T> action, T empty)
        {
            try
            {
                this.command.CommandText = query;
                // The action runs inside the try, so a failure while reading the results is caught
                // as well and gives the empty value.
                return action(this.command);
            }
            catch (Exception e)
            {
                Out.WriteLine("Query failed: " + query + ": " + e.Message);
                return empty;
            }
        }

        public void Dispose()
        {
            this.connection.Dispose();
        }
    }
}
