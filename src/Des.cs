/*
 * Converts text to and from hex-encoded DES ciphertext through one Crypt helper, which builds a
 * new transform on each call. Text bytes use Encoding.Default, so results depend on the platform's
 * default encoding.
 */
namespace Start.Common.SysLogin
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// DES 加解密：密钥前8位兼作 IV，零填充，密文为十六进制。
	/// </summary>
	public class Des
	{
		public string EncryStrHex(string str, string key)
		{
			StringBuilder hex = new StringBuilder();
			foreach (byte b in Crypt(Encoding.Default.GetBytes(str), key, true))
			{
				hex.AppendFormat("{0:X2}", b);
			}
			return hex.ToString();
		}

		public string DecryStrHex(string hex, string key)
		{
			// An odd-length hex string loses its last digit: "0A1" gives the single byte 0x0A.
			byte[] data = new byte[hex.Length / 2];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			// Zero padding is not removed on decryption, so trailing NUL characters can remain in
			// the result.
			return Encoding.Default.GetString(Crypt(data, key, false));
		}

		private static byte[] Crypt(byte[] data, string key, bool encrypt)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Padding = PaddingMode.Zeros;
			// A key shorter than eight characters makes Substring throw.
			byte[] rgbKey = Encoding.ASCII.GetBytes(key.Substring(0, 8));
			ICryptoTransform transform = encrypt ? des.CreateEncryptor(rgbKey, rgbKey) : des.CreateDecryptor(rgbKey, rgbKey);
			return transform.TransformFinalBlock(data, 0, data.Length);
		}
	}
}
