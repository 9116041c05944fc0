#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;

namespace Layui.Core.Common.CommonBase
{
	/// <summary>
	/// SQLite数据库操作帮助类 - 简化的SQLite操作接口
	/// <para>功能特点：</para>
	/// <para>1. 自动管理数据库连接和资源释放</para>
	/// <para>2. 提供查询、增删改、事务等常用操作</para>
	/// <para>3. 参数化查询防止SQL注入</para>
	/// <para>4. 线程安全的数据库操作</para>
	/// <para>5. 完整的异常处理和日志记录</para>
	/// <para>6. 支持异步操作</para>
	/// <para>7. 自动数据库创建</para>
	/// <para>使用示例：</para>
	/// <code>
	/// var db = new SQLiteHelper("Data/app.db", true);
	/// var result = db.ExecuteQuery("SELECT * FROM QC_Task WHERE id = @id", 
	///     new SQLiteParameter("@id", taskId));
	/// db.ExecuteNonQuery("UPDATE QC_Task SET state = @state WHERE id = @id",
	///     new SQLiteParameter("@state", "execution"), 
	///     new SQLiteParameter("@id", taskId));
	/// </code>
	/// </summary>
	public class SQLiteHelper : IDisposable
	{
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SQLiteHelper));

        /// <summary>
        /// One connection is shared by every call. The methods serialize on _lockObject so that
        /// commands from the async wrappers never run on it at the same time.
        /// </summary>
        private SQLiteConnection _connection;
		private readonly string _connectionString;
		private bool _disposed = false;
		private readonly object _lockObject = new object();

		#region 构造函数

		/// <summary>
		/// 构造函数 - 使用连接字符串
		/// </summary>
		/// <param name="connectionString">SQLite连接字符串</param>
		public SQLiteHelper(string connectionString)
		{
			// Whitespace-only strings are rejected here as well as null and empty ones.
			if (string.IsNullOrWhiteSpace(connectionString))
				throw new ArgumentException("连接字符串不能为空", nameof(connectionString));

			_connectionString = connectionString;
			InitializeConnection();
		}

		/// <summary>
		/// 构造函数 - 使用数据库文件路径
		/// </summary>
		/// <param name="databasePath">数据库文件路径</param>
		/// <param name="createIfNotExists">如果文件不存在是否创建</param>
		public SQLiteHelper(string databasePath, bool createIfNotExists = true)
		{
			if (string.IsNullOrWhiteSpace(databasePath))
				throw new ArgumentException("数据库路径不能为空", nameof(databasePath));

			// 如果文件不存在且需要创建
			if (createIfNotExists && !File.Exists(databasePath))
			{
				// A bare file name has an empty directory part, so nothing is created for it.
				string directory = Path.GetDirectoryName(databasePath);
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				// 创建空的SQLite数据库文件
				SQLiteConnection.CreateFile(databasePath);
				Logger.Info($"创建新的SQLite数据库文件: {databasePath}");
			}

			// DefaultTimeout is in seconds. WAL lets readers continue while a write commits.
			var builder = new SQLiteConnectionStringBuilder
			{
				DataSource = databasePath,
				Version = 3,
				Pooling = true,
				JournalMode = SQLiteJournalModeEnum.Wal, // 使用WAL模式提高并发性能
				DefaultTimeout = 30
			};

			_connectionString = builder.ConnectionString;
			InitializeConnection();
		}

		/// <summary>
		/// 析构函数
		/// </summary>
		~SQLiteHelper()
		{
			// The finalizer passes false so it never touches _connection, which may already be
			// finalized.
			Dispose(false);
		}
		#endregion

		#region 连接管理

		/// <summary>
		/// 初始化数据库连接
		/// </summary>
		private void InitializeConnection()
		{
			try
			{
				// A failure is only logged and leaves the connection unopened. The next
				// EnsureConnection sees a state other than Open and tries again.
				_connection = new SQLiteConnection(_connectionString);
				_connection.Open();
				Logger.Debug("SQLite数据库连接已建立");
			}
			catch (Exception ex)
			{
				Logger.Error("初始化SQLite连接失败", ex);
			}
		}

		/// <summary>
		/// 确保连接可用
		/// </summary>
		private void EnsureConnection()
		{
			if (_disposed)
				throw new ObjectDisposedException(nameof(SQLiteHelper));

			// A null connection also counts as not open.
			if (_connection?.State != ConnectionState.Open)
			{
				_connection?.Close();
				InitializeConnection();
			}
		}

		/// <summary>
		/// 关闭数据库连接
		/// </summary>
		public void CloseConnection()
		{
			try
			{
				_connection?.Close();
                Logger.Debug("SQLite数据库连接已关闭");
            }
			catch (Exception ex)
			{
                Logger.Error("关闭SQLite连接时发生错误", ex);
			}
		}
		#endregion

		#region 查询操作

		/// <summary>
		/// 执行查询返回DataTable
		/// </summary>
		/// <param name="sql">SQL语句</param>
		/// <param name="parameters">参数</param>
		/// <returns>查询结果DataTable</returns>
		public DataTable ExecuteQuery(string sql, params SQLiteParameter[] parameters)
		{
			if (string.IsNullOrWhiteSpace(sql))
				throw new ArgumentException("SQL语句不能为空", nameof(sql));

			lock (_lockObject)
			{
				try
				{
					EnsureConnection();

					using var command = new SQLiteCommand(sql, _connection);
					// The params array is null only when a caller passes null explicitly.
					if (parameters != null)
					{
						command.Parameters.AddRange(parameters);
					}

					using var adapter = new SQLiteDataAdapter(command);
					var dataTable = new DataTable();
					// Fill loads the whole result set into memory.
					adapter.Fill(dataTable);

					Logger.Debug($"执行查询成功，返回{dataTable.Rows.Count}行数据");
					return dataTable;
				}
				catch (Exception ex)
				{
					Logger.Error($"执行查询失败: {sql}", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// 执行查询返回DataTable(简化版本)
		/// </summary>
		/// <param name="queryString">SQL查询语句</param>
		/// <returns>查询结果DataTable</returns>
		public DataTable ExecuteQueryTable(string queryString)
		{
			return ExecuteQuery(queryString);
		}

		/// <summary>
		/// 执行查询返回标量值
		/// </summary>
		/// <param name="sql">SQL语句</param>
		/// <param name="parameters">参数</param>
		/// <returns>查询结果标量值</returns>
		public object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
		{
			if (string.IsNullOrWhiteSpace(sql))
				throw new ArgumentException("SQL语句不能为空", nameof(sql));

			lock (_lockObject)
			{
				try
				{
					EnsureConnection();

					using var command = new SQLiteCommand(sql, _connection);
					if (parameters != null)
					{
						command.Parameters.AddRange(parameters);
					}

					var result = command.ExecuteScalar();
                    Logger.Debug("执行标量查询成功");
                    return result;
				}
				catch (Exception ex)
				{
                    Logger.Error($"执行标量查询失败: {sql}", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// 执行查询返回SQLiteDataReader(需要手动释放)
		/// </summary>
		/// <param name="sql">SQL语句</param>
		/// <param name="parameters">参数</param>
		/// <returns>SQLiteDataReader</returns>
		public SQLiteDataReader ExecuteReader(string sql, params SQLiteParameter[] parameters)
		{
			if (string.IsNullOrWhiteSpace(sql))
				throw new ArgumentException("SQL语句不能为空", nameof(sql));

			lock (_lockObject)
			{
				try
				{
					EnsureConnection();

					// Disposing the command while its reader is open hands the command over to the
					// reader, which disposes it when the caller disposes the reader. Rows read after
					// return are outside the lock; GetTableNames holds it while it reads.
					using var command = new SQLiteCommand(sql, _connection);
					if (parameters != null)
					{
						command.Parameters.AddRange(parameters);
					}

					var reader = command.ExecuteReader();
                    Logger.Debug("执行Reader查询成功");
                    return reader;
				}
				catch (Exception ex)
				{
                    Logger.Error($"执行Reader查询失败: {sql}", ex);
					throw;
				}
			}
		}
		#endregion

		#region 增删改操作

		/// <summary>
		/// 执行非查询操作(INSERT, UPDATE, DELETE)
		/// </summary>
		/// <param name="sql">SQL语句</param>
		/// <param name="parameters">参数</param>
		/// <returns>受影响的行数</returns>
		public int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
		{
			if (string.IsNullOrWhiteSpace(sql))
				throw new ArgumentException("SQL语句不能为空", nameof(sql));

			lock (_lockObject)
			{
				try
				{
					EnsureConnection();

					using var command = new SQLiteCommand(sql, _connection);
					if (parameters != null)
					{
						command.Parameters.AddRange(parameters);
					}

					var result = command.ExecuteNonQuery();
                    Logger.Debug($"执行非查询操作成功，影响{result}行");
                    return result;
				}
				catch (Exception ex)
				{
                    Logger.Error($"执行非查询操作失败: {sql}", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// 执行事务操作
		/// </summary>
		/// <param name="operations">事务操作列表</param>
		/// <returns>是否成功</returns>
		public bool ExecuteTransaction(List<(string sql, SQLiteParameter[] parameters)> operations)
		{
			// A null or empty list counts as success, and no transaction is opened.
			if (operations == null || operations.Count == 0)
				return true;

			lock (_lockObject)
			{
				SQLiteTransaction transaction = null;
				try
				{
					EnsureConnection();
					// Every statement shares this transaction, so one failure undoes all the
					// earlier ones.
					transaction = _connection.BeginTransaction();

					foreach (var (sql, parameters) in operations)
					{
						using var command = new SQLiteCommand(sql, _connection, transaction);
						if (parameters != null)
						{
							command.Parameters.AddRange(parameters);
						}
						command.ExecuteNonQuery();
					}

					transaction.Commit();
                    Logger.Debug($"事务执行成功，完成{operations.Count}个操作");
                    return true;
				}
				catch (Exception ex)
				{
					// The transaction is null when opening the connection or beginning the
					// transaction threw. Failures return false instead of rethrowing, so the
					// exception reaches only the log.
					transaction?.Rollback();
                    Logger.Error("事务执行失败，已回滚", ex);
					return false;
				}
				finally
				{
					transaction?.Dispose();
				}
			}
		}

		/// <summary>
		/// 执行事务操作(使用委托)
		/// </summary>
		/// <param name="action">事务操作委托</param>
		/// <returns>是否成功</returns>
		public bool ExecuteTransaction(Action<SQLiteConnection, SQLiteTransaction> action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			lock (_lockObject)
			{
				SQLiteTransaction transaction = null;
				try
				{
					EnsureConnection();
					transaction = _connection.BeginTransaction();

					// The action must attach the given transaction to its own commands. Anything
					// it throws causes a rollback.
					action(_connection, transaction);

					transaction.Commit();
                    Logger.Debug("事务操作执行成功");
                    return true;
				}
				catch (Exception ex)
				{
					transaction?.Rollback();
                    Logger.Error("事务操作执行失败，已回滚", ex);
					return false;
				}
				finally
				{
					transaction?.Dispose();
				}
			}
		}
		#endregion

		#region 异步操作

		/// <summary>
		/// 异步执行查询返回DataTable
		/// </summary>
		public async Task<DataTable> ExecuteQueryAsync(string sql, params SQLiteParameter[] parameters)
		{
			// The blocking call runs on a pool thread, and the lock still orders it with the
			// synchronous calls.
			return await Task.Run(() => ExecuteQuery(sql, parameters));
		}

		/// <summary>
		/// 异步执行非查询操作
		/// </summary>
		public async Task<int> ExecuteNonQueryAsync(string sql, params SQLiteParameter[] parameters)
		{
			return await Task.Run(() => ExecuteNonQuery(sql, parameters));
		}
		#endregion

		#region 辅助方法

		/// <summary>
		/// 检查表是否存在
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>表是否存在</returns>
		public bool TableExists(string tableName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
				return false;

			string sql = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@tableName";
			var result = ExecuteScalar(sql, new SQLiteParameter("@tableName", tableName));
			// The table name is bound as a parameter and compared exactly.
			return Convert.ToInt32(result) > 0;
		}

		/// <summary>
		/// 获取表的行数
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>行数</returns>
		public long GetTableRowCount(string tableName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
				return 0;

			// A table name cannot be a parameter, so it is bracket-quoted with any ']' doubled:
			// "a]b" becomes "[a]]b]".
			string sql = $"SELECT COUNT(*) FROM [{tableName.Replace("]", "]]")}]";
			var result = ExecuteScalar(sql);
			return Convert.ToInt64(result);
		}

		/// <summary>
		/// 获取数据库中所有表名
		/// </summary>
		/// <returns>表名列表</returns>
		public List<string> GetTableNames()
		{
			List<string> tableNames = new List<string>();
			string sql = "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name";

			// The reader is disposed before returning so the connection is free for the next
			// command; the lock is held until then.
			lock (_lockObject)
			using (var reader = ExecuteReader(sql))
			{
				while (reader.Read())
				{
					tableNames.Add(reader.GetString(0));
				}
			}

			return tableNames;
		}

		/// <summary>
		/// 创建SQLiteParameter的便捷方法
		/// </summary>
		/// <param name="name">参数名</param>
		/// <param name="value">参数值</param>
		/// <returns>SQLiteParameter</returns>
		public static SQLiteParameter CreateParameter(string name, object value)
		{
			// Null is mapped to DBNull so the parameter binds SQL NULL.
			return new SQLiteParameter(name, value ?? DBNull.Value);
		}

		/// <summary>
		/// 批量创建参数
		/// </summary>
		/// <param name="parameters">参数名值对</param>
		/// <returns>SQLiteParameter数组</returns>
		public static SQLiteParameter[] CreateParameters(Dictionary<string, object> parameters)
		{
			// Returns an empty array rather than null so the result can be passed straight as
			// params.
			if (parameters == null || parameters.Count == 0)
				return new SQLiteParameter[0];

			var result = new SQLiteParameter[parameters.Count];
			int index = 0;
			foreach (var kvp in parameters)
			{
				result[index++] = CreateParameter(kvp.Key, kvp.Value);
			}
			return result;
		}

        public DataTable GetSql(string sql) => ExecuteQuery(sql);



        #endregion
        #region IDisposable实现

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// 释放资源的具体实现
		/// </summary>
		/// <param name="disposing">是否正在释放托管资源</param>
		protected virtual void Dispose(bool disposing)
		{
			// _disposed is set on both paths, so any later call throws ObjectDisposedException.
			if (!_disposed)
			{
				if (disposing)
				{
					// 释放托管资源
					try
					{
						_connection?.Close();
						_connection?.Dispose();
                        Logger.Debug("SQLiteHelper资源已释放");
                    }
					catch (Exception ex)
					{
                        Logger.Error("释放SQLiteHelper资源时发生错误", ex);
					}
				}
				_disposed = true;
			}
		}
		#endregion
	}
}
