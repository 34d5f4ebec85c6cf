// Stand-in for System.Data.OracleClient, which has no Oracle client or server to reach here: only the
// members that OracleConn and SysLogin call. It hands the work on to MariaDB in sql_mode=ORACLE through
// MySqlConnector: Data Source is read as Easy Connect host[:port]/service (service = database), and each
// statement has its identifiers holding '#' quoted and its :name placeholders turned into @name.
namespace System.Data.OracleClient
{
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Text;
	using MySqlConnector;

	public class OracleConnection
	{
		internal MySqlConnection connection;

		public OracleConnection(string connectionString)
		{
			DbConnectionStringBuilder given = new DbConnectionStringBuilder();
			given.ConnectionString = connectionString;
			string[] source = given["Data Source"].ToString().Split('/');
			string[] host = source[0].Split(':');
			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
			builder.Server = host[0];
			if (host.Length > 1)
			{
				builder.Port = uint.Parse(host[1]);
			}
			if (source.Length > 1)
			{
				builder.Database = source[1];
			}
			builder.UserID = given["uid"].ToString();
			builder.Password = given["password"].ToString();
			connection = new MySqlConnection(builder.ConnectionString);
		}

		public ConnectionState State
		{
			get { return connection.State; }
		}

		public void Open()
		{
			connection.Open();
			new MySqlCommand("SET SESSION sql_mode=ORACLE", connection).ExecuteNonQuery();
		}

		public OracleCommand CreateCommand()
		{
			return new OracleCommand(this);
		}
	}

	public class OracleCommand
	{
		private OracleConnection connection;
		public string CommandText = "";
		public List<DbParameter> Parameters = new List<DbParameter>();

		internal OracleCommand(OracleConnection connection)
		{
			this.connection = connection;
		}

		public int ExecuteNonQuery()
		{
			return ToMySql().ExecuteNonQuery();
		}

		internal MySqlCommand ToMySql()
		{
			MySqlCommand command = new MySqlCommand(Translate(CommandText), connection.connection);
			foreach (DbParameter parm in Parameters)
			{
				command.Parameters.AddWithValue("@" + parm.ParameterName.TrimStart(':'), parm.Value);
			}
			return command;
		}

		private static string Translate(string sql)
		{
			StringBuilder text = new StringBuilder();
			bool literal = false;
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				literal ^= c == '\'';
				bool placeholder = c == ':' && i + 1 < sql.Length && char.IsLetter(sql[i + 1]);
				if (literal || !(char.IsLetter(c) || c == '_' || placeholder))
				{
					text.Append(c);
					continue;
				}
				int start = i;
				while (i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || "_$#".IndexOf(sql[i + 1]) >= 0))
				{
					i++;
				}
				string word = sql.Substring(start, i - start + 1);
				if (placeholder)
				{
					word = "@" + word.Substring(1);
				}
				else if (word.IndexOf('#') >= 0)
				{
					word = "`" + word + "`";
				}
				text.Append(word);
			}
			return text.ToString();
		}
	}

	public class OracleDataAdapter
	{
		private OracleCommand command;

		public OracleDataAdapter(OracleCommand selectCommand)
		{
			command = selectCommand;
		}

		public int Fill(DataSet dataSet)
		{
			return new MySqlDataAdapter(command.ToMySql()).Fill(dataSet);
		}
	}

	public class OracleParameter : DbParameter
	{
		public OracleParameter(string name, object value)
		{
			ParameterName = name;
			Value = value;
		}

		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		public override object Value { get; set; }

		/// <summary>
		/// The body is empty here, whereas the real ResetDbType resets DbType to its default.
		/// </summary>
		public override void ResetDbType()
		{
		}
	}
}
