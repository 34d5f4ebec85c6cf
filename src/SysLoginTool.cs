/*
 * Reads the file's lines once, remembering the latest [section] header, and returns the trimmed
 * text after the first '=' of the first matching key. Section and key match without regard to
 * case.
 */
namespace Start.Common.SysLogin
{
	using System;
	using System.IO;
	using System.Text;

	public class SysLoginTool
	{
		/// <summary>
		/// 读取 INI 文件中某节某键的值，没有时返回空串。
		/// </summary>
		public static string ReadValueFromIniFile(string section, string key, string path)
		{
			string current = "";
			foreach (string line in File.ReadAllLines(path, Encoding.Default))
			{
				string text = line.Trim();
				// For example, in [Main] the line " Name = a=b " yields "a=b"; a line that starts
				// with '=' never matches.
				int i = text.IndexOf('=');
				if (text.StartsWith("[") && text.EndsWith("]"))
				{
					current = text.Substring(1, text.Length - 2).Trim();
				}
				else if (i > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(text.Substring(0, i).Trim(), key, StringComparison.OrdinalIgnoreCase))
				{
					return text.Substring(i + 1).Trim();
				}
			}
			return "";
		}
	}
}
