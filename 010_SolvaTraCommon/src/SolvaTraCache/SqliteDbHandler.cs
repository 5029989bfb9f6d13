/*
 * Runs SQL against one SQLite file: Select fills a DataTable, NonQuery returns the affected row
 * count and Scalar returns one value. Each goes through ConnectCallFunction, which opens a fresh
 * connection per call or reuses one shared connection until Dispose. The constructor first seeds
 * the database file, calling DbPath and GetDbResourceStream before any derived constructor body
 * runs, so those overrides must not rely on state set there. Timeout and parameters are applied
 * the same way to every command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Log;

namespace SolvaTra.Common.SolvaTraCache {

    /// <summary>
    /// sqlite3 连接操作类
    /// </summary>
    public abstract class SqliteDbHandler : IDisposable {
        #region 变量
        /// <summary>
        /// 全局连接
        /// </summary>
        private SQLiteConnection? _globalDbFileConnection;

        /// <summary>
        /// 是否使用全局连接
        /// </summary>
        private bool _useGlobalConnection;
        /// <summary>
        /// Null leaves each command at the provider's default timeout.
        /// </summary>
        private int? _commandTimeout;
        #endregion

        #region SqliteDbHandler 重写方法

        /// <summary>
        /// 执行 SQL 语句
        /// </summary>
        /// <param name="sql">要执行的 SQL 语句</param>
        /// <param name="parameters">要在 SQL 语句上执行的参数</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable Select(string sql, Dictionary<string, object>? parameters = null) {
            // The DataTable is filled inside the callback, so all rows are read before a per-call
            // connection is closed.
            return this.ConnectCallFunction(con => {
                using SQLiteCommand cmd = new SQLiteCommand(sql, con);
                if (this.CommandTimeOut != null) {
                    cmd.CommandTimeout = this.CommandTimeOut.Value;
                }
                // Parameter names come from the dictionary keys and must match the placeholders in
                // sql.
                AddParameter(cmd, parameters);
                using SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            });
        }
        /// <summary>
        /// 执行 SQL 语句
        /// </summary>
        /// <param name="sql">要执行的 SQL 语句</param>
        /// <param name="parameters">要在 SQL 语句上执行的参数</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int NonQuery(string sql, Dictionary<string, object>? parameters = null) {
            return this.ConnectCallFunction(con => {
                using SQLiteCommand cmd = new SQLiteCommand(sql, con);
                if (this.CommandTimeOut != null) {
                    cmd.CommandTimeout = this.CommandTimeOut.Value;
                }
                AddParameter(cmd, parameters);
                return cmd.ExecuteNonQuery();
            });
        }
        /// <summary>
        /// 执行 SQL 语句
        /// </summary>
        /// <param name="sql">要执行的 SQL 语句</param>
        /// <param name="parameters">要在 SQL 语句上执行的参数</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Scalar(string sql, Dictionary<string, object>? parameters = null) {
            return this.ConnectCallFunction(con => {
                using SQLiteCommand cmd = new SQLiteCommand(sql, con);
                if (this.CommandTimeOut != null) {
                    cmd.CommandTimeout = this.CommandTimeOut.Value;
                }
                AddParameter(cmd, parameters);
                // Gives the first column of the first row, or null when the query yields no rows.
                return cmd.ExecuteScalar();
            });
        }

        #endregion

        #region SqliteDbHandler 公共方法

        /// <summary>
        /// 添加参数到命令中
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="parameters"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddParameter(SQLiteCommand cmd, Dictionary<string, object>? parameters) {
            // A null or empty dictionary leaves the command without parameters.
            if (parameters != null) {
                foreach (var item in parameters) {
                    cmd.Parameters.AddWithValue(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Creates the target folder if needed and writes the embedded database there only when no
        /// file exists yet, so an existing database and its changes are kept across runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CopySqliteFile() {
            string file = this.DbPath;

            string? dir = Path.GetDirectoryName(file);

            // 创建目录
            if (dir != null && !Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }

            if (!File.Exists(file)) {
                using Stream assemblyStream = this.GetDbResourceStream();
                // A null stream skips the copy without raising an error.
                if (assemblyStream != null) {
                    // Rewinding and reading Length need a seekable stream, and the whole resource
                    // is read into memory as one array.
                    assemblyStream.Position = 0;
                    using BinaryReader readEmbeded = new BinaryReader(assemblyStream);
                    byte[] list = readEmbeded.ReadBytes((int)assemblyStream.Length);
                    File.WriteAllBytes(file, list);
                }
            }
        }

        /// <summary>
        /// Runs func on an open connection and returns its result; the mode is read on each call,
        /// so switching UseGlobalConnection takes effect on the next query.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private T ConnectCallFunction<T>(Func<SQLiteConnection, T> func) {
            if (this.UseGlobalConnection) { // 使用全局连接
                // The shared connection is created and opened on first use and reused afterwards;
                // it stays open until Dispose, even if UseGlobalConnection is later turned off.
                if (this._globalDbFileConnection == null) {
                    this._globalDbFileConnection = new SQLiteConnection(this.ConnectionString);
                    this._globalDbFileConnection.Open();
                }
                return func.Invoke(this._globalDbFileConnection);
            } else {
                using SQLiteConnection con = new SQLiteConnection(this.ConnectionString);
                // In per-call mode each call gets its own connection, which the using statement
                // disposes after the finally block.
                con.Open();
                try {
                    return func.Invoke(con);
                } finally {
                    // A failure while closing is logged and swallowed, so it neither hides func's
                    // result nor replaces an exception thrown by func.
                    try {
                        con.Close();
                    } catch (Exception ex) {
                        LoggerManager.Logger.Error("连接关闭开失败", new object[] { ex });
                    }
                }
            }
        }
        #endregion

        #region SqliteDbHandler 抽象方法
        /// <summary>
        /// Sqlite3 地址
        /// </summary>
        protected abstract string DbPath { get; }
        /// <summary>
        /// 返回 Sqlite3 连接字符串
        /// </summary>
        protected abstract string ConnectionString { get; }

        /// <summary>
        /// 获取数据库文件流
        /// </summary>
        /// <returns></returns>
        protected abstract Stream GetDbResourceStream();

        #endregion

        #region dispose 释放相关代码

        /// <summary>
        /// 在最开始读取
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SqliteDbHandler() {
            // Copying first means the file exists before the first query opens it.
            this.CopySqliteFile();
            this.UseGlobalConnection = false;   // 默认单独连接
        }

        /// <summary>
        /// 是否使用全局连接
        /// </summary>
        public bool UseGlobalConnection {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._useGlobalConnection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this._useGlobalConnection = value;
        }

        /// <summary>
        /// 获取或设置执行命令的超时时间。null 表示使用默认值
        /// </summary>
        public int? CommandTimeOut {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._commandTimeout;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this._commandTimeout = value;
        }

        /// <summary>
        /// State of the shared connection; Closed while none is open.
        /// </summary>
        public ConnectionState ConnectionState => this._globalDbFileConnection?.State ?? ConnectionState.Closed;
        #endregion

        /// <summary>
        /// 变量释放
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() {
            // Only the shared connection needs closing here, since per-call connections are
            // already disposed; clearing the field lets a later call open a new one.
            if (this._globalDbFileConnection != null) {
                this._globalDbFileConnection.Close();
                this._globalDbFileConnection = null;
            }
        }
    }
}
