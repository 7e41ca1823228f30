/*
 * Manages per-workspace SQL Server LocalDB databases for the component tracking context: builds
 * connection strings and database names from a workspace path and the current user, creates and
 * migrates the database, empties its tables, or deletes it. The public setup, clean and teardown
 * methods each first store a connection string in the static s_connString, which the private
 * helpers and MigrationsContextFactory then read, so those helpers only work after such a call.
 * CreateContext hands out either an injected shared context or a new one. A separate interceptor
 * writes each EF command's SQL text to the debug log before it runs.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using EvmeDex.Platform.Database.Migrations;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System.Transactions;
using System.Diagnostics;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity;

using static EvmeDex.Platform.AuthorWorkspaceUtilities;

namespace EvmeDex.Platform.Database
{
    public class Database
    {
        /// <summary>
        /// MaxReadableIdentifierLength plus EncodedHashLength equals this total (46 + 26 = 72).
        /// </summary>
        private const int MaxDatabaseIdentifierLength = 72;
        private const int EncodedHashLength = 26;
        private const int MaxReadableIdentifierLength = 46;
        private const int MaxPathReadableIdentifierLength = 23;
        private static string s_connString = string.Empty;
        /// <summary>
        /// Evaluated once per process by checking four fixed install paths; every database
        /// operation that is gated on it silently does nothing when none of them exist.
        /// </summary>
        private static readonly bool s_isDataBaseInstalled = File.Exists("C:\\Program Files\\Microsoft SQL Server\\120\\LocalDB\\Binn\\sqlservr.exe") || File.Exists("C:\\Program Files\\Microsoft SQL Server\\130\\LocalDB\\Binn\\sqlservr.exe") || File.Exists("C:\\Program Files\\Microsoft SQL Server\\140\\LocalDB\\Binn\\sqlservr.exe") || File.Exists("C:\\Program Files\\Microsoft SQL Server\\150\\LocalDB\\Binn\\sqlservr.exe");
        /// <summary>
        /// When set through SetContext, CreateContext returns this instance instead of building a
        /// new one.
        /// </summary>
        private static Contexts.ComponentTrackingContext s_context = null;

        public static void SetContext(Contexts.ComponentTrackingContext context)
        {
            s_context = context;
        }

        /// <summary>
        /// Returns null when LocalDB is not installed or the context constructor throws; the shared
        /// context is returned only when LocalDB is installed, and databaseConnectionString is then
        /// ignored.
        /// </summary>
        public static Contexts.ComponentTrackingContext CreateContext(string databaseConnectionString = "")
        {
            Contexts.ComponentTrackingContext trackingContext = null;
            if (s_isDataBaseInstalled)
            {
                if (s_context != null)
                {
                    return s_context;
                }

                try
                {
                    trackingContext = new Contexts.ComponentTrackingContext(new SqlConnection(databaseConnectionString));
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(SubSystem.ComponentDatabase, "Failed to Create Dependency DataBase Context: {0}", ex.Message);
                }
            }
            return trackingContext;
        }

        public static string CreateConnectionString(string filePath, string databaseName = "")
        {
            return SetUpConnectionString(filePath, databaseName);
        }

        /// <summary>
        /// The connection string is stored before the LocalDB check, so later helpers see it even
        /// when nothing is created. If initialization fails, the existing database is dropped and
        /// initialization is retried once; if there was nothing to drop, the first exception is
        /// rethrown.
        /// </summary>
        public static void SetUpAndStartDatabase(string workspaceFolderPath, string dataBaseName = "")
        {
            s_connString = SetUpConnectionString(workspaceFolderPath, dataBaseName);

            if (s_isDataBaseInstalled)
            {
                if (!Directory.Exists(workspaceFolderPath))
                {
                    Directory.CreateDirectory(workspaceFolderPath);
                }

                // The database folder must exist before EF can create the .mdf file that
                // SetUpConnectionString points into it.
                string dbPath = GetDatabasePath(workspaceFolderPath);
                if (!Directory.Exists(dbPath))
                {
                    Directory.CreateDirectory(dbPath);
                }

                try
                {
                    InitializeDatabaseAndMigrateToLatest();
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(SubSystem.ComponentDatabase, ex.Message);
                    try
                    {
                        // Only delete the database if it exists
                        if (DeleteDatabaseIfItExists(workspaceFolderPath, dataBaseName))
                        {
                            InitializeDatabaseAndMigrateToLatest();
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    catch (Exception exx)
                    {
                        Logger.Log.Error(SubSystem.ComponentDatabase, exx.Message);
                        throw exx;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every row but keeps the schema. The table order matters: tables that reference
        /// others are emptied before the tables they point to, so foreign keys are never violated.
        /// Everything runs in one transaction, so if any DELETE throws, the transaction is disposed
        /// without Commit and no table is left half cleared.
        /// </summary>
        public static void CleanDatabase(string workspaceFolderPath, string dataBaseName = "")
        {
            s_connString = SetUpConnectionString(workspaceFolderPath, dataBaseName);

            string[] sortedTableNames = new string[]
            {
                "AdditionalFileRefs",
                "DlgElementToAdditionalFileRef",
                "TemplateToAdditionalFilesRef",
                "AdditionalFiles",
                "CompFileToAdditionalTemplateRefs",
                "ComponentToComponentRefs",
                "Errors",
                "TemplateToComponentRefs",
                "Components",
                "SharedCompFileRefs",// this table refers to the file table and needs to be delete first.
                "ComputationToTemplateRefs",
                "TemplateToTemplateRefs",
                "Templates",
                "ComponentFiles"
            };

            using (SqlConnection conn = new SqlConnection(s_connString))
            {
                conn.Open();

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    foreach (string tableName in sortedTableNames)
                    {
                        using (SqlCommand cmdClean = conn.CreateCommand())
                        {
                            cmdClean.Transaction = trans;
                            cmdClean.CommandText = string.Format("DELETE FROM [dbo].[{0}]", tableName);
                            cmdClean.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }

                conn.Close();
            }
        }

        /// <summary>
        /// DeleteDatabaseIfItExists logs and swallows its own SQL errors, so this catch mainly sees
        /// the argument exceptions GenerateDataBaseName throws for a path without a drive root.
        /// </summary>
        public static void TearDownAndDestroyDatabase(string workspaceFolderPath, string dataBaseName = "")
        {
            s_connString = SetUpConnectionString(workspaceFolderPath, dataBaseName);
            try
            {
                DeleteDatabaseIfItExists(workspaceFolderPath, dataBaseName);
            }
            catch(Exception ex)
            {
                Logger.Log.Error(SubSystem.ComponentDatabase, ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// SetInitializer is global for the context type, and Initialize(true) forces the
        /// initializer to run even if it already ran in this process, so pending migrations in
        /// Configuration are applied on every call.
        /// </summary>
        private static void InitializeDatabaseAndMigrateToLatest()
        {
            System.Data.Entity.Database.SetInitializer(
                new MigrateDatabaseToLatestVersion<Contexts.ComponentTrackingContext, Configuration>());


            using (var dependencyTrackingContext = new Contexts.ComponentTrackingContext(new SqlConnection(s_connString)))
            {
                // Context.Database.Initialize will make Model Validation Schema changes
                // https://msdn.microsoft.com/en-us/library/jj556606.aspx?f=255&MSPPError=-2147217396
                // -- for valdiation issues with wide strings for schema change -- https://stackoverflow.com/a/38731678

                dependencyTrackingContext.Database.Initialize(true);
            }
        }

        /// <summary>
        /// The catalog name and the .mdf file stem are the same string, and
        /// DeleteDatabaseIfItExists rebuilds that name the same way, so both must stay in step. An
        /// empty workspace path gives a "Templates" database in the local app data folder.
        /// </summary>
        private static string SetUpConnectionString(string workspaceFolderPath, string dataBaseName)
        {
            string databaseName = string.Empty;
            string path = string.Empty;

            if (string.IsNullOrEmpty(workspaceFolderPath))
            {
                databaseName = "Templates" + dataBaseName;
                path = Path.Combine(HdDir.GetDirectory(EvmeDexDirectories.LocalAppData), databaseName + ".mdf");
            }
            else
            {
                 string dbPath = GetDatabasePath(workspaceFolderPath);

                databaseName = GenerateDataBaseName(workspaceFolderPath) + dataBaseName ;
                path = Path.Combine(dbPath, databaseName + ".mdf");
            }

            return string.Format("Data Source=(localdb)\\mssqllocaldb; AttachDbFilename=\"{0}\"; Integrated Security=True;initial catalog={1}", path, databaseName);
        }

        /// <summary>
        /// Builds parent-name, dash, folder-name, dash, hash; the readable part before the hash is
        /// at most 46 characters. Example: "C:\Work\Projects\MyWorkspace" has parent "Projects" (8
        /// chars), so the folder name may keep 46 - 8 - 2 = 36 characters, giving
        /// "Projects-MyWorkspace-" followed by the hash.
        /// </summary>
        public static string GenerateDataBaseName(string workspaceFolderPath)
        {
            if (string.IsNullOrEmpty(workspaceFolderPath))
            {
                throw new ArgumentNullException("workspaceFolderPath");
            }

            if (string.IsNullOrEmpty(Path.GetPathRoot(workspaceFolderPath)))
            {
                throw new ArgumentException("workspace path needs to be located on a drive", "workspaceFolderPath");
            }

            // Including the user makes the same folder map to different databases for different
            // accounts.
            string user = Environment.UserDomainName + "\\" + Environment.UserName;

            // Create an underlying database hash that is unique to the path and user. Not encrypted
            string workspaceHashEncoded = CalculateHash(workspaceFolderPath + "|" + user, System.Text.Encoding.ASCII);

            // Create a more readable database name related to the path
            string workspaceName = Path.GetFileName(workspaceFolderPath);

            // A bare root such as "C:\" has no file name, so only the hash identifies it.
            if (string.IsNullOrEmpty(workspaceName))
            {
                return "Templates" + "-" + workspaceHashEncoded;
            }

            string workspacePathName = Path.GetFileName(Path.GetDirectoryName(workspaceFolderPath));


            // Apostrophe causes database creation to fail and semicolon allows injectionary attacks
            // see https://msdn.microsoft.com/en-us/library/ms175874.aspx
            workspaceName = workspaceName.Replace("'", "").Replace(";", "");
            // For a folder directly under the root, e.g. "C:\Foo", the parent name is empty; the
            // name is capped at 45 characters, so with its dash it fills the 46-character readable
            // part.
            if (string.IsNullOrEmpty(workspacePathName))
            {
                if (workspaceName.Length > MaxReadableIdentifierLength - 1)
                {
                    workspaceName = workspaceName.Substring(0, MaxReadableIdentifierLength - 1);
                }

                return workspaceName + "-" + workspaceHashEncoded;
            }

            workspacePathName = workspacePathName.Replace("'", "").Replace(";", "");
            // The parent name is capped at 22 characters (MaxPathReadableIdentifierLength - 1),
            // leaving room for its dash.
            if (workspacePathName.Length > MaxPathReadableIdentifierLength - 1)
            {
                workspacePathName = workspacePathName.Substring(0, MaxPathReadableIdentifierLength - 1);
            }

            // The subtracted 2 covers the two dashes; with a 22-character parent the folder name
            // keeps at most 22 characters.
            if (workspaceName.Length > MaxReadableIdentifierLength - workspacePathName.Length - 2)
            {
                workspaceName = workspaceName.Substring(0, MaxReadableIdentifierLength - workspacePathName.Length - 2);
            }

            return workspacePathName + "-" + workspaceName + "-" + workspaceHashEncoded;
        }

        public static bool IsLocalDBInstalled()
        {
            return s_isDataBaseInstalled;
        }

        /// <summary>
        /// Returns true only if a database with the derived name was found in sys.databases and
        /// dropped; any error is logged and reported as false. The drop uses s_connString, not the
        /// name computed here, so the caller must have set s_connString for the same workspace and
        /// name first.
        /// </summary>
        private static bool DeleteDatabaseIfItExists(string workspaceFolderPath, string databaseName)
        {
            string databaseNameSuffix = string.Empty;
            if (string.IsNullOrEmpty(workspaceFolderPath))
            {
                databaseNameSuffix = "Templates" + databaseName;
            }
            else
            {
                databaseNameSuffix = GenerateDataBaseName(workspaceFolderPath) + databaseName;
            }
            string sqlCheckDB = "SELECT database_id FROM sys.databases WHERE Name = @databaseName";

            bool databaseExists = false;

            try
            {
                // Connects to the LocalDB instance without a catalog, so the existence check works
                // even when the target database is missing or damaged.
                SqlConnection masterDb = new SqlConnection(
                    "Data Source=(localdb)\\mssqllocaldb; Integrated Security=True;Trusted_Connection=yes");

                using (masterDb)
                {
                    using (var checkDbCommand = new SqlCommand(sqlCheckDB, masterDb))
                    {
                        checkDbCommand.Parameters.AddWithValue("@databaseName", databaseNameSuffix);
                        masterDb.Open();
                        // ExecuteScalar yields null when no row matches, which leaves
                        // databaseCount at 0; database_id values are positive, so any match counts
                        // as existing.
                        object o = checkDbCommand.ExecuteScalar();

                        int databaseCount = 0;
                        if (o != null)
                        {
                            int.TryParse(o.ToString(), out databaseCount);
                        }

                        masterDb.Close();

                        databaseExists = databaseCount > 0;

                        if (databaseExists)
                        {
                            SqlConnection conn = new SqlConnection(s_connString);
                            System.Data.Entity.Database.Delete(conn);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(SubSystem.ComponentDatabase, ex.Message);
                databaseExists = false;
            }

            return databaseExists;
        }

        //Method to create new Context
        public class MigrationsContextFactory : IDbContextFactory<Contexts.ComponentTrackingContext>
        {
            public Contexts.ComponentTrackingContext Create()
            {
                return new Contexts.ComponentTrackingContext(new SqlConnection(s_connString));
            }
        }
    }

    /// <summary>
    /// Logs the SQL text of non-query, reader and scalar commands before they execute; the
    /// after-execution hooks do nothing.
    /// </summary>
    public class EFLoggingInterceptor : IDbCommandInterceptor
    {
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
        }

        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            Logger.Log.Debug(SubSystem.ComponentDatabase, "Executing command: {CommandText}", command.CommandText);
        }

        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            Logger.Log.Debug(SubSystem.ComponentDatabase, "Executing command: {CommandText}", command.CommandText);
        }

        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
        }

        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            Logger.Log.Debug(SubSystem.ComponentDatabase, "Executing command: {CommandText}", command.CommandText);

        }
    }
}
