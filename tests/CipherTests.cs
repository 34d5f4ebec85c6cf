/*
 * Checks the SysLogin hashing, encryption and input rules that need no database by comparing
 * outputs for chosen inputs.
 */
namespace Start.Common.SysLogin.Tests
{
	using System;
	using System.Data.OracleClient;
	using System.Text.RegularExpressions;
	using Xunit;

	public class CipherTests
	{
		[Fact]
		public void EnPassWordHashesIdModuloAndFirst24TrimmedCharacters()
		{
			string hash = SysLogin.EnPassWord(5, "secret");
			Assert.Matches(new Regex("^[0-9A-F]{32}$"), hash);
			// Ids 5 and 100000005 must give the same hash while 6 gives a different one, and
			// spaces around the password must not matter.
			Assert.Equal(hash, SysLogin.EnPassWord(100000005, "secret"));
			Assert.Equal(hash, SysLogin.EnPassWord(5, "  secret "));
			Assert.NotEqual(hash, SysLogin.EnPassWord(6, "secret"));
			string long24 = "abcdefghijklmnopqrstuvwx";
			// Only the first 24 password characters count: appending "yz" changes nothing, but
			// changing the 24th character does.
			Assert.Equal(SysLogin.EnPassWord(5, long24), SysLogin.EnPassWord(5, long24 + "yz"));
			Assert.NotEqual(SysLogin.EnPassWord(5, long24), SysLogin.EnPassWord(5, "abcdefghijklmnopqrstuvwZ"));
		}

		[Fact]
		public void Md5AndDesEncrypt()
		{
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SysLogin.MD5Encrypt("abc"));
			string hex = SysLogin.DESEncrypt("hospital", "12345678key");
			// DESEncrypt's hex must equal EncryptDES's Base64 result re-encoded as uppercase hex,
			// so both forms carry the same ciphertext.
			Assert.Equal(hex, BitConverter.ToString(Convert.FromBase64String(SysLogin.EncryptDES("hospital", "12345678key"))).Replace("-", ""));
			// With a key shorter than eight characters, EncryptDES returns its input unchanged.
			Assert.Equal("hospital", SysLogin.EncryptDES("hospital", "short"));
		}

		[Fact]
		public void CheckParamDateValidRefusesShortAndWrongCodes()
		{
			string retStr = "";
			Assert.False(SysLogin.CheckParamDateValid("370101", "PARAM", "2026123", ref retStr));
			Assert.Equal("授权码的日期格式非法！", retStr);
			// A well-formed date with a wrong code gives the illegal-authorisation-code message.
			Assert.False(SysLogin.CheckParamDateValid("370101", "PARAM", "20261231-0123456789ABCDEF0123456789ABCDEF", ref retStr));
			Assert.StartsWith("非法授权码", retStr);
		}

		[Fact]
		public void LoginSysRefusesEmptyDataSource()
		{
			OracleConnection connection = null;
			OracleCommand command = null;
			string userType = "";
			// Assert.Throws<Exception> passes only for exactly System.Exception, not for a
			// subclass.
			Exception error = Assert.Throws<Exception>(() => SysLogin.LoginSys(ref connection, ref command, "ZHANGSAN", "pass1001", "HIS", "test", ref userType, ""));
			Assert.Equal("dataSource读取错误！", error.Message);
		}
	}
}
