/*
 * Runs a multi-statement SQL script on one SqlConnection, splitting it into batches at lines that
 * hold only GO. The script can come from a string (split by a regex) or a stream (read by the
 * nested QueryReader). Both overloads work in the same order: open the connection, optionally lock
 * the database, optionally begin a transaction, run each non-empty batch, and commit. On failure
 * they roll back and rethrow, then restore multi-user mode and close the connection. The database
 * name is escaped before it goes into the lock and unlock templates.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace LanteDex.WordFrame.Presets.Utils
{
    /// <summary>
    /// Скриптовый движок SQL.
    /// </summary>
    internal class SqlScriptExecutor
    {
        #region Константы

        //Код выполняющийся перед выполнением скриптов
        private const string LOCK_SCRIPT_TEMPLATE = @"
USE tempdb

DECLARE @execSql nvarchar(4000)  
DECLARE @dbid int

SELECT @dbid = dbid FROM master..sysdatabases
WHERE [name] = '{0}'

IF @dbid IS NOT NULL
BEGIN
	
	DECLARE @nFetchStatus int
	DECLARE @nKillProcess int
	DECLARE @sTemp nvarchar(4000) 

	DECLARE curProcesses CURSOR LOCAL FAST_FORWARD READ_ONLY
	FOR SELECT spid FROM master..sysprocesses
	WHERE DBID  = @dbid AND 
		  DBID <> 0  AND 
		  spid <> @@spid 

	OPEN curProcesses

		FETCH NEXT FROM curProcesses  INTO @nKillProcess
		SET @nFetchStatus = @@FETCH_STATUS
	  
		WHILE @nFetchStatus = 0
		BEGIN
			SET @sTemp ='KILL ' + CAST(@nKillProcess as varchar(5))
			BEGIN TRY
				EXEC(@sTemp)
			END TRY
			BEGIN CATCH
			END CATCH
			
			FETCH NEXT FROM curProcesses INTO  @nKillProcess
			SET @nFetchStatus = @@FETCH_STATUS
		END
	
	CLOSE curProcesses
	DEALLOCATE curProcesses

	ALTER DATABASE {1} SET OFFLINE WITH ROLLBACK AFTER 10 SECONDS
	ALTER DATABASE {1}  SET ONLINE 
	ALTER DATABASE {1} SET SINGLE_USER WITH ROLLBACK IMMEDIATE
	
END

USE {1}
";
        //Код выполняющийся после выполнением скриптов
        private const string UNLOCK_SCRIPT_TEMPLATE = @"
USE tempdb

ALTER DATABASE {0} SET OFFLINE WITH ROLLBACK AFTER 10 SECONDS
ALTER DATABASE {0} SET ONLINE 
ALTER DATABASE {0} SET MULTI_USER with ROLLBACK IMMEDIATE

USE {0}
";

        /// <summary>
        /// Строка подключения
        /// </summary>
        private string SqlConnectionString { get; set; }

        #endregion

        #region Конструкторы

        private SqlScriptExecutor() { }

        /// <summary>
        /// Создать экземпляр <see cref="SqlScriptExecutor"/>.
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        public SqlScriptExecutor(string sqlConnectionString)
        {
            // Each ExecuteScript call builds its own SqlConnection from this string, so one
            // instance can run several scripts one after another.
            SqlConnectionString = sqlConnectionString;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Выполнить SQL-скрипт порциями, используя разделитель GO.
        /// </summary>
        /// <param name="script">SQL-скрипт.</param>
        /// <param name="databaseName">Имя БД.</param>
        /// <param name="lockDatabase">Заблокировать БД на время выполнения скрипта?</param>
        /// <param name="transactional">Выполнить скрипт транзакционно?</param>
        public void ExecuteScript(string script, string databaseName, bool lockDatabase, bool transactional)
        {
            // Passes skipExceptions as false, so the first failing batch aborts the whole run.
            ExecuteScript(script, databaseName, lockDatabase, transactional, false);
        }
        /// <summary>
        /// Выполнить SQL-скрипт порциями, используя разделитель GO.
        /// </summary>
        /// <param name="script">SQL-скрипт.</param>
        /// <param name="databaseName">Имя БД.</param>
        /// <param name="lockDatabase">Заблокировать БД на время выполнения скрипта?</param>
        /// <param name="transactional">Выполнить скрипт транзакционно?</param>
        /// <param name="skipExceptions">True - пропускает ошибки выполнения инструкций</param>
        public void ExecuteScript(string script, string databaseName, bool lockDatabase, bool transactional, bool skipExceptions)
        {
            // The lock, the transaction and every batch share this one connection, which matters
            // because single-user mode admits only this session.
            System.Data.SqlClient.SqlConnection sqlConnection = new SqlConnection(SqlConnectionString);
            SqlTransaction transaction = null;
            
            try
            {
                sqlConnection.Open();
                if (lockDatabase)
                {
                    // Locking comes before BeginTransaction because ALTER DATABASE is not allowed
                    // inside a user transaction. The trailing USE in the lock script also switches
                    // this connection to the target database, so later batches run there.
                    LockDatabase(sqlConnection, databaseName);
                }
                if (transactional)
                {
                    transaction = sqlConnection.BeginTransaction();
                }

                // Splits at each line that holds only GO in any case, as the stream overload does, so
                // a line like "GO 5" or "GOTO x" stays part of the statement.
                Regex regex = new Regex(@"^[ \t]*GO[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                string[] statements = regex.Split(script);

                foreach (string statement in statements)
                {
                    // Only exactly empty pieces are skipped. For example, a script that starts
                    // with a GO line gives an empty first piece.
                    if (!string.IsNullOrEmpty(statement))
                    {
                        try
                        {
                            if (transaction != null)
                            {
                                ExecuteStatement(transaction, statement);
                            }
                            else
                            {
                                ExecuteStatement(sqlConnection, statement);
                            }
                        }
                        catch
                        {
                            // With skipExceptions true, a failing batch is ignored and the loop
                            // goes on. The commit at the end is still attempted.
                            if (!skipExceptions)
                            {
                                throw;
                            }
                        }
                    }
                }

                // The commit is reached only after the loop has run every batch.
                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
            catch
            {
                // This catch also receives failures from Open, LockDatabase or BeginTransaction,
                // when the transaction is still null, so those are just rethrown. A bare throw
                // keeps the original stack trace.
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                throw;
            }
            finally
            {
                if (lockDatabase && sqlConnection.State == ConnectionState.Open)
                {
                    // Runs after commit, rollback or any failure of an open connection. It uses the
                    // same connection, so the database returns to multi-user mode even when the
                    // script failed.
                    UnLockDatabase(sqlConnection, databaseName);
                }
                // Close runs even when Open itself failed.
                sqlConnection.Close();
            }
        }

        /// <summary>
        /// Выполнить SQL-скрипт порциями, используя разделитель GO.
        /// </summary>
        /// <param name="scriptStream">SQL-скрипт.</param>
        /// <param name="databaseName">Имя БД.</param>
        /// <param name="lockDatabase">Заблокировать БД на время выполнения скрипта?</param>
        /// <param name="transactional">Выполнить скрипт транзакционно?</param>
        public void ExecuteScript(Stream scriptStream, string databaseName, bool lockDatabase, bool transactional)
        {
            // Same flow as the string overload, but with no skipExceptions option, so any batch
            // failure rolls back and rethrows.
            System.Data.SqlClient.SqlConnection sqlConnection = new SqlConnection(SqlConnectionString);
                    
            SqlTransaction transaction = null;
            
            try
            {
                sqlConnection.Open();
                if (lockDatabase)
                {
                    LockDatabase(sqlConnection, databaseName);
                }
                if (transactional)
                {
                    transaction = sqlConnection.BeginTransaction();
                }

                // The reader rewinds the stream to its start, so the stream must be seekable, and
                // any earlier position is ignored.
                QueryReader queryReader = new QueryReader(scriptStream);
                
                var query="";
                // Each call yields one batch. The loop ends once the reader reports end of stream.
                while (queryReader.ReadNextQuery(out query))
                {
                    // Two GO lines in a row make the reader return an empty string for the second
                    // one, which is skipped here.
                    if (query.Length > 0)
                    {
                        if (transaction != null)
                        {
                            ExecuteStatement(transaction, query);
                        }
                        else
                        {
                            ExecuteStatement(sqlConnection, query);
                        }
                    }
                }

                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
            catch
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                throw;
            }
            finally
            {
                if (lockDatabase && sqlConnection.State == ConnectionState.Open)
                {
                    UnLockDatabase(sqlConnection, databaseName);
                }
                sqlConnection.Close();
            }
        }


        /// <summary>
        /// The command carries the transaction because SqlClient rejects commands on a connection
        /// with a pending local transaction unless they are enlisted in it. A timeout of 0 means no
        /// limit, so long batches are not cut off at the default 30 seconds.
        /// </summary>
        private static void ExecuteStatement(SqlTransaction transaction, string query)
        {
            SqlCommand command = new SqlCommand(query, transaction.Connection, transaction);
            command.CommandType = CommandType.Text;
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
        }

        private static void ExecuteStatement(SqlConnection connection, string query)
        {
            SqlCommand command = new SqlCommand(query, connection);
            command.CommandType = CommandType.Text;
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The name is escaped two ways: as a string literal for the sysdatabases lookup ({0}) and
        /// as a bracketed identifier for ALTER and USE ({1}). If no database has that name, the
        /// kill loop and the mode changes are skipped. This command keeps the default timeout.
        /// </summary>
        private static void LockDatabase(SqlConnection connection, string databaseName)
        {
            SqlCommand command = new SqlCommand(string.Format(LOCK_SCRIPT_TEMPLATE, QuoteLiteral(databaseName), QuoteIdentifier(databaseName)), connection);
            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Cycling the database offline and online drops any other sessions before MULTI_USER is
        /// set. The final USE returns the connection to the target database.
        /// </summary>
        private static void UnLockDatabase(SqlConnection connection, string databaseName)
        {
            SqlCommand command = new SqlCommand(string.Format(UNLOCK_SCRIPT_TEMPLATE, QuoteIdentifier(databaseName)), connection);
            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();
        }

        private static string QuoteIdentifier(string name)
        {
            // Null becomes an empty name. For example, My]Db becomes [My]]Db], so the closing
            // bracket cannot end the identifier early.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private static string QuoteLiteral(string value)
        {
            // Doubles single quotes for use inside '...'. For example, O'Brien becomes O''Brien,
            // while null gives an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        #endregion

        #region Вложенный класс QueryReader
        /// <summary>
        /// Reads a script stream line by line and returns the text between GO lines, one batch per
        /// call.
        /// </summary>
        private class QueryReader
        {
            private readonly Stream scriptStream;
            private readonly StreamReader streamReader;

            private QueryReader() { }

            public QueryReader(Stream stream)
            {
                scriptStream = stream;
                scriptStream.Seek(0, SeekOrigin.Begin);
                streamReader = new StreamReader(scriptStream);
            }

            public bool ReadNextQuery(out string query)
            {
                var queryBuilder = new StringBuilder();
                if (streamReader.Peek() >= 0)
                {
                    bool goToken;
                    do
                    {
                        var s = streamReader.ReadLine();
                        // A line counts as GO after trimming and lowercasing, so "  Go  "
                        // separates batches but "GO 5" does not, matching the regex in the string
                        // overload. ReadLine cannot return null here because Peek was checked
                        // first.
                        goToken = s.Trim().ToLowerInvariant().Equals("go");
                        if (!goToken)
                        {
                            // AppendLine adds a line break after every kept line, so a returned
                            // batch ends with a newline.
                            queryBuilder.AppendLine(s);
                        }
                    } while (streamReader.Peek() >= 0 && !goToken);
                    query = queryBuilder.ToString();
                    return true;
                }
                // An empty query together with false tells the caller there are no more batches.
                query = string.Empty;
                return false;
            }

        }
        #endregion
    }
}
