/*
 * Holds one process-wide connection and one command in static fields. ConnectionString must be set
 * and OpenConnection called before either execute method, because the shared command is null until
 * then. Each execute call overwrites that command's text and parameters, so calls must not
 * overlap.
 */
namespace Start.Common.SysLogin
{
	using System.Data;
	using System.Data.Common;
	using System.Data.OracleClient;

	/// <summary>
	/// 数据库访问：Login、LoginSys、CheckUser 共用的连接与命令。
	/// </summary>
	public class OracleConn
	{
		public static OracleConnection connection;
		public static OracleCommand command;
		public static string ConnectionString = "";

		public static void OpenConnection()
		{
			connection = new OracleConnection(ConnectionString);
			connection.Open();
			command = connection.CreateCommand();
		}

		public static DataSet ExecuteDataSet(string sql)
		{
			return ExecuteDataSet(sql, new DbParameter[0]);
		}

		public static DataSet ExecuteDataSet(string sql, DbParameter[] parms)
		{
			command.CommandText = sql;
			// Clearing first stops parameters from an earlier call carrying over.
			command.Parameters.Clear();
			command.Parameters.AddRange(parms);
			DataSet dataset = new DataSet();
			new OracleDataAdapter(command).Fill(dataset);
			return dataset;
		}

		public static int ExecuteNoneQuery(string sql)
		{
			command.CommandText = sql;
			command.Parameters.Clear();
			return command.ExecuteNonQuery();
		}
	}
}
