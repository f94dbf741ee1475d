using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace LanteDex.WordFrame.Presets.Utils
{
    /// <summary>
    /// Stream over one varbinary(max) cell of a table row: reads at the position, writes append to the cell.
    /// </summary>
    internal class SqlDatabaseStream : Stream
    {
        private readonly SqlConnection connection;
        private readonly string table;
        private readonly string column;
        private readonly string keyColumn;
        private readonly string keyValue;
        private long position;

        /// <summary>
        /// Creates a stream over the cell <paramref name="column"/> of the row whose <paramref name="keyColumn"/> is <paramref name="keyValue"/>.
        /// The row must exist.
        /// </summary>
        /// <param name="connection">An open connection.</param>
        /// <param name="table">The table name.</param>
        /// <param name="column">The varbinary(max) column name.</param>
        /// <param name="keyColumn">The key column name.</param>
        /// <param name="keyValue">The key value of the row.</param>
        public SqlDatabaseStream(SqlConnection connection, string table, string column, string keyColumn, string keyValue)
        {
            this.connection = connection;
            this.table = QuoteSqlName(table);
            this.column = QuoteSqlName(column);
            this.keyColumn = QuoteSqlName(keyColumn);
            this.keyValue = keyValue;
        }

        public override bool CanRead { get { return true; } }

        public override bool CanSeek { get { return true; } }

        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Gets the length of the cell data in bytes.
        /// </summary>
        public override long Length
        {
            get
            {
                object length = CreateCommand(string.Format("SELECT DATALENGTH({0}) FROM {1} WHERE {2} = @key", column, table, keyColumn)).ExecuteScalar();
                return length == null || length == DBNull.Value ? 0 : Convert.ToInt64(length);
            }
        }

        public override long Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Reads the cell data from the position.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            SqlCommand command = CreateCommand(string.Format("SELECT SUBSTRING({0}, @start, @count) FROM {1} WHERE {2} = @key", column, table, keyColumn));
            command.Parameters.Add("@start", SqlDbType.BigInt).Value = position + 1;
            command.Parameters.Add("@count", SqlDbType.Int).Value = count;
            byte[] data = command.ExecuteScalar() as byte[];
            if (data == null)
                return 0;

            Array.Copy(data, 0, buffer, offset, data.Length);
            position += data.Length;
            return data.Length;
        }

        /// <summary>
        /// Appends the bytes to the end of the cell data.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);

            SqlCommand command = CreateCommand(string.Format("UPDATE {1} SET {0}.WRITE(@data, NULL, 0) WHERE {2} = @key", column, table, keyColumn));
            command.Parameters.Add("@data", SqlDbType.VarBinary, -1).Value = data;
            command.ExecuteNonQuery();
            position += count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            position = offset + (origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? position : Length);
            return position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
            // Every write goes to the database at once.
        }

        private SqlCommand CreateCommand(string commandText)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandTimeout = 0;
            command.Parameters.AddWithValue("@key", keyValue);
            return command;
        }

        private static string QuoteSqlName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
