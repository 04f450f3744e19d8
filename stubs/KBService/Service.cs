// Stand-in for the knowledge-base web service's work: the calls of the client's proxies, on the
// tables KBItem, KBItemContent, KBControl and SysParm of a SQLite file made from schema.sql.
namespace KBService
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Web.Services.Protocols;
	using Mono.Data.Sqlite;

	public class Service
	{
		private readonly string connectionString;

		public Service(string database)
		{
			connectionString = "Data Source=" + database;
			using (StreamReader schema = new StreamReader(typeof(Service).Assembly.GetManifestResourceStream("schema.sql")))
			using (SqliteConnection connection = Open())
				Command(connection, schema.ReadToEnd()).ExecuteNonQuery();
		}

		private SqliteConnection Open()
		{
			SqliteConnection connection = new SqliteConnection(connectionString);
			connection.Open();
			return connection;
		}

		private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
		{
			SqliteCommand command = new SqliteCommand(sql, connection);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			return command;
		}

		/// <summary>
		/// The rows of SELECT * FROM table with the condition appended, in a table of that name.
		/// </summary>
		private DataSet Query(string table, string condition, params object[] values)
		{
			using (SqliteConnection connection = Open())
			using (SqliteDataAdapter adapter = new SqliteDataAdapter(Command(connection, "SELECT * FROM " + table + condition, values)))
			{
				DataSet data = new DataSet();
				adapter.Fill(data, table);
				return data;
			}
		}

		/// <summary>
		/// Writes the added, changed and deleted rows of the table, finding a stored row by the key
		/// column. The table's own ID is left to the database. A changed row that is gone is a
		/// concurrency fault.
		/// </summary>
		private bool Save(DataSet data, string table, string key)
		{
			using (SqliteConnection connection = Open())
			using (SqliteTransaction transaction = connection.BeginTransaction())
			{
				foreach (DataRow row in data.Tables[table].Rows)
				{
					if (row.RowState == DataRowState.Deleted)
					{
						Command(connection, "DELETE FROM " + table + " WHERE " + key + "=@p0", row[key, DataRowVersion.Original]).ExecuteNonQuery();
						continue;
					}
					DataColumn[] columns = row.Table.Columns.Cast<DataColumn>()
						.Where(c => c.ColumnName == key || c.ColumnName != table + "ID").ToArray();
					object[] values = columns.Select(c => row[c]).ToArray();
					if (row.RowState == DataRowState.Added)
					{
						columns = columns.Where(c => row[c] != DBNull.Value).ToArray();
						string names = String.Join(",", columns.Select(c => c.ColumnName));
						string parameters = String.Join(",", columns.Select((c, i) => "@p" + i));
						Command(connection, "INSERT OR REPLACE INTO " + table + " (" + names + ") VALUES (" + parameters + ")",
							columns.Select(c => row[c]).ToArray()).ExecuteNonQuery();
					}
					else if (row.RowState == DataRowState.Modified)
					{
						string assignments = String.Join(",", columns.Select((c, i) => c.ColumnName + "=@p" + i));
						object[] arguments = values.Concat(new[] { row[key, DataRowVersion.Original] }).ToArray();
						if (Command(connection, "UPDATE " + table + " SET " + assignments + " WHERE " + key + "=@p" + values.Length, arguments).ExecuteNonQuery() == 0)
							throw new SoapException(table + " row " + row[key, DataRowVersion.Original] + " is gone", SoapException.ServerFaultCode, "Concurrency");
					}
				}
				transaction.Commit();
				return true;
			}
		}

		public DataSet GetKBControlByKBControlID(string id)
		{
			return Query("KBControl", " WHERE KBControlID=@p0", id);
		}

		public DataSet GetKBControlByCondition(string condition)
		{
			return Query("KBControl", condition);
		}

		public bool SaveKBControl(DataSet kbcontrolData)
		{
			return Save(kbcontrolData, "KBControl", "ControlName");
		}

		public string NextKBItemID()
		{
			return Guid.NewGuid().ToString("N");
		}

		public DataSet GetKBItemByKBItemID(string id)
		{
			return Query("KBItem", " WHERE KBItemID=@p0", id);
		}

		public DataSet GetKBItemByCondition(string condition)
		{
			return Query("KBItem", condition);
		}

		public bool SaveKBItem(DataSet kbitemData)
		{
			return Save(kbitemData, "KBItem", "KBItemID");
		}

		public DataSet GetKBItemContentByKBItemContentID(string id)
		{
			return Query("KBItemContent", " WHERE KBItemContentID=@p0", id);
		}

		public DataSet GetKBItemContentByCondition(string condition)
		{
			return Query("KBItemContent", condition);
		}

		public bool SaveKBItemContent(DataSet kbitemcontentData)
		{
			return Save(kbitemcontentData, "KBItemContent", "KBItemID");
		}

		public string GetSysParmValueBySysParmID(string sysParmID)
		{
			using (SqliteConnection connection = Open())
				return Command(connection, "SELECT SysParmValue FROM SysParm WHERE SysParmID=@p0", sysParmID).ExecuteScalar() as string;
		}

		public void ReportException(string text)
		{
			using (SqliteConnection connection = Open())
				Command(connection, "INSERT INTO ExceptionReport (ReportTime, Report) VALUES (@p0, @p1)", DateTime.Now.ToString("s"), text).ExecuteNonQuery();
		}
	}
}
