/*
 * Runs SysLogin.LoginSys once with the command-line arguments and the fixed name "Example", then
 * prints either the returned id and user type or the exception message.
 */
namespace Start.Common.SysLogin.Example
{
	using System;
	using System.Data.OracleClient;

	/// <summary>
	/// 登录示例：mono Example.exe 数据源 系统代码 用户 密码
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			OracleConnection connection = null;
			OracleCommand command = null;
			string userType = "";
			try
			{
				// Fewer than four arguments throw here, so the program exits with 1.
				int id = SysLogin.LoginSys(ref connection, ref command, args[2], args[3], args[1], "Example", ref userType, args[0]);
				Console.WriteLine("YGBH00=" + id + " UserType=" + userType);
				return 0;
			}
			catch (Exception error)
			{
				Console.WriteLine(error.Message);
				return 1;
			}
		}
	}
}
