using System;
using System.Data.SqlClient;

namespace LanteDex.WordFrame.Presets.Example
{
    /// <summary>
    /// The library's example: creates a template from a WordFrame core database, reads it back and prints
    /// what it holds, then, when given a prefix and two folders, restores it as the installer does.
    /// Usage: example "core connection string" template-file name [prefix site-folder core-folder]
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3 && args.Length != 6)
            {
                Console.Error.WriteLine("Usage: LanteDex.WordFrame.Presets.Example.exe \"core connection string\" template-file name [prefix site-folder core-folder]");
                return 2;
            }

            PresetManager presetManager = new PresetManager();
            presetManager.CreatePreset(args[2], "Made by the library's example.", args[1], args[0]);

            PresetInfo presetInfo = presetManager.LoadPresetInformation(args[1]);
            Console.WriteLine("Template '{0}' v{1}, {2} bytes, created {3:u}: {4}", presetInfo.Name, presetInfo.Version,
                presetInfo.Size, presetInfo.CreatedOn, presetInfo.Description);
            foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
            {
                Console.WriteLine("  database {0} ({1} bytes{2}) in {3}", databaseInfo.DatabaseName, databaseInfo.DatabaseSize,
                    databaseInfo.IsCoreDatabase ? ", core" : string.Empty, databaseInfo.BackupFileName);
            }

            if (args.Length == 6)
            {
                // Every database goes under one new connection string, named with the prefix, as the installer does.
                Guid connectionStringId = Guid.NewGuid();
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(args[0]) { InitialCatalog = string.Empty };
                presetInfo.SqlConnectionStringsTable[connectionStringId] = builder.ToString();
                presetInfo.ShouldRestoreFileSystem = true;
                presetInfo.ResetConnectionStringsToCore = true;
                presetInfo.SiteRoot = args[4];
                presetInfo.CoreRoot = args[5];
                foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
                {
                    databaseInfo.SqlConnectionStringID = connectionStringId;
                    databaseInfo.RestoreAsDatabaseName = args[3] + databaseInfo.DatabaseName;
                }

                presetManager.RestorePreset(presetInfo);
                foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
                {
                    Console.WriteLine("Restored {0} as {1}", databaseInfo.DatabaseName, databaseInfo.RestoreAsDatabaseName);
                }
                Console.WriteLine("Site files in {0}, core files in {1}", presetInfo.SiteRoot, presetInfo.CoreRoot);
            }

            return 0;
        }
    }
}
