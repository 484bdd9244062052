/*
 * Returns the menu rows whose menu_id starts with G1 that an operator may open, then turns entry
 * G158 into an encrypted link. Query picks the filter by operator: 1001 sees all rows,
 * project-role operators see a configured ID list, and others see the rows granted through their
 * roles. Operators with the sale flag are further narrowed to four fixed IDs. For G158,
 * HandleEvmetorPayMenuUrl serializes a JsonDto of shop id, type, millisecond timestamp and hashed
 * id, encrypts it with AES-CBC under the iv and key fields, and appends the hex result as a query
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Security.Cryptography;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptMenuAppservice : BaseAppService
    {
        /// <summary>
        /// Used by Query to read the PhoneRptShowMenuID setting.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        public List<ModuMenuDTO> Query(string currentOperId, bool currentSaleFlag, string currentSaleId)
        {
            var paras = new List<SqlParameter>();

            StringBuilder sqlWhere = new StringBuilder();
            StringBuilder sqlTemp = new StringBuilder();

            // Every later filter starts with "and", so each one narrows this set of G1 rows.
            sqlWhere.Append(@" 
				select * 
				from t_sys_menu 
				where menu_id like 'G1%' 
			");

            if (currentOperId != "1001")//营运主管
            {
                if (IsProjectRole(currentOperId))
                {
                    // The setting is a comma-separated list of menu IDs. Each item is quoted with
                    // its single quotes doubled, so G113,G120 becomes 'G113','G120'. Items are not
                    // trimmed, so a space after a comma stays part of the ID.
                    string menuIds = sysSetSrv.GetSystemValByVarId("PhoneRptShowMenuID");
                    if (!string.IsNullOrWhiteSpace(menuIds))
                    {
                        string menuId = string.Join(",", menuIds.Split(",".ToCharArray()).Select(s => "'" + s.Replace("'", "''") + "'").ToList()); ;
                        sqlWhere.AppendFormat(" and menu_id in ({0})", menuId);
                    }
                    else
                    {
                        // An empty setting shows no menus at all rather than all of them.
                        sqlWhere.Append(" and 1=2");
                    }

                }
                else
                {
                    // A sale-flag operator gets both this fixed list and the role grant below, so
                    // only those of the four IDs that the roles also grant remain.
                    sqlTemp.AppendFormat(" and menu_id in ('G113','G116','G118','G120')");
                    if (currentSaleFlag)//导购员
                    {
                        sqlWhere.AppendFormat(sqlTemp.ToString());
                    }
                    // A menu passes if any role of the operator grants it with grant0 = 1. The
                    // operator id is bound as @oper_id, not pasted into the text.
                    sqlWhere.AppendFormat(@" and menu_id in( 
					select 
						menu_id 
					from t_sys_role_grant  
					where grant0=1 and role_id in (select role_id from t_sys_oper_roles where oper_id=@oper_id) 
				    ) ");

                    paras.Add(new SqlParameter("@oper_id", currentOperId));
                }

            }

            // Maps each result row to t_sys_menu by column name. Because the query selects *, the
            // table must supply every column the entity expects.
            var sql = Repository.Database.SqlQuery<t_sys_menu>(
               sqlWhere.ToString(), paras.ToArray());

            List<t_sys_menu> list = sql.ToList();
            List<ModuMenuDTO> listDto = list.Select(t => new ModuMenuDTO
            {
                menu_id = t.menu_id,
                menu_code = t.menu_code,
                menu_name = t.menu_name,
                menu_type = t.menu_type,
                open_type = t.open_type,
                open_parameter = t.open_parameter
            }).ToList();

            // Only G158 is rewritten, and its menu_code serves as the base URL for the link.
            foreach (var item in listDto)
            {
                if (item.menu_id == "G158")//EvmetorPay收银机
                {
                    item.menu_code = HandleEvmetorPayMenuUrl(item.menu_code, currentOperId);
                }
            }

            return listDto;
        }

        /// <summary>
        /// Encrypt uses the UTF-8 bytes of these strings as the AES IV and key, so each must encode
        /// to a size AES accepts; the IV must be 16 bytes.
        /// </summary>
        private string iv = "YOUR_AES_IV_16CH";
        private string key = "YOUR_AES_KEY_16C";

        /// <summary>
        /// Without a wx_shopCode2 setting, the URL becomes a javascript: call that shows a message,
        /// so the menu opens a prompt instead of a page.
        /// </summary>
        private string HandleEvmetorPayMenuUrl(string url, string currentOperId)
        {
            JsonDto j = new JsonDto();
            j.shop_id = _sysSetSrv.GetSystemValByVarId("wx_shopCode2", "");
            if (string.IsNullOrEmpty(j.shop_id))
            {
                url = "javascript:$.common.info('请到软件后台的 系统>移动管家 菜单中激活移动管家App！');";
            }
            else
            {
                j.type = "3";
                j.timestamp = GetTimestamp(DateTime.Now);
                // Hashing shop id together with operator id gives the same operator a different
                // open_id in each shop.
                j.open_id = GetOpenId(j.shop_id + currentOperId);

                var encStr = JsonConvert.SerializeObject(j);
                var aes = Encrypt(encStr);

                // Encrypt returns hex digits, which need no URL escaping. The ? assumes menu_code
                // does not already carry a query string.
                url = url + $"?encOpenidInfo={aes}";

                Logger.Info($"生成SissPay请求Url,shop_id:{j.shop_id},timestamp:{j.timestamp},open_id:{j.open_id}");
            }

            return url;
        }
        /// <summary>
        /// .NET's PKCS7 padding matches the PKCS5Padding named below for 16-byte AES blocks. For
        /// example, a 40-byte JSON pads to 48 bytes and yields 96 hex characters.
        /// </summary>
        private string Encrypt(string encryptStr)
        {
            /*
             * 加密算法：AES/CBC/PKCS5Padding  
            */
            var iv1 = Encoding.UTF8.GetBytes(iv);
            var key1 = Encoding.UTF8.GetBytes(key);
            RijndaelManaged rijalg = new RijndaelManaged();

            rijalg.Key = key1;
            rijalg.IV = iv1;
            rijalg.Padding = PaddingMode.PKCS7;
            rijalg.Mode = CipherMode.CBC;

            ICryptoTransform encryptor = rijalg.CreateEncryptor(rijalg.Key, rijalg.IV);

            byte[] bytes = encryptor.TransformFinalBlock(Encoding.UTF8.GetBytes(encryptStr), 0, Encoding.UTF8.GetBytes(encryptStr).Length);
            encryptor.Dispose();

            StringBuilder ret = new StringBuilder();
            foreach (byte b in bytes)
            {
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString().ToUpper();
        }

        /// <summary>
        /// Json.NET serializes only the public properties shop_id, open_id, type and timestamp,
        /// using those names; the private fields do not appear in the JSON.
        /// </summary>
        class JsonDto
        {
            private string _shop_id;
            private string _open_id;
            private string _type;
            private long _timestamp;
            public string shop_id { get { return _shop_id; } set { _shop_id = value; } }
            public string open_id { get { return _open_id; } set { _open_id = value; } }
            public string type { get { return _type; } set { _type = value; } }

            public long timestamp { get { return _timestamp; } set { _timestamp = value; } }
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private long GetTimestamp(DateTime dateTime)
        {
            DateTime timeStampStartTime = new DateTime(1970, 1, 1, 8, 0, 0, 0);
            var t = (dateTime.Ticks - timeStampStartTime.Ticks) / 10000;   //除10000调整为13位      
            return t;
        }

        /// <summary>
        /// Takes the MD5 of the input's Encoding.Default bytes. BitConverter writes uppercase hex
        /// pairs joined by dashes; the dashes are removed and the first 24 of the 32 characters are
        /// kept.
        /// </summary>
        private string GetOpenId(string currentOperId)
        {
            string cl = "";
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] s = md5.ComputeHash(Encoding.Default.GetBytes(currentOperId));
            cl = BitConverter.ToString(s);
            cl = cl.Replace("-", "").Substring(0, 24);
            md5.Clear();
            return cl;
        }

    }
}
