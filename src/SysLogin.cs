/*
 * Connects a Windows Forms client to an Oracle database, checks user logins and validates
 * parameter licence codes. Login connects in two stages. It first uses bootstrap credentials held
 * in the reversible "====…++++" text that EnSysPassWord writes and DataS reads back. It then
 * reconnects as sd_hospital with a password decoded from XT_DBMS00. LoginSys wraps Login and, when
 * given a user name, calls CheckUser to match the typed password against BM_YGBM00. All database
 * work goes through static OracleConn members, whose ConnectionString each stage sets just before
 * calling OpenConnection. EnPassWord, an MD5 over EnSysPassWord output keyed by employee number,
 * is the stored password hash that CheckUser compares against and writes back on upgrade.
 */
namespace Start.Common.SysLogin
{
	using System;
	using System.Windows.Forms;
	using System.Data;
	using System.Data.OracleClient;
	using System.Data.Common;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;
	using System.Net.NetworkInformation;
	using System.Net;
	using System.Net.Sockets;

	public class SysLogin
	{
        /// <summary>
        /// Shared by EnSysPassWord and DataS; DataS can only reverse EnSysPassWord output because
        /// both use the same hex routines on this instance.
        /// </summary>
        static Des des = new Des();
		public SysLogin()
		{			
		}
		/// <summary>
		/// Cuts the id to its last eight decimal digits (123456789 becomes 23456789) so
		/// EnSysPassWord accepts it, then returns the uppercase 32-character MD5 hex of the cipher
		/// text. A negative id keeps its minus sign and can reach nine characters, where
		/// EnSysPassWord returns an empty string. Changing any step makes every stored YHKL00 hash
		/// stop matching.
		/// </summary>
		public static string EnPassWord(int userId, string passWord)
		{
			return MD5Encrypt(EnSysPassWord((userId%100000000).ToString(),passWord)).ToUpper();
		}
		/// <summary>
		/// 对系统用户密码的加密处理。
		/// </summary>
		private static string EnSysPassWord(string HospitalID,string PassWord)
		{
			// Returns the id enciphered under the fixed key, then "====", then the password parts,
			// then "++++"; an id over eight characters gives an empty result. The trimmed password
			// is cut to 24 characters and split into up to three 8-character parts, so a
			// 20-character password gives parts of 8, 8 and 4.
			string Ret = "";
			HospitalID = HospitalID.Trim();
			PassWord = PassWord.Trim();
			if (HospitalID.Length > 8)
				return Ret;
			string idHex = des.EncryStrHex(HospitalID,"<DES_KEY>").ToUpper();
			if (PassWord.Length > 24)
				PassWord = PassWord.Substring(0,24);
			string part1 = "";
			string part2 = "";
			string part3 = "";

			string hex2 = "";
			string hex3 = "";
			if (PassWord.Length > 16)
			{
				part1 = PassWord.Substring(0, 8);
				part2 = PassWord.Substring(8, 8);
				part3 = PassWord.Substring(16, (PassWord.Length - 16));
			}
			else if (PassWord.Length > 8)
			{
				part1 = PassWord.Substring(0, 8);
				part2 = PassWord.Substring(8, (PassWord.Length - 8));				
			}
			else
			{
				part1 = PassWord;
			}

			// The part key is built from the id, so the same password produces different text for
			// different ids. DataS must recover the id first to rebuild this key.
			string strKey = MD5Encrypt(HospitalID).ToUpper();
			string hex1 = des.EncryStrHex(part1,strKey).ToUpper();
			// part1 is always enciphered, even for an empty password. The later parts are added
			// only when non-empty.
			if (part2.Length > 0) 
			{
				hex2 =  des.EncryStrHex(part2,strKey).ToUpper();
			}
			if (part3.Length > 0) 
			{
				hex3 = des.EncryStrHex(part3,strKey).ToUpper();
			}
			Ret = idHex + "====" + hex1 + hex2 + hex3 + "++++";
			return Ret;
		}
		
