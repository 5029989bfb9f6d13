/*
 * Keeps a SQLite table, OnlineFile, that links a provider's file (its file ID, provider ID and
 * update token) to a local copy on disk, along with that copy's creation and modification times.
 * Each method opens its own DBCache in a using block and runs parameterized SQL, and the readers
 * turn result rows into OnlineFileInfo objects through BuildFileInfo. AddFile first removes any
 * row for the same full local path and then inserts a new one. FailSafeAsyncAddFile runs AddFile
 * in the background with retries and logs a failure instead of throwing it. Readers can look up by
 * ID, by exact provider version, or by local path prefix, paging by ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using System.Runtime.CompilerServices;
using System.Text;

namespace SolvaTra.Common.SolvaTraCache
{
    public static class OnlineFilesDbHandler
    {
        /// <summary>
        /// Only the first matching row is read; null is returned when no row has this ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OnlineFileInfo GetFile(int id)
        {
            using (var dbCache = new DBCache())
            {
                var sql = "SELECT * FROM OnlineFile WHERE ID = @ID";
                var args = new Dictionary<string, object>() { { "@ID", id } };

                using (var dataResult = dbCache.Select(sql, args))
                {
                    if (dataResult.Rows.Count > 0)
                    {
                        return BuildFileInfo(dataResult.Rows[0]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// All three columns must match, so a row stored under a different update token is not
        /// returned. An empty array comes back when nothing matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OnlineFileInfo[] GetFiles(SolvaTraFileMetadata fileMetadata)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");

            using (var dbCache = new DBCache())
            {
                var sql = "SELECT * FROM OnlineFile WHERE ProviderFileID = @FileID and ProviderID = @ProviderID and UpdateToken = @UpdateToken";
                var args = new Dictionary<string, object>()
                           {
                               {"@FileID", fileMetadata.UniqueId},
                               {"@ProviderID", fileMetadata.Provider.UniqueId},
                               {"@UpdateToken", fileMetadata.UpdateToken}
                           };
                using (var dataResult = dbCache.Select(sql, args))
                {
                    var result = new List<OnlineFileInfo>();
                    foreach (DataRow row in dataResult.Rows)
                    {
                        result.Add(BuildFileInfo(row));
                    }
                    return result.ToArray();
                }
            }
        }

        /// <summary>
        /// The cast to string picks the path overload over the metadata overload; with a null path
        /// and the default afterId, no WHERE clause is added and every row is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OnlineFileInfo[] GetFiles()
        {
            return GetFiles((string)null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OnlineFileInfo[] GetFiles(string localRootPath, int afterId = -1)
        {
            using (var dbCache = new DBCache())
            {
                var args = new Dictionary<string, object>();

                var sqlBuilder = new StringBuilder("SELECT * FROM OnlineFile");
                if (!String.IsNullOrEmpty(localRootPath))
                {
                    sqlBuilder.AppendFormat(" {0} LocalFilePath LIKE @localRootPath ", "WHERE");
                    // The trailing % makes LIKE match every path that starts with the root; any %
                    // or _ inside the root is also read by LIKE as a wildcard.
                    args.Add("@localRootPath", String.Format("{0}%", localRootPath));
                }

                if (afterId > 0)
                {
                    // A non-empty args dictionary means the path condition was already appended,
                    // so AND is used instead of a second WHERE.
                    sqlBuilder.AppendFormat(" {0} ID > @afterId", args.Count > 0 ? "AND" : "WHERE");
                    args.Add("@afterId", afterId);
                }

                using (var dataResult = dbCache.Select(sqlBuilder.ToString(), args))
                {
                    var result = new List<OnlineFileInfo>();
                    foreach (DataRow row in dataResult.Rows)
                    {
                        result.Add(BuildFileInfo(row));
                    }
                    return result.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns at once without waiting for the work. AddFile is passed to
        /// RetryHandler.RetryAction with a count of 3, and the completion callback logs any
        /// non-null exception as a warning with the file's identifiers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FailSafeAsyncAddFile(SolvaTraFileMetadata fileMetadata, string localFilePath)
        {
            AsyncRunner.RunAsync(() =>
                                 {
                                     RetryHandler.RetryAction(() =>
                                                              {
                                                                  AddFile(fileMetadata, localFilePath);
                                                              },
                                                              3);
                                 },
                                 ex =>
                                 {
                                     if (ex != null)
                                     {
                                         LoggerManager.Logger.Warn("Exception thrown while adding file to db {0} {1} {2} {3}",
                                                                   fileMetadata.UniqueId,
                                                                   fileMetadata.UpdateToken,
                                                                   localFilePath,
                                                                   ex);
                                     }
                                 });
        }

        /// <summary>
        /// Returns -1 if nothing exists at localFilePath. Otherwise it returns the value of
        /// last_insert_rowid after the insert.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int AddFile(SolvaTraFileMetadata fileMetadata, string localFilePath)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
            ArgChecker.AssertArgNotNullOrEmpty(localFilePath, "localFilePath");

            if (!File.Exists(localFilePath))
            {
                return -1;
            }

            var fileInfo = new FileInfo(localFilePath);
            // In SQLite, last_insert_rowid is tracked per connection. The delete, the insert and
            // the scalar query therefore all go through this single DBCache, which is set to the
            // global connection.
            using (var dbCache = new DBCache { UseGlobalConnection = true })
            {
                // Deleting by full path first keeps one row per local file. FullName turns a
                // relative path into an absolute one, so the same file given in two forms still
                // matches.
                var deleteSql = @"DELETE FROM OnlineFile WHERE LocalFilePath = @FilePath;";
                var deleteArgs = new Dictionary<string, object>()
                                 {
                                     {"@FilePath", fileInfo.FullName}
                                 };
                dbCache.NonQuery(deleteSql, deleteArgs);

                // With OR IGNORE, an insert that breaks a table constraint is skipped without an
                // error. In that case last_insert_rowid still reports the rowid of the last
                // successful insert on the connection.
                var sql =
                    @"INSERT OR ignore INTO OnlineFile (ProviderFileID, ProviderID, UpdateToken, LocalFilePath, LocalFileCreationTime, LocalFileModificationTime) VALUES (@FileID, @ProviderID, @UpdateToken, @FilePath, @CreationTime, @ModificationTime);";
                var args = new Dictionary<string, object>()
                           {
                               {"@FileID", fileMetadata.UniqueId},
                               {"@ProviderID", fileMetadata.Provider.UniqueId},
                               {"@UpdateToken", fileMetadata.UpdateToken},
                               {"@FilePath", fileInfo.FullName},
                               {"@CreationTime", fileInfo.CreationTime},
                               {"@ModificationTime", fileInfo.LastWriteTime}
                           };
                dbCache.NonQuery(sql, args);
                return Convert.ToInt32(dbCache.Scalar("Select last_insert_rowid();", null));
            }
        }

        /// <summary>
        /// Only the database row with fileInfo.Id is deleted; the file on disk is not touched here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveFile(OnlineFileInfo fileInfo)
        {
            ArgChecker.AssertArgNotNull(fileInfo, "fileInfo");

            using (var dbCache = new DBCache())
            {
                var sql = @"DELETE FROM OnlineFile WHERE ID = @ID";
                var args = new Dictionary<string, object> { { "@ID", fileInfo.Id } };
                dbCache.NonQuery(sql, args);
            }
        }

        /// <summary>
        /// String columns are read with "as string", so a DBNull value becomes null. The two date
        /// columns are cast directly and throw InvalidCastException when they hold DBNull. ID goes
        /// through Convert.ToInt32 because System.Data.SQLite returns integer columns as Int64.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static OnlineFileInfo BuildFileInfo(DataRow row)
        {
            var fileInfo = new OnlineFileInfo(Convert.ToInt32(row["ID"]))
                          {
                              FileId = row["ProviderFileID"] as string,
                              ServiceProviderId = row["ProviderID"] as string,
                              FileUpdateToken = row["UpdateToken"] as string,
                              LocalFilePath = row["LocalFilePath"] as string,
                              LocalFileCreationTime = (DateTime)row["LocalFileCreationTime"],
                              LocalFileModificationTime = (DateTime)row["LocalFileModificationTime"]
                          };
            return fileInfo;
        }

        /// <summary>
        /// Holds one OnlineFile row. Id can be set only through the constructor, while the other
        /// properties are filled in by BuildFileInfo's object initializer.
        /// </summary>
        public class OnlineFileInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public OnlineFileInfo(int id)
            {
                this.Id = id;
            }

            public int Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

            public string FileId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public string ServiceProviderId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public string FileUpdateToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public string LocalFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public DateTime LocalFileCreationTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public DateTime LocalFileModificationTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        }
    }
}
