/*
 * Logs in through SysLogin.LoginSys against the sample database and reads rows back over
 * OracleConn's shared static connection. The private LoginSys helper passes a new null connection
 * and command on each call. The first test instead keeps its own pair, showing that a second login
 * reuses the same connection without adding a session row.
 */
namespace Start.Common.SysLogin.Tests
{
	using System;
	using System.Data.OracleClient;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using Xunit;

	/// <summary>
	/// Against the Oracle stand-in (stubs/oracle-db) with db/sample.sql; one class, since OracleConn is static.
	/// </summary>
	public class LoginTests
	{
		private const string DataSource = "127.0.0.1/sd_hospital";

		private static int LoginSys(string user, string passWord, string systemCode, ref string userType)
		{
			OracleConnection connection = null;
			OracleCommand command = null;
			return SysLogin.LoginSys(ref connection, ref command, user, passWord, systemCode, "test", ref userType, DataSource);
		}

		/// <summary>
		/// The where text is pasted into the SQL, and OracleConn must already be open from a
		/// LoginSys call made earlier in the same test.
		/// </summary>
		private static int CountSessions(string where)
		{
			return Convert.ToInt32(OracleConn.ExecuteDataSet("select count(*) from XT_XTLJ00 where " + where).Tables[0].Rows[0][0]);
		}

		[Fact]
		public void LoginSysLogsSessionInThenChecksAnotherUserOnSameConnection()
		{
			OracleConnection connection = null;
			OracleCommand command = null;
			string userType = "";
			// The lower-case user name must still give id 1001.
			Assert.Equal(1001, SysLogin.LoginSys(ref connection, ref command, "zhangsan", "pass1001", "HIS", "test", ref userType, DataSource));
			Assert.Equal("0", userType);
			Assert.Equal(System.Data.ConnectionState.Open, connection.State);
			// Exactly one XT_XTLJ00 row must match this database session, and no row's BZ0000 may
			// end with the password hash.
			Assert.Equal(1, CountSessions("SID000 = userenv('SESSIONID')"));
			Assert.Equal(0, CountSessions("BZ0000 like '%" + SysLogin.EnPassWord(0, "pass1001") + "'"));
			int sessions = CountSessions("1 = 1");
			// A second login for another user on the same connection must leave the row count
			// unchanged.
			Assert.Equal(1003, SysLogin.LoginSys(ref connection, ref command, "WANGWU", "pass1003", "HIS", "test", ref userType, DataSource));
			Assert.Equal(sessions, CountSessions("1 = 1"));
			// The ref connection must be the very object that OracleConn holds.
			Assert.Same(connection, OracleConn.connection);
		}

		[Fact]
		public void SuperSignatureGroupAndLegacyPasswordsGiveTheirUserTypes()
		{
			string userType = "";
			// Super, signature and OLD-system passwords must give the user types "2", "1" and "0".
			Assert.Equal(1002, LoginSys("LISI", "super1002", "HIS", ref userType));
			Assert.Equal("2", userType);
			Assert.Equal(1003, LoginSys("WANGWU", "sign1003", "HIS", ref userType));
			Assert.Equal("1", userType);
			Assert.Equal(1001, LoginSys("ZHANGSAN", "old1001", "OLD", ref userType));
			Assert.Equal("0", userType);
			Assert.Equal(1004, LoginSys("ZHAOLIU", "sign1004", "HIS", ref userType));
			Assert.Equal("1", userType);
		}

		[Theory]
		[InlineData("ZHANGSAN", "wrong", "HIS", "输入密码错误!")]
		[InlineData("NOBODY", "pass1001", "HIS", "用户名错误!")]
		[InlineData("ZHANGSAN", "pass1001", "NONE", "打开表医院系统失败!")]
		[InlineData("ZHANGSAN", "pass1001", "CARD", "登陆类型错误!")]
		[InlineData("ZHANGSAN", "", "OLD", "输入密码错误!")]
		[InlineData("LISI", "anything", "OLD", "输入密码错误!")]
		public void LoginSysRefuses(string user, string passWord, string systemCode, string message)
		{
			// Each row expects a plain Exception with that exact text; for example, system code
			// NONE fails to open the hospital system table, and CARD gives a login-type error.
			string userType = "";
			Exception error = Assert.Throws<Exception>(() => LoginSys(user, passWord, systemCode, ref userType));
			Assert.Equal(message, error.Message);
		}

		[Fact]
		public void LoginSysHandsOutSdHospitalConnectionString()
		{
			string connStr = "";
			// The four-argument overload returns 0 and builds the connection string from the data
			// source with the sd_hospital account.
			Assert.Equal(0, SysLogin.LoginSys("HIS", "test", DataSource, ref connStr));
			Assert.Equal("Data Source=" + DataSource + "; uid=sd_hospital; password=Hosp2026pw", connStr);
		}

		[Fact]
		public void LoginTakesFirstAccountFromFirstLoginIni()
		{
			// EnSysPassWord is private, so the test reaches it by reflection to encode the account
			// name written under [MAIN].
			MethodInfo enSysPassWord = typeof(SysLogin).GetMethod("EnSysPassWord", BindingFlags.NonPublic | BindingFlags.Static);
			string path = Path.Combine(Application.StartupPath, "FirstLogin.INI");
			File.WriteAllText(path, "[MAIN]\nFirstName=" + enSysPassWord.Invoke(null, new object[] { "1", "nobody" }) + "\n");
			try
			{
				string userType = "";
				Exception error = Assert.Throws<Exception>(() => LoginSys("ZHANGSAN", "pass1001", "HIS", ref userType));
				// The error must name 'nobody', the account read from the file, rather than
				// ZHANGSAN.
				Assert.Contains("'nobody'", error.Message);
			}
			finally
			{
				// Deleting the file in finally keeps it from affecting the other tests.
				File.Delete(path);
			}
		}
	}
}