		/// <summary>
		/// 数据库连接字符串的密文解密处理
		/// </summary>
		private static string DataS(string S,ref string id)
		{
			string Data01="";
			
			// Reverses EnSysPassWord. i0 and i1 are the marker positions plus one, so the body
			// starts at i0+3 and is i1-i0-4 long. With "====" at 32 and "++++" at 84, i0 is 33,
			// the body starts at 36 and runs 48 characters, which gives three 16-character chunks.
			// Missing markers make i0 zero, and Substring(0,-1) throws.
			int i0 = S.IndexOf("====")+1;
			int i1 = S.IndexOf("++++")+1;
            string ID0 = S.Substring(0,i0-1);
            int idata1 = i1 - i0 - 4;
            string Data02 = "";
            string Data03 = "";

            // Each chunk is taken as 16 hex characters, so this relies on every part enciphering
            // to exactly that length.
            if (idata1 <= 16)
            {
                Data01 = S.Substring(i0+3,idata1);
            }
            else if (idata1 <= 32)
            {
                Data01 = S.Substring(i0+3,16);
                Data02 = S.Substring(i0+19,idata1-16);
            }
            else
            {
                Data01 = S.Substring(i0+3,16);
                Data02 = S.Substring(i0+19,16);
                Data03 = S.Substring(i0+35,idata1-32);
            }
			

            string decid = des.DecryStrHex(ID0, "<DES_KEY>");
            // Everything from the first NUL character on is dropped. The cut id must equal what
            // EnSysPassWord received, or the rebuilt part key differs.
            i0= decid.IndexOf('\0') + 1;
            if (i0 > 0)
                decid = decid.Substring(0, i0 - 1);
            id = decid;

            ID0 = MD5Encrypt(decid).ToUpper();
            string decD1 = des.DecryStrHex(Data01,ID0);
            string decD2 = "";
            string decD3 = "";
            if (Data02!= null && Data02 != "")
                decD2 = des.DecryStrHex(Data02, ID0);
            if (Data03 != null && Data03 != "")
                decD3 = des.DecryStrHex(Data03, ID0);
            // The chunks are joined before the NUL cut, so a NUL inside an early chunk ends the
            // result there.
            decD1 = decD1 + decD2 + decD3;
			i0= decD1.IndexOf('\0') + 1;
			if (i0 > 0)
				decD1 = decD1.Substring(0,i0 - 1);
			return decD1;
		}
		/// <summary>
		/// 登录系统（能访问数据库，并对系统代码、系统名称合法性进行校验）
		/// </summary>
		public static int LoginSys(ref OracleConnection connection,ref OracleCommand comm,string User,string PassWord,string SystemCode,string SYSTITLE,ref string UserType,string dataSource)
		{
			try
			{				
				// Returns the CheckUser employee number when a user name is given, or -2 after a
				// fresh Login with no user name. An already-open connection with no user name
				// leaves id at -7 and throws. An open connection is not reopened but installed
				// into OracleConn, so CheckUser runs on it.
				int id = -7;
				if (connection == null || connection.State != System.Data.ConnectionState.Open)
				{
					// Login passes the new connection and command back through the ref parameters.
					Login(ref connection,ref comm,User,PassWord,SystemCode,SYSTITLE,dataSource);

					id = -2;
				}
				else
				{
					OracleConn.connection = connection;
					OracleConn.command = comm;
				}
				if (User != null && User.Trim() != "")
					id = CheckUser(User,PassWord,SystemCode,SYSTITLE,ref UserType);
				if (id == -7)
					throw new Exception("无连接!");
				return id;
			}
			catch (System.Exception error)
			{
				throw error;
			}
		}

        /// <summary>
        /// 登录系统（能访问数据库，并对系统代码、系统名称合法性进行校验）
        /// </summary>
        public static int LoginSys(string SystemCode, string SYSTITLE, string dataSource, ref string connStr)
        {
            try
            {
                // Connects without checking any user and reports only the final connection string.
                // An empty string counts as failure; success always returns 0.
                Login(SystemCode, SYSTITLE, dataSource, ref connStr);
                if (string.IsNullOrEmpty(connStr))
                {
                    throw new Exception("获取连接串失败!");
                }

                return 0;
            }
            catch (System.Exception error)
            {
                throw error;
            }
        }



