/*
 * Points the SQLite handler at a database file under the application data folder and names the
 * embedded resource that the base constructor copies there when that file is missing.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.SolvaTraCache {
    public class DBCache : SqliteDbHandler {
        /// <summary>
        /// Sqlite3 地址
        /// </summary>
        protected override string DbPath => Path.Combine(CommonUtilities.AppDataPath, "SSOdsup.db");
        /// <summary>
        /// 返回 Sqlite3 连接字符串
        /// </summary>
        protected override string ConnectionString => string.Format("Data Source= {0};Version=3;", this.DbPath);

        /// <summary>
        /// 获取数据库文件流
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Stream GetDbResourceStream() {
            // Returns null when no resource has this name, and the base class then skips the copy.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SolvaTra.Common.Resources.SSOdsup.db");
        }

        /// <summary>
        /// 这一步会把数据库文件复制到 DbPath 中
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DBCache() {
        }
    }
}
