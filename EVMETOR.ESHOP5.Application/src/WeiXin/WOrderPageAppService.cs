/*
 * Gets an admin-page access link from the remote shop token API, and saves shop settings. GetToken
 * reads the shop id and a key from system settings and DES-encrypts the shop id and an empty user
 * name with Encrypt. It posts to a URL whose host GetUrl picks from the test flag. The JSON reply
 * is read as a TokenApiResult, and its result is read again as WOrderPageDTO to get the access
 * token. GetTokenUrl then turns that token into the returned link. The report SQL overrides return
 * blank text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;

using System.Linq;
using System.IO;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Text;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web.Security;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
	public  class WOrderPageAppService: BaseReportAppService<WOrderPageDTO>
	{
		private ISysSettingService _sysSetSrv = new SysSettingService();
         /// <summary>
         /// Ends with a question mark so GetToken can append the encrypted ShopId and UserName
         /// query pairs directly.
         /// </summary>
         private string apiSearchAction = "/api/TokenAuth/GetShopToken?"; 


        protected override string GetSumSqlString()
		{
			return @"
                   ";
		}


		protected override string GetDefaultSort()
		{
			return "";
		}

		protected override string GetSqlString( Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// Only a tab character comes back, and none of the conditions or login values are
			// used.
			var sql = "\t";

			return sql;
		}
		 
		/// <summary>
		/// Writes each pair through the settings service, in dictionary order. Any exception stops
		/// the loop and returns false, and pairs written before the failure stay written.
		/// </summary>
		public bool SaveSetting(Dictionary<string, string> dic)
		{ 
			try
			{
				foreach (var key in dic.Keys)
				{
				   _sysSetSrv.SetSystemValByVarId(key,dic[key]);
				}
				
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		} 
 

        /// <summary>
        /// Returns true only when the API reply has success set. Otherwise it returns false with a
        /// message in error. On success, token receives a full admin address rather than the bare
        /// token. Each ref value is left unchanged on paths that do not assign it.
        /// </summary>
        public bool GetToken(string func,ref string token,ref string error)
        {
            bool flageturn = false;
            try
            {
                string shopid = _sysSetSrv.GetSystemValByVarId("wx_shopid",""); 
                // The user name is always empty, so the encrypted UserName value depends only on
                // the key.
                string adminname = String.Empty;
                WOrderPageDTO Data = null;

                string skey = _sysSetSrv.GetSystemValByVarId("wx_gettoken_key", "YOUR_TOKEN_KEY");
                  

                // Both query values are uppercase hex from Encrypt, so they need no URL escaping.
                // For example, a five-character ASCII shop id pads to one eight-byte DES block and
                // becomes 16 hex characters.
                string url = GetUrl(apiSearchAction + string.Format("ShopId={0}&UserName={1}", Encrypt(shopid, skey), Encrypt(adminname, skey)));

                string str_rest = EVMETOR.ESHOP5.Common.HttpHelper.Post(url, null);
                // An empty or whitespace reply ends the call before deserialization, with a retry
                // message in error.
                if (string.IsNullOrWhiteSpace(str_rest))
                {
                    error = "返回数据异常,请重试!";
                    return false;
                }


                TokenApiResult jsonback = JsonConvert.DeserializeObject<TokenApiResult>(str_rest);

                if (jsonback.success)
                {
                    // result arrives as a nested JSON value, so its text is deserialized a second
                    // time. A missing result makes ToString throw, and the catch below turns that
                    // into the error message.
                    Data = JsonConvert.DeserializeObject<WOrderPageDTO>(jsonback.result.ToString());
                    // func is the page path, so a path P becomes the admin host followed by
                    // P?token= and the access token.
                    token = GetTokenUrl( func+string.Format("?token={0}",Data.accessToken));
                    flageturn = true;
                }
                else
                {
                    error = "链接为空!";
                }
            }
            catch (Exception ex)
            {
                error = ex.Message; 
                flageturn = false;
            }
            return flageturn;
        }

        /// <summary>
        /// Matches the JSON envelope of the token API reply. Only success and result are read here.
        /// </summary>
        public class TokenApiResult
        {
            public string targetUrl { get; set; }
            public Boolean success { get; set; }
            public string error { get; set; }
            public object result { get; set; }
            public Boolean unAuthorizedRequest { get; set; }
            public Boolean __abp { get; set; }
        }


        /// <summary>
        /// Only the exact text true selects the test hosts, and the default false or any other
        /// value selects production. The flag is read through the base class's settings service,
        /// not this class's own field.
        /// </summary>
        private bool IsTest()
        {
            return "true".Equals(base._sysSetSrv.GetSystemValByVarId("member_code_test", "false"));
        }
        /// <summary>
        /// Prefixes a path and query with the API host. GetTokenUrl does the same with the admin
        /// host, and both are switched by IsTest.
        /// </summary>
        private string GetUrl(string operation)
        {
            string uri = string.Empty;
            if (IsTest())
            {
                uri = "https://test-api.shop.example" + operation;
            }
            else
            {
                uri = "https://api.shop.example" + operation;
            }
            return uri;
        }

         private string GetTokenUrl(string operation)
        {
            string uri = string.Empty;
            if (IsTest())
            {
                uri = "http://test-admin.shop.example" + operation;
            }
            else
            {
                uri = "https://admin.shop.example" + operation;
            }
            return uri;
        }


        /// <summary>
        /// Uses DES in the provider's default CBC mode with PKCS7 padding. The key and the IV are
        /// both the first eight characters of the MD5 hex digest of sKey, so the same text and key
        /// always give the same output. Text is encoded with Encoding.Default, so non-ASCII text
        /// depends on the machine's code page. The ciphertext is written as two uppercase hex
        /// digits per byte.
        /// </summary>
        public string Encrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;
            inputByteArray = Encoding.Default.GetBytes(Text);
            des.Key = ASCIIEncoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = ASCIIEncoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padded last block; without it the final bytes would be
            // missing from ms.
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }
	} 
    


}