		private static int CheckUser(string User,string PassWord,string SystemCode,string SYSTITLE,ref string UserType)
		{
			// Returns YGBH00 and sets UserType: "0" when the stored password matches, "2" when the
			// hash matches YHZMM0, and "1" when a ZS_YSZMX0 entry matches instead. Every other
			// outcome throws, so the initial -2 is never returned.
			int ret = -2;
			UserType = "0";
			string sql;
			sql = "select " + " DLFS00"+",MMXSF0"
                 + " from XT_YYXT00 where XTDM00='" + QuoteSql(SystemCode) + "'";
			DataSet dataset=null;
			try
			{
				dataset = OracleConn.ExecuteDataSet(sql);
             }
             catch (System.Exception)
             {
                 // On failure the row is read again with MMXSF0 fixed at '-1'. That value selects
                 // the BM_YGBM00 query without real YHKL00 and YHZMM0 and suppresses both updates
                 // at the end.
                 try
                 {
                     sql = "select " + " DLFS00,'-1' MMXSF0 "
                 + " from XT_YYXT00 where XTDM00='" + QuoteSql(SystemCode) + "'";
                     dataset = OracleConn.ExecuteDataSet(sql);
                 }
                 catch (System.Exception e2)
                 {
                     throw new System.Exception("无法打开表XT_DBMS00！" + e2.Message);
                 }
                 
			}
			if (dataset == null || dataset.Tables == null 
				|| dataset.Tables.Count <=0 
				|| dataset.Tables[0].Rows.Count <= 0)
			{
				
				throw new System.Exception("打开表医院系统失败!");
			}
			
			string DLFS00= dataset.Tables[0].Rows[0]["DLFS00"].ToString();
			string MMXSF0= dataset.Tables[0].Rows[0]["MMXSF0"].ToString();
			// DLFS00 'Z' counts as '0', and any other value besides '0' is rejected.
			if (DLFS00 == "Z")
				DLFS00 = "0";
			if (User == "0")
				throw new System.Exception("用户错误!");
			if (DLFS00 != "0")
				throw new System.Exception("登陆类型错误!");

			

			string Prg = "";
			if (MMXSF0 == "-1")
			{
				// YHKL00 and YHZMM0 come back as one space, which trims to empty, so every login
				// in this mode takes the plaintext path.
				Prg = " select YGBH00,' ' YHKL00,DLMM00,' ' YHZMM0" +
					" from BM_YGBM00" + 
					" where UPPER(XKH000)=:XKH000 " + 
					" and CZBZ00 in ('1') ";
			}
			else
			{
				// nvl gives a null YHZMM0 a fixed literal instead of an empty value.
				Prg = "select YGBH00,YHKL00,DLMM00," + 
					"nvl(YHZMM0,'@sabc321') YHZMM0" +
					" from BM_YGBM00" + 
					" where UPPER(XKH000)=:XKH000 " + 
					" and CZBZ00 in ('1') ";
			}

			// The name is compared upper-cased through a bind parameter, so matching ignores case;
			// only the first returned row is used.
			DbParameter[] myParms = new DbParameter[]{new OracleParameter(":XKH000",User.ToUpper())};
			dataset = OracleConn.ExecuteDataSet(Prg,myParms);
			if (dataset == null || dataset.Tables == null 
				|| dataset.Tables.Count <=0 || dataset.Tables[0].Rows.Count <= 0)
			{
				throw new System.Exception("用户名错误!");
			}
			else
			{
				int YGBH;
				string YHKL;
				string DLMM;
				string YHZMM;
				YGBH = Convert.ToInt32(dataset.Tables[0].Rows[0]["YGBH00"]);
				YHKL = dataset.Tables[0].Rows[0]["YHKL00"].ToString().Trim();
				DLMM = dataset.Tables[0].Rows[0]["DLMM00"].ToString().Trim();
				YHZMM=dataset.Tables[0].Rows[0]["YHZMM0"].ToString().Trim();
				if (YGBH == -1)
				{
					throw new System.Exception("用户名错误!");
				}

				string pwd;
				string IS_ALGORITHMIC_UPGRADE = "0";
				// A non-blank YHKL00 holds an EnPassWord hash, so the typed password is hashed for
				// comparison. A blank one means only the plaintext DLMM00 exists: it is compared
				// directly with the typed password, one fixed legacy value counting as empty, and
				// the user is marked for upgrade.
				if (YHKL.Trim() != "")
				{
					pwd = EnPassWord(YGBH,PassWord);
				}
				else
				{
					IS_ALGORITHMIC_UPGRADE = "1";
					if (DLMM.Trim() == "<LEGACY_PASSWORD>")
						pwd = "";
					else
						pwd = DLMM;
					YHKL = PassWord;   
				}
			


				// Both sides are trimmed. On a mismatch, a hashed-path user whose hash equals
				// YHZMM0 gets "2". Otherwise the typed password must match a FHDLMM entry for this
				// employee, ignoring case, in groups whose status is not '3'.
				if (pwd.Trim() != YHKL.Trim()) 
				{
					if (IS_ALGORITHMIC_UPGRADE == "1" || (pwd.Trim() != YHZMM.Trim()))
					{
						try
						{
							Prg = " select 1 " +
								" from ZS_YSZMX0 a,ZS_YSZ000 b where a.yszid0=b.yszid0 and a.yszt00 <> '3' and b.yszzt0<>'3' and a.DJYS00 = :DJYS00 AND upper(A.FHDLMM)= :FHDLMM";
							myParms = new DbParameter[]{new OracleParameter(":DJYS00",YGBH),new OracleParameter(":FHDLMM",PassWord.ToUpper())};
							dataset = OracleConn.ExecuteDataSet(Prg,myParms);
						}
						catch(System.Exception e)
						{
							throw new System.Exception("输入密码错误"+ e.Message + "!");
						}
						if (dataset == null || dataset.Tables == null 
							|| dataset.Tables.Count <=0 || dataset.Tables[0].Rows.Count <= 0)
						{
							throw new System.Exception("输入密码错误!");
						}
						UserType = "1";

					}
						else
					{
						UserType = "2";
					}
				}
				ret = YGBH;
				// After any successful login, an MMXSF0 other than '-1' or '1' is set to '1' for
				// this system code.
				if (MMXSF0 != "-1" && MMXSF0 != "1")
				     OracleConn.ExecuteNoneQuery("UPDATE XT_YYXT00 SET MMXSF0='1' where XTDM00='" + QuoteSql(SystemCode) + "'");
				// Stores the EnPassWord hash for a plaintext-path user who matched directly, but
				// only where YHKL00 is still null. A blank typed password is replaced by the user
				// name, which then becomes the password.
				if (IS_ALGORITHMIC_UPGRADE == "1" && MMXSF0 != "-1" && UserType == "0")
				{
					string NewPassWord;
					string showStr;
					if (PassWord.Trim() == "")
						NewPassWord = User.Trim();
					else
						NewPassWord = PassWord.Trim();
					string yhkl =EnPassWord(YGBH,NewPassWord).Trim();
					OracleConn.ExecuteNoneQuery("UPDATE BM_YGBM00 SET YHKL00='" + yhkl + "' where YGBH00= " + YGBH.ToString() + " and YHKL00 is null");
					showStr = "密码不变。";
					if (NewPassWord == User)
						showStr = "原密码为空，新密码为" + NewPassWord + "。";
					MessageBox.Show("用户" + User + " 已经启用新密码算法，" + showStr,"算法升级",MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			return ret;
		}
		public static void Login(ref OracleConnection connection,ref OracleCommand comm,string User,string PassWord,string SystemCode,string SYSTITLE,string dataSource)
		{
            // Opens the bootstrap connection and then the sd_hospital connection, logging the
            // current v$session into XT_XTLJ00 after each. On success it returns OracleConn's
            // final connection and command through the ref parameters.
            string db = "sd_hospital";
			string Sid = "";
            if (dataSource == null || dataSource == "")
            {
                throw new System.Exception("dataSource读取错误！");
            }
			// The built-in values are produced at run time in the marker format, so DataS decodes
			// them exactly like INI or table values.
			string firstPass = EnSysPassWord("$%#@*()","tiger").ToUpper();
			string firstUser = EnSysPassWord("($%#@*)","scott").ToUpper();
            string path0 = System.Windows.Forms.Application.StartupPath + "/FirstLogin.INI";
            string tid = firstUser;
            string tpass = firstPass;
            // FirstLogin.INI values replace the built-in ones only when non-empty and must be in
            // the same marker format.
            if (System.IO.File.Exists(path0))
            {
                string name = SysLoginTool.ReadValueFromIniFile("MAIN", "FirstName", path0);
                string pass = SysLoginTool.ReadValueFromIniFile("MAIN", "FirstPass", path0);
                if (name != null && name != "")
                    tid = name;
                if (pass != null && pass != "")
                    tpass = pass;
            }

			// Both calls write Sid, and the SJKKL0 decode below overwrites it once more.
			string pwd = DataS(tpass,ref Sid);
            firstUser = DataS(tid, ref Sid);
			OracleConn.ConnectionString = "Data Source="+ dataSource +"; uid="+ firstUser +"; password="+ pwd ;
			try  
			{
				OracleConn.OpenConnection();
			}
			catch (Exception e)
			{
				throw new System.Exception("第一次连接数据库失败! "+ e.Message);
			}

            string UserName = firstUser + "@" + User;

			string sql;
			DataSet dataset = null;
			try
			{
				// The first log row records the bootstrap user and the login name joined by '@'.
				// Text values pass through QuoteSql so an embedded quote stays inside its literal.
				sql="Insert into " + db.Trim() + ".XT_XTLJ00(IP0000,XTDM00,PROGRAM,SID000,serial,LJRQ00,LJSJ00,BZ0000)" 
					+ " Select '" + getIPs() + "','" + QuoteSql(SystemCode) + "'"
					+ ",trim(PROGRAM)||'+'||'" + QuoteSql(SYSTITLE.Trim()) + "'"
					+ ",SID,serial#,to_char(sysdate,'YYYYMMDD'),to_char(sysdate,'HH24:MI:SS')"
					+ ",'" +  QuoteSql(UserName.Trim()) + "'"
					+ " from v$session where AUDSID=(Select userenv('SESSIONID') from dual where rownum=1)";
				try
				{
					OracleConn.ExecuteDataSet(sql);
				}
				catch (System.Exception e)
				{
					throw new System.Exception("用户对" + db.Trim() +".XT_XTLJ00 没有Insert权限，请系统管理员赋权！" + e.Message);
				}

				int ifnew = 1;

				dataset = null;

				try
				{
					dataset = OracleConn.ExecuteDataSet("Select SJKMM0,SJKKL0 from XT_DBMS00 where SYZT00='1' and Upper(SJKYH0)='" + db.ToUpper() + "'");
				}
				catch (System.Exception e1)
				{
					// The inner throw is caught at once, so the caller sees both messages joined.
					try
					{
					    throw new System.Exception("未使用新密码算法1，请联系管理员。" +  e1.Message);
					}
					catch (System.Exception e2)
					{
						throw new System.Exception("无法打开表XT_DBMS00！" + e2.Message);
					}
				}
				if (dataset == null || dataset.Tables.Count <=0
					|| dataset.Tables[0].Rows.Count <= 0)
				{
					throw new System.Exception("打开表XT_DBMS00失败!");
				}
				
				string SJKKL0 = dataset.Tables[0].Rows[0]["SJKKL0"].ToString();
				// An empty SJKKL0 stops the login here, so afterwards ifnew is 1 and the password
				// comes from DataS.
				if (ifnew==1 && SJKKL0.Trim()=="")
				{
					ifnew = 0;
					SJKKL0 = dataset.Tables[0].Rows[0]["SJKMM0"].ToString();
                    throw new System.Exception("未使用新密码算法2，请联系管理员");
				}
				if (ifnew == 1)
				{
					// Also sets Sid to the id embedded in SJKKL0. That id must exist as
					// XT_YYXX00.YYID00, or the login fails below.
					SJKKL0 = DataS(SJKKL0,ref Sid);
				}
				else
				{
					SJKKL0 = "";
				}

				
				// Replaces the bootstrap connection string, so the reopened connection runs the
				// remaining statements as sd_hospital.
				OracleConn.ConnectionString = "Data Source="+ dataSource +"; uid="+ db +"; password="+ SJKKL0 ;
				OracleConn.OpenConnection();
				if (ifnew == 1)
				{
					try
					{
						dataset = OracleConn.ExecuteDataSet("select YYID00,XKZH00,YYJC00 from XT_YYXX00 where YYID00='" + QuoteSql(Sid.Trim()) + "'");
					}
					catch (System.Exception e3)
					{
						throw new System.Exception("无法连接数据库@" + e3.Message);
					}
					
					if (dataset == null || dataset.Tables.Count <=0 || dataset.Tables[0].Rows.Count <= 0)
					{
						throw new System.Exception("无法连接数据库@yyid!");
					}

					string YYID00= dataset.Tables[0].Rows[0]["YYID00"].ToString();
				}

                // The second log row comes from the sd_hospital session and leaves BZ0000 null.
                sql = "Insert into " + db.Trim() + ".XT_XTLJ00(IP0000,XTDM00,PROGRAM,SID000,serial,LJRQ00,LJSJ00,BZ0000)" 
					+ " Select '" + getIPs() + "','" + QuoteSql(SystemCode) + "'"
					+ ",trim(PROGRAM)||'+'||'" + QuoteSql(SYSTITLE.Trim()) + "'"
					+ ",SID,serial#,to_char(sysdate,'YYYYMMDD'),to_char(sysdate,'HH24:MI:SS')"
					+ ",null"
					+ " from v$session where AUDSID=(Select userenv('SESSIONID') from dual where rownum=1)";
				try
				{
					OracleConn.ExecuteDataSet(sql);
				}
				catch (System.Exception e)
				{
					throw new System.Exception("用户对" + db.Trim() +".XT_XTLJ00 没有Insert权限，请系统管理员赋权！" + e.Message);
				}

				connection = OracleConn.connection;
				comm = OracleConn.command;
			}
			catch(Exception e) 
			{			
				// Every failure reaches the caller as a plain Exception carrying only the message
				// text.
				throw new System.Exception(e.Message);
			}

		}
        public static void Login(string SystemCode, string SYSTITLE, string dataSource, ref string connStr)
        {
            // Uses the same two stages as the other Login, without FirstLogin.INI, the XT_YYXX00
            // check or the connection handoff; only the connection string is passed back.
            string db = "sd_hospital";
            string Sid = "";
            if (dataSource == null || dataSource == "")
            {
                throw new System.Exception("dataSource读取错误！");
            }
            string firstPass = EnSysPassWord("$%#@*()", "tiger").ToUpper();
            string firstUser = EnSysPassWord("($%#@*)", "scott").ToUpper();

            string tid = firstUser;
            string tpass = firstPass;
            string pwd = DataS(tpass, ref Sid);
            firstUser = DataS(tid, ref Sid);
            OracleConn.ConnectionString = "Data Source=" + dataSource + "; uid=" + firstUser + "; password=" + pwd;
            try
            {
                OracleConn.OpenConnection();
            }
            catch (Exception e)
            {
                throw new System.Exception("第一次连接数据库失败! " + e.Message);
            }

            // Records a value built from EnPassWord(0, "") after "@:" in place of a user name.
            string UserName = firstUser + "@:" + EnPassWord(0, "");

            string sql = "";
            DataSet dataset = null;
            try
            {
                sql = "Insert into " + db.Trim() + ".XT_XTLJ00(IP0000,XTDM00,PROGRAM,SID000,serial,LJRQ00,LJSJ00,BZ0000)"
                    + " Select '" + getIPs() + "','" + QuoteSql(SystemCode) + "'"
                    + ",trim(PROGRAM)||'+'||'" + QuoteSql(SYSTITLE.Trim()) + "'"
                    + ",SID,serial#,to_char(sysdate,'YYYYMMDD'),to_char(sysdate,'HH24:MI:SS')"
                    + ",'" + QuoteSql(UserName) + "'"
                    + " from v$session where AUDSID=(Select userenv('SESSIONID') from dual where rownum=1)";
                try
                {
                    OracleConn.ExecuteDataSet(sql);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("用户对" + db.Trim() + ".XT_XTLJ00 没有Insert权限，请系统管理员赋权！" + e.Message);
                }

                int ifnew = 1;

                dataset = null;

                try
                {
                    dataset = OracleConn.ExecuteDataSet("Select SJKMM0,SJKKL0 from XT_DBMS00 where SYZT00='1' and Upper(SJKYH0)='" + db.ToUpper() + "'");
                }
                catch
                {
                    // If the two-column query fails, SJKMM0 is read under the name SJKKL0 and
                    // ifnew becomes 0. With ifnew 0, including the empty-SJKKL0 case, the
                    // sd_hospital password is left empty rather than decoded.
                    try
                    {
                        dataset = OracleConn.ExecuteDataSet("Select SJKMM0 SJKKL0 from XT_DBMS00 where SYZT00='1' and Upper(SJKYH0)='" + db.ToUpper() + "'");
                        ifnew = 0;
                    }
                    catch (System.Exception e2)
                    {
                        throw new System.Exception("无法打开表XT_DBMS00！" + e2.Message);
                    }
                }
                if (dataset == null || dataset.Tables.Count <= 0
                    || dataset.Tables[0].Rows.Count <= 0)
                {
                    throw new System.Exception("打开表XT_DBMS00失败!");
                }

                string SJKKL0 = dataset.Tables[0].Rows[0]["SJKKL0"].ToString();
                if (ifnew == 1 && SJKKL0.Trim() == "")
                {
                    ifnew = 0;
                    SJKKL0 = dataset.Tables[0].Rows[0]["SJKMM0"].ToString();
                }
                if (ifnew == 1)
                {
                    SJKKL0 = DataS(SJKKL0, ref Sid);
                }
                else
                {
                    SJKKL0 = "";
                }

                OracleConn.ConnectionString = "Data Source=" + dataSource + "; uid=" + db + "; password=" + SJKKL0;
                // connStr is set before the open, so the caller's variable holds it even if
                // OpenConnection throws.
                connStr = OracleConn.ConnectionString;
                OracleConn.OpenConnection();
                sql = "Insert into " + db.Trim() + ".XT_XTLJ00(IP0000,XTDM00,PROGRAM,SID000,serial,LJRQ00,LJSJ00,BZ0000)"
                    + " Select '" + getIPs() + "','" + QuoteSql(SystemCode) + "'"
                    + ",trim(PROGRAM)||'+'||'" + QuoteSql(SYSTITLE.Trim()) + "'"
                    + ",SID,serial#,to_char(sysdate,'YYYYMMDD'),to_char(sysdate,'HH24:MI:SS')"
                    + ",null"
                    + " from v$session where AUDSID=(Select userenv('SESSIONID') from dual where rownum=1)";
                try
                {
                    OracleConn.ExecuteDataSet(sql);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("用户对" + db.Trim() + ".XT_XTLJ00 没有Insert权限，请系统管理员赋权！" + e.Message);
                }
            }
            catch (Exception e)
            {
                throw new System.Exception(e.Message);
            }

        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so a'b becomes a''b; null
        /// becomes an empty string.
        /// </summary>
        private static string QuoteSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the first IPv4 address listed for the local host name, or an empty string if
        /// none is listed. Lookup errors are rethrown with a prefix.
        /// </summary>
        private static string getIPs()
		{
			try
			{
				IPHostEntry myEntry = Dns.GetHostEntry(Dns.GetHostName());
				string ip = "";
				foreach (IPAddress address in myEntry.AddressList)
				{
					if (address.AddressFamily == AddressFamily.InterNetwork)
					{
						ip = address.ToString();
						break;
					}
				}
				return ip;
			}
			catch(Exception e)
			{
				throw new System.Exception("获取IP失败!  "+e.Message);
			}				
		}

		

		 #region 参数授权合法性验证
		/// <summary>
		/// 参数授权合法性验证
		/// </summary>
		/// <param name="YYID">医院ID</param>
		/// <param name="ParamName">参数授权名称</param>
		/// <param name="ParamValue">参数授权码</param>
		public static bool CheckParamDateValid(string YYID,string ParamName,string ParamValue,ref string RetStr)
		{
			// ParamName and YYID are each reduced to six characters and YYID is reversed.
			// Characters 2 to 7 of the code are appended to the name to form the EnSysPassWord
			// password. The uppercase MD5 of the result must equal the code from character 9 on;
			// characters 0, 1 and 8 are not checked.
			bool ret = false;
			try
			{
				string MString = "00000000000000000";
				// Longer names keep their last six characters; shorter ones are padded with '0',
				// so "AB" becomes "AB0000".
				if (ParamName.Length>6)
					ParamName = ParamName.Substring(ParamName.Length-5-1,6);
				else
					ParamName = ParamName + MString.Substring(0,6-ParamName.Length);
				// A longer YYID starts one further left, so "12345678" gives "234567". A shorter
				// one is padded, so "123" becomes "123000" and is then reversed to "000321".
				if (YYID.Length>6)
					YYID = YYID.Substring(YYID.Length-6-1,6);
				else
					YYID = YYID + MString.Substring(0,6-YYID.Length);
				string[] NYYID = {YYID[5].ToString(),YYID[4].ToString(),YYID[3].ToString(),YYID[2].ToString(),YYID[1].ToString(),YYID[0].ToString()};
				YYID = String.Concat(NYYID);
				ParamValue = ParamValue.Trim();
				// A code of exactly eight characters passes here, but Substring(9, -1) below
				// throws, which leads to the message box and false.
				if (ParamValue.Length<8)
				{
					RetStr = "授权码的日期格式非法！";
					return ret;
				}
				MString = MD5Encrypt(EnSysPassWord(YYID,(ParamName + ParamValue.Substring(2,6)).ToUpper()).ToUpper()).ToUpper();
				if (MString != ParamValue.Substring(9,ParamValue.Length-9).ToUpper())
				{
					// On a mismatch RetStr also carries the expected code and the inputs used; on
					// success RetStr is left unchanged.
					RetStr = "非法授权码" + MString + "！" + ParamValue + ",YYID:" + YYID + "," + ParamName + "," + ParamValue.Substring(2,6);
					return ret;
				}
				return true;
			}
			catch(Exception ex)
			{
				// Any exception, including one from a null argument, shows a message box and
				// returns false instead of propagating.
				MessageBox.Show(ex.Message);
				return false;
			}
		}
		#endregion

		/// <summary>
		/// Hashes the text's Encoding.Default bytes and returns 32 lowercase hex characters;
		/// callers uppercase the result. Encoding.Default varies with runtime and system settings,
		/// so non-ASCII input can hash differently on different machines.
		/// </summary>
		static public string MD5Encrypt(string objStr)
		{
			byte[] bytestest = Encoding.Default.GetBytes(objStr);
			byte[] output = new MD5CryptoServiceProvider().ComputeHash(bytestest);
			StringBuilder objsb=new StringBuilder();
			for(int i=0;i<output.Length;i++)
			{
				objsb.Append(output[i].ToString("x2"));
			}
			return(objsb.ToString());
		}

        /// <summary>
        /// Uses the first eight characters of sKey, ASCII-encoded, as both key and IV, so sKey
        /// needs at least eight. The provider's default CBC mode and PKCS7 padding apply, and the
        /// result is uppercase hex; a 3-byte text pads to one 8-byte block, giving 16 hex
        /// characters.
        /// </summary>
        static public string DESEncrypt(string text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.Default.GetBytes(text);
            des.Key = Encoding.ASCII.GetBytes(sKey.Substring(0, 8));
            des.IV = Encoding.ASCII.GetBytes(sKey.Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }
            ms.Dispose();
            cs.Dispose();
            return ret.ToString();
        }

        /// <summary>
        /// Uses the same key and IV scheme as DESEncrypt, but encodes the key with Encoding.Default
        /// and returns Base64. Any exception, such as a key under eight characters, returns the
        /// input text unchanged.
        /// </summary>
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.Default.GetBytes(encryptKey.Substring(0, 8));
                byte[] rgbIV = Encoding.Default.GetBytes(encryptKey.Substring(0, 8));
                byte[] inputByteArray = Encoding.Default.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }
	}

}
