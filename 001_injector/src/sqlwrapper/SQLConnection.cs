/*
 * Keeps one shared SqlConnection, built from a connection string assembled in the constructor, and
 * runs command text on it. Before each command the execute methods reconnect if the connection is
 * not open, and after a SqlException of class 17 or higher they reconnect and retry the command
 * once. Reconnect runs under a lock. The first connect makes one attempt and turns known SQL error
 * numbers into SQLW exception types, while later reconnects make up to ten attempts, waiting five
 * seconds and raising ReconnectionAttempt after each failure. Bulk writes open a separate
 * connection and fall back to row-by-row inserts, collecting per-row errors.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using injector.eswrapper;

namespace injector.sqlwrapper
{
    class SQLConnection
    {
        /// <summary>
        /// Replaced on every Reconnect attempt and shared by the execute methods and ToString.
        /// </summary>
        private SqlConnection ActiveConnection { get; set; }
        private string connectionString { get; set; }
        /// <summary>
        /// Set from the server version string on each successful connect; see SetCurrVersion.
        /// </summary>
        public SQLVersions SQLVer { get; private set; }
        public String DataSource { get; set; }
        private object reConnectionLockObject;

        /// <summary>
        /// currentNumber is the 1-based number of the failed attempt, and connectionLost is true
        /// only for the last one.
        /// </summary>
        public delegate void ReconnectionDeleg(int currentNumber, bool connectionLost);
        public event ReconnectionDeleg ReconnectionAttempt;

        public SQLConnection(string domain, string username, string password, bool bDefaultCredential, string dbName = "")
        {
            try
            {
                // With a null or empty domain nothing is built: the connection string, the lock
                // object and the connection all stay null, so a later execute call fails on the
                // null connection.
                if (!string.IsNullOrEmpty(domain))
                {
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                    builder["Data Source"] = domain;

                    if (bDefaultCredential)
                    {
                        builder["integrated Security"] = true;
                    }
                    else
                    {
                        // Without integrated security and without both a username and a non-null
                        // password, no credentials are added to the string at all.
                        if (!string.IsNullOrEmpty(username) && password != null)
                        {
                            builder["integrated Security"] = false;
                            builder["User"] = username;
                            builder["Password"] = password;
                        }
                    }

                    // connecting to a concrete database, or to the instance if it's empty
                    builder["Initial Catalog"] = (string.IsNullOrEmpty(dbName)) ? "" : dbName;
                    // Lets a reader returned by ExecuteReader stay open while further commands run
                    // on the same shared connection.
                    builder["MultipleActiveResultSets"] = true;
                    connectionString = builder.ConnectionString;

                    // Has to exist before Reconnect runs, because Reconnect locks on it.
                    reConnectionLockObject = new object();
                  
                    Reconnect(true);
                   
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                // The exception, such as one of the SQLW types thrown by Reconnect, is logged and
                // then rethrown unchanged.
                throw;
            }
        }

        // Opens a new connection: one attempt on the first connect,
        // otherwise up to 10 attempts with a pause after every failed one.
        private bool Reconnect(bool firstConnect = false)
        {
            // Serializes reconnects, so threads whose commands fail together do not replace the
            // connection over each other.
            lock (reConnectionLockObject)
            {
                int count = 10;
                if (firstConnect)
                {
                    count = 1;
                }

                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        // The connection being replaced is closed, so it is not left open.
                        if (ActiveConnection != null)
                            ActiveConnection.Close();
                        // Each attempt uses a fresh SqlConnection; a failed one is closed in the
                        // catch below.
                        ActiveConnection = new SqlConnection(connectionString);
                        ActiveConnection.Open();

                        if (ActiveConnection.State == ConnectionState.Open)
                        {
                            SetCurrVersion();
                            Logger.WriteLine(firstConnect ? "Connected!" : "Reconnected!");
                            return true;
                        }
                    }
                    catch (SqlException e)
                    {
                        ActiveConnection.Close();
                        if (!firstConnect)
                        {
                            // The five-second pause and the event happen only on reconnects.
                            // Example: the tenth failed attempt waits, raises
                            // ReconnectionAttempt(10, true) and then throws.
                            System.Threading.Thread.Sleep(5000);
                            if (ReconnectionAttempt != null)
                            {
                                ReconnectionAttempt(i + 1, (i == count - 1));
                            }
                        }
                        Logger.WriteError(e);

                        //Generate Exception if it is a first connect or we didn`t connect after
                        //10 connect attempts.
                        if (firstConnect || i == count - 1)
                        {
                            // Error numbers 2 and 53 map to SQLServerNotFoundException, 18456 and
                            // 18452 map to SQLAuthException, 4060 maps to SQLDBNotFoundException,
                            // and any other number maps to SQLWException; the SqlException is not
                            // attached as inner exception.
                            switch (e.Number)
                            {
                                case 2:
                                    throw new SQLServerNotFoundException("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@");
                                case 53:
                                    throw new SQLServerNotFoundException("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@");
                                case 18456:
                                    throw new SQLAuthException("@@ConnectForms/SqlServer/Messages/LoginFailed@@");
                                case 18452: 
                                    throw new SQLAuthException("@@ConnectForms/SqlServer/Messages/CantUseWindowsAuthentication@@");
                                case 4060:
                                    throw new SQLDBNotFoundException("@@ConnectForms/SqlServer/Messages/SpecifiedDatabaseNotFound@@");
                                default:
                                    throw new SQLWException("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@");
                            }
                        }

                        continue;
                    }
                }

                // Reached only when every attempt ended without an exception but with the
                // connection not open; exceptions other than SqlException are not caught here and
                // leave the method.
                return false;
            }
        }

        //set the specific version of SQL to which we are connected
        private void SetCurrVersion()
        {
            // Keeps the major version and the first minor digit and drops the dot. Example:
            // "11.00.3000" gives IndexOf 2, substring "11.0" and value 110, and "9.00.1399" gives
            // "9.0" and 90.
            string serverVersion =
                ActiveConnection.ServerVersion.Substring(0, ActiveConnection.ServerVersion.IndexOf('.') + 2).Replace(".", "");
            SQLVer = (SQLVersions)Convert.ToInt32(serverVersion);
            DataSource = ActiveConnection.DataSource;
        }

        /// <summary>
        /// The returned reader is not closed here and belongs to the caller; with
        /// CommandBehavior.CloseConnection, closing it also closes the shared connection, which the
        /// next call reopens through Reconnect.
        /// </summary>
        public SqlDataReader ExecuteReader(string cmdText, CommandBehavior commandBehavior = CommandBehavior.Default)
        {
            try
            {
                if (ActiveConnection.State != ConnectionState.Open)
                {
                    Reconnect();
                }

                SqlCommand cmd = new SqlCommand(cmdText, ActiveConnection);

                return cmd.ExecuteReader(commandBehavior);
            }
            catch (SqlException e) //adding for fatal errors (class: 17-25) class 20 work for sql express
            {
                // Class 17 and above triggers one reconnect and one retry, and a failure of the
                // retry propagates; lower classes are rethrown untouched.
                if (e.Class >= 17)
                {
                    Reconnect();

                    SqlCommand cmd = new SqlCommand(cmdText, ActiveConnection);

                    return cmd.ExecuteReader(commandBehavior);
                }
                else throw;
            }
        }

        /// <summary>
        /// Same reconnect-and-retry pattern as ExecuteReader, returning the first column of the
        /// first result row.
        /// </summary>
        public object ExecuteScalar(string cmdText)
        {
            try
            {
                if (ActiveConnection.State != ConnectionState.Open)
                {
                    Reconnect();
                }

                SqlCommand cmd = new SqlCommand(cmdText, ActiveConnection);

                return cmd.ExecuteScalar();
            }
            catch (SqlException e)       //adding for fatal errors (class: 17-25)
            {
                if (e.Class >= 17)
                {
                    Reconnect();

                    SqlCommand cmd = new SqlCommand(cmdText, ActiveConnection);

                    return cmd.ExecuteScalar();
                }
                else throw;
            }
        }

        /// <summary>
        /// Same reconnect-and-retry pattern, returning the affected row count.
        /// </summary>
        public int ExecuteNonQuery(string cmdText)
        {
            try
            {
                if (ActiveConnection.State != ConnectionState.Open)
                {
                    Reconnect();
                }

                SqlCommand cmd = new SqlCommand(cmdText, ActiveConnection);

                return cmd.ExecuteNonQuery();
            }
            catch (SqlException e)       //adding for fatal errors (class: 17-25)
            {
                if (e.Class >= 17)
                {
                    Reconnect();

                    SqlCommand cmd = new SqlCommand(cmdText, ActiveConnection);

                    return cmd.ExecuteNonQuery();
                }
                else throw;
            }
        }
        /// <summary>
        /// Writes a whole DataTable in one transaction on its own connection, leaving
        /// ActiveConnection untouched. If that fails, the batch is rolled back and each row is
        /// retried in its own transaction: rows that succeed stay committed, and each failing row
        /// adds one entry to errors, which must not be null. Example: with three rows where the
        /// second is bad, rows one and three are committed and one error is recorded.
        /// </summary>
        public void WriteBulcDataToServer(DataTable dataTable, ref List<SQLServerInjectionException> errors)
        {
            try
            {
                SqlConnection connection = new SqlConnection(connectionString);
                connection.Open();

                SqlTransaction transaction = connection.BeginTransaction();

                // KeepIdentity writes the table's identity values as given instead of letting the
                // server generate them.
                SqlBulkCopy bulkCopy =
                        new SqlBulkCopy
                        (
                        connection,
                        SqlBulkCopyOptions.KeepIdentity,
                        transaction
                        );

                // The DataTable's TableName must name the destination table, and columns are
                // mapped by identical names.
                bulkCopy.DestinationTableName = dataTable.TableName;

                foreach (var column in dataTable.Columns)
                    bulkCopy.ColumnMappings.Add(((DataColumn)column).ColumnName, ((DataColumn)column).ColumnName);

                try
                {
                    /*
                    *Write the data to SQL server now
                    */
                    bulkCopy.WriteToServer(dataTable);

                    /*
                    *Commit our transaction
                    */
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // The failed whole-table attempt is rolled back first, so the row-by-row pass
                    // starts with nothing from the batch written.
                    transaction.Rollback();
                    // try to insert items separately
                    DataTable separateItems = new DataTable(dataTable.TableName);
                    // Builds a one-row scratch table with the same column names and types, which
                    // is cleared and refilled for each row.
                    foreach (var column in dataTable.Columns)
                        separateItems.Columns.Add(new DataColumn(((DataColumn)column).ColumnName, ((DataColumn)column).DataType));
                    foreach (var row in dataTable.Rows)
                    {
                        transaction = connection.BeginTransaction();
                        separateItems.Rows.Clear();
                        separateItems.Rows.Add(((DataRow)row).ItemArray);

                        bulkCopy =
                            new SqlBulkCopy
                            (
                            connection,
                            SqlBulkCopyOptions.KeepIdentity,
                            transaction
                            );

                        bulkCopy.DestinationTableName = dataTable.TableName;

                        foreach (var column in dataTable.Columns)
                            bulkCopy.ColumnMappings.Add(((DataColumn)column).ColumnName, ((DataColumn)column).ColumnName);
                        try
                        {
                            bulkCopy.WriteToServer(separateItems);
                            transaction.Commit();
                        }
                        catch (SqlException e)
                        {
                            // A SQL error keeps its error number in the collected exception;
                            // exceptions taken by the next handler are recorded with Number left
                            // at 0.
                            Logger.WriteError(e);
                            errors.Add(new SQLServerInjectionException(e.Message, e.Number));
                            transaction.Rollback();
                            bulkCopy.Close();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteError(e);
                            errors.Add(new SQLServerInjectionException(e.Message));
                            transaction.Rollback();
                            bulkCopy.Close();
                        }
                    }
                }
                finally
                {
                    /*
                    *Close the connection
                    */
                    connection.Close();
                    /*
                    *Releases all resources associated with the object SqlBulkCopy
                    */
                    bulkCopy.Close();
                }
            }
            catch (Exception)
            {
                // Errors that escape the inner handling, such as a failed Open or
                // BeginTransaction, reach the caller unchanged.
                throw;
            }
        }

        public override string ToString()
        {
            // Reports the data source of the currently active connection.
            return string.Format("{0}", ActiveConnection.DataSource);
        }
    }
}
