using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace LanteDex.WordFrame.Presets.Dbfscon
{
    /// <summary>
    /// Moves a backup file beside this program into or out of a table's rows (ID int, bck varbinary(max)) on the SQL Server machine.
    /// Usage: dbfscon.exe upload|download &lt;file&gt; &lt;table&gt; &lt;connection string&gt;
    /// </summary>
    internal static class Program
    {
        // Size of each row written by upload.
        private const int CHUNK_SIZE = 10485760; // 10MB

        private static int Main(string[] args)
        {
            if (args.Length != 4 || (args[0] != "upload" && args[0] != "download"))
            {
                Console.Error.WriteLine("Usage: dbfscon.exe upload|download <file> <table> <connection string>");
                return 1;
            }

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args[1]);
            string table = "[" + args[2].Replace("]", "]]") + "]";

            using (SqlConnection connection = new SqlConnection(args[3]))
            {
                connection.Open();
                if (args[0] == "upload")
                    Upload(connection, file, table);
                else
                    Download(connection, file, table);
            }
            return 0;
        }

        /// <summary>
        /// Writes the file into numbered rows, one chunk each, starting at ID 1.
        /// </summary>
        private static void Upload(SqlConnection connection, string file, string table)
        {
            using (Stream input = File.OpenRead(file))
            {
                byte[] buffer = new byte[CHUNK_SIZE];
                int id = 1;
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) != 0)
                {
                    byte[] chunk = new byte[count];
                    Array.Copy(buffer, chunk, count);

                    SqlCommand command = new SqlCommand(string.Format("INSERT INTO {0} (ID, bck) VALUES (@id, @bck)", table), connection);
                    command.CommandTimeout = 0;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id++;
                    command.Parameters.Add("@bck", SqlDbType.VarBinary, -1).Value = chunk;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the rows' data, in ID order, into the file.
        /// </summary>
        private static void Download(SqlConnection connection, string file, string table)
        {
            SqlCommand command = new SqlCommand(string.Format("SELECT bck FROM {0} ORDER BY ID", table), connection);
            command.CommandTimeout = 0;
            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
            using (Stream output = File.Create(file))
            {
                byte[] buffer = new byte[CHUNK_SIZE];
                while (reader.Read())
                {
                    long offset = 0;
                    long count;
                    while ((count = reader.GetBytes(0, offset, buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, (int)count);
                        offset += count;
                    }
                }
            }
        }
    }
}
