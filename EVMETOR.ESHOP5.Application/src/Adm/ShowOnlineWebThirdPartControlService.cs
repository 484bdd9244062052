/*
 * Computes a show/hide flag from stored settings and, on most paths, starts a background report to
 * a remote service. CanShow reads the "connect_sissweb" setting and the "pbolparm" flag and checks
 * the global lock key. It then queues AsyncRequest on the thread pool and returns at once.
 * AsyncRequest gathers the trade version, the product id and name it maps to, and the database
 * version. It sends them AES-encrypted as JSON through MU.HttpReqJson, decrypts the reply and
 * stores its Code as "pbolparm", so each CanShow answer depends on what an earlier background
 * request stored. WriteLog records each step only when a marker file is present.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public class ShowOnlineWebThirdPartControlService
    {
        EvmetorRepository _rep;
        ISysSettingService _sysSet;
        /// <summary>
        /// Key passed to AES.Encrypt and AES.Decrypt for every exchange; its UTF-8 bytes become the
        /// AES key, so their length must be 16, 24 or 32 or those calls throw.
        /// </summary>
        string aesKey = "AES_KEY_PLACEHOLDER_32_BYTES_XXX";
        public ShowOnlineWebThirdPartControlService(EvmetorRepository rep, ISysSettingService sysSet)
        {
            _rep = rep;
            _sysSet = sysSet;
        }
        /// <summary>
        /// The result comes only from stored settings and the lock key; the remote call queued at
        /// the end refreshes "pbolparm" for later calls and never changes this return value.
        /// </summary>
        public bool CanShow()
        {
            // Start value is true only when "connect_sissweb" is "1"; the trial flag below can
            // only raise the result to true, never lower it.
            bool retFlag = GetCurrentSetting();
            var isTrial = "0";
            string dog = string.Empty;
            WriteLog(string.Format("当前设置:{0}", retFlag));
            //开启线程处理
            try
            {
                // "pbolparm" is the value AsyncRequest writes from the service's Code; "1" forces
                // a true result unless the lock key matches the fixed value checked below.
                isTrial = _sysSet.GetSystemValByVarId("pbolparm", "0", false);
                // Without a global context there is no lock key, so the method returns here and no
                // remote request is queued.
                if (GlobalContext.Gvar == null)
                {
                    WriteLog("GlobalContext.Gvar 为null");
                    return isTrial == "1" ? true : retFlag;
                }
                dog = GlobalContext.Gvar.LockKey;
                WriteLog(string.Format("dog:{0}", dog));
                //匹配
                if (dog.Equals("00000000"))
                {
                    // A lock key equal to the fixed string "00000000" keeps the setting-based
                    // flag, ignores the trial flag and returns before the remote request is
                    // queued.
                    return retFlag;
                }
                else
                {
                    // Any other lock key lets a trial flag of "1" turn the result on; for example
                    // connect_sissweb "0" with pbolparm "1" gives true.
                    if (isTrial.Equals("1"))
                        retFlag = true;
                }
               
            }
            catch (Exception e)
            {
                // A failure while reading settings is only logged; execution falls through and
                // still queues the request with dog as it stands, empty when the failure came
                // before the lock key was read.
                WriteLog(string.Format("错误：{0}", e.Message));
            }
            // The lock key travels as the work item's state; the request runs on a pool thread, so
            // its outcome is not seen by this call.
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncRequest), dog);
            return retFlag;
        }
        /// <summary>
        /// Runs on a pool thread; network, decryption, JSON and setting-update failures are all
        /// caught and logged, so "pbolparm" keeps its previous value when the exchange fails.
        /// </summary>
        private void AsyncRequest(object x)
        {
            // An empty proxy makes HttpReqJson leave the request's proxy setting untouched.
            const string proxy = "";
            string productId = string.Empty; string productShortName = string.Empty; 
            string dog = x as string;
            WriteLog("进入AsyncRequest");
            try
            {
                //获取版本信息：
                string tradeVersion = GetTradeVersion();
                // Unrecognised trade versions leave both product fields empty, and they are sent
                // that way.
                GetProducInfo(tradeVersion, out productId, out productShortName);
                string dbVersion = GetDBVersion();
                // OperDate is UTC shifted by eight hours, so 02:00 UTC is sent as 10:00; ID
                // carries the lock key passed from CanShow.
                var param = new Dictionary<string, string>()
                {
                    { "OperDate", DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss") },
                    { "ID", dog },
                    { "ProductId", productId },
                    { "ProductName", productShortName },
                    { "ProductVer", dbVersion }
                };
                string jsonParam = Newtonsoft.Json.JsonConvert.SerializeObject(param);
                WriteLog(string.Format("参数：{0}", jsonParam));
                // The whole JSON text is encrypted and sent as Base64; the reply is expected in
                // the same form and is decrypted with the same key before parsing.
                jsonParam = AES.Encrypt(jsonParam, aesKey);
                const string httpUrl = "http://online-service.example/Api/Online";
                string wsret = MU.HttpReqJson(httpUrl, proxy, jsonParam, 10);
                // A reply that is not Base64 or fails to decrypt throws here and ends the method
                // through the catch below, before any setting is written.
                wsret = AES.Decrypt(wsret, aesKey);
                dynamic retVal = Newtonsoft.Json.JsonConvert.DeserializeObject(wsret);
                WriteLog(string.Format("返回：{0}", retVal));
                // When the reply has no Code member the dynamic lookup yields null and "0" is
                // stored, which turns off the trial override in CanShow.
                string power = retVal.Code ?? "0";
                // Writing "pbolparm" closes the loop with CanShow, which reads this value on its
                // next call.
                _sysSet.UpdateOrAddSystemValByVarId(new t_sys_system
                {
                    sys_var_id = "pbolparm",
                    sys_var_value = power,
                });
            }
            catch (Exception e)
            {
                WriteLog(string.Format("错误：{0}", e.Message));
            }
        }
        /// <summary>
        /// Returns the "TradeVersions" setting; the "1" passed with it matches the "1" case in
        /// GetProducInfo.
        /// </summary>
        private string GetTradeVersion()
        {
            return _sysSet.GetSystemValByVarId("TradeVersions", "1");
        }
        /// <summary>
        /// Returns the second space-separated token of "DataBase_Version", for example "V 5.1"
        /// gives "5.1"; a value with no space gives an empty string.
        /// </summary>
        private string GetDBVersion()
        {
            string dbVersion = _sysSet.GetSystemValByVarId("DataBase_Version", "");
            string[] dbValues = dbVersion.Split(' ');
            if (dbValues.Length < 2)
            {
                return "";
            }
            return dbValues[1];
        }
        /// <summary>
        /// Maps the trimmed trade version code to a product id and short name, for example " S "
        /// trims to "S" and yields id "65"; matching is case-sensitive and any other code leaves
        /// both outputs empty.
        /// </summary>
        private void GetProducInfo(string tradeVersion, out string productId, out string productShortName){
            var trimTradeVersion = tradeVersion.Trim();
            productId = string.Empty;
            productShortName = string.Empty;
            switch (trimTradeVersion)
            {
                case "A":
                    productShortName = "eShop小象5";
                    productId = "88";
                    break;
                case "B":
                    productId = "86";
                    productShortName = "eShop美丽管家5";
                    break;
                case "Y":
                    productShortName = "eShop考拉6";
                    productId = "59";
                    break;
                case "F":
                    productId = "80";
                    productShortName = "eShop服装5";
                    break;
                case "S":
                    productId = "65";
                    productShortName = "eShop小牛6";
                    break;
                case "1":
                    productId = "87";
                    productShortName = "eShop商业5";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 发送POST请求
        /// </summary>
        /// <param name="dog"></param>
        /// <returns></returns>
        private string PostHttp(string dog)
        {
            // Encrypts only the lock key, posts it to the same endpoint and returns the reply
            // still encrypted; any failure yields an empty string instead of an exception.
            const string proxy = "";
            try
            {
                string jData = AES.Encrypt(dog, aesKey);
                const string httpUrl = "http://online-service.example/Api/Online";
                string wsret = MU.HttpReqJson(httpUrl, proxy, jData, 10);
                return wsret;
            }
            catch {
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取当前设置
        /// </summary>
        /// <returns></returns>
        private bool GetCurrentSetting()
        {
            // True only when "connect_sissweb" reads exactly "1"; any other value, including "0"
            // or padded text, yields false.
            var connEvmetorWeb = _sysSet.GetSystemValByVarId("connect_sissweb", "1", false);
            return connEvmetorWeb == "1";
        }
        private void WriteLog(string msg)
        {
            try
            {
                // Logging is opt-in: nothing is written unless a file named OnlineWebLog.config
                // exists in the application base directory.
                string p = System.AppDomain.CurrentDomain.BaseDirectory;
                string fileName = "OnlineWebLog.config";//设置文件的名称
                var filePath = Path.Combine(p, fileName);
                if (!File.Exists(filePath))
                {
                    return;
                }
                // One file per local day, named by the date in yyyyMMdd form under the
                // ShowOnlineWebLog folder, which is created on first use.
                string logPath = p + "ShowOnlineWebLog\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                if (!Directory.Exists(p + "ShowOnlineWebLog\\"))
                {
                    Directory.CreateDirectory(p + "ShowOnlineWebLog\\");
                }
                // Appends in GB2312 so Chinese messages share one encoding; the outer catch
                // swallows every I/O error so logging cannot break CanShow or AsyncRequest.
                using (StreamWriter writer = new StreamWriter(logPath, true, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    // Each entry ends with an extra CRLF, leaving a blank line between entries.
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg + "\r\n");
                    writer.Close();
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// AES帮助类
    /// </summary>
    class AES
    {
        /// <summary>
        /// IV shared by Encrypt and Decrypt; its UTF-8 bytes must be exactly 16 long, the AES block
        /// size, or setting IV throws.
        /// </summary>
        static string _iv = "abcdefghABCDEFGH";
        /// <summary>
        /// Encrypts the UTF-8 bytes with AES in CBC mode with PKCS7 padding and returns Base64; for
        /// example a 20-byte input pads to 32 bytes, which encode to 44 Base64 characters.
        /// </summary>
        public static string Encrypt(string encryptStr, string key)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(_iv);
            byte[] keyValueBytes = System.Text.Encoding.UTF8.GetBytes(key);
            System.Security.Cryptography.RijndaelManaged rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
            rijndaelManaged.Key = keyValueBytes;
            rijndaelManaged.IV = keyBytes;
            rijndaelManaged.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rijndaelManaged.Mode = System.Security.Cryptography.CipherMode.CBC;
            System.Security.Cryptography.ICryptoTransform transform = rijndaelManaged.CreateEncryptor(
                rijndaelManaged.Key,
                rijndaelManaged.IV);
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(encryptStr);
            byte[] resultBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
            transform.Dispose();
            return Convert.ToBase64String(resultBytes);
        }

        /// <summary>
        /// Reverses Encrypt with the same key and IV: malformed Base64 throws FormatException, and
        /// a padding mismatch throws CryptographicException instead of returning text.
        /// </summary>
        public static string Decrypt(string decryptStr, string key)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(_iv);
            System.Security.Cryptography.RijndaelManaged rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
            rijndaelManaged.Key = System.Text.Encoding.UTF8.GetBytes(key);
            rijndaelManaged.IV = keyBytes;
            rijndaelManaged.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rijndaelManaged.Mode = System.Security.Cryptography.CipherMode.CBC;
            byte[] inputBytes = Convert.FromBase64String(decryptStr);
            System.Security.Cryptography.ICryptoTransform transform = rijndaelManaged.CreateDecryptor(
                rijndaelManaged.Key, rijndaelManaged.IV);
            byte[] resultBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
            transform.Dispose();
            return System.Text.Encoding.UTF8.GetString(resultBytes);
        }
    }
    /// <summary>
    /// Http工具
    /// </summary>
    class MU
    {
        /// <summary>
        /// POSTs the UTF-8 text as an octet-stream body and returns the whole response decoded as
        /// UTF-8; timeOut is in seconds, so 10 becomes 10000 ms for both Timeout and
        /// ReadWriteTimeout.
        /// </summary>
        public static string HttpReqStream(string url, string postStr, int timeOut)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string retString = "";
            try
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postStr);
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeOut * 1000;
                request.ReadWriteTimeout = timeOut * 1000;
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "application/octet-stream;charset=utf-8";
                // Turning off Expect: 100-continue sends the body at once instead of waiting for
                // the server's interim reply.
                request.ServicePoint.Expect100Continue = false;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                response = request.GetResponse() as HttpWebResponse;
                {
                    using (Stream s = response.GetResponseStream())
                    {
                        int len = 1024;
                        int offset = 0;
                        using (MemoryStream mem = new MemoryStream())
                        {
                            byte[] buffer = new byte[len];
                            do
                            {
                                // Reads in 1 KB chunks until Read returns 0; the final pass writes
                                // zero bytes, which leaves the collected data unchanged.
                                offset = s.Read(buffer, 0, len);
                                mem.Write(buffer, 0, offset);
                            }
                            while (offset > 0);

                            retString = System.Text.Encoding.UTF8.GetString(mem.ToArray());
                        }
                    }
                }
                return retString;
            }
            catch (Exception ex)
            {
                // Failures propagate to the caller; the finally block still runs first.
                throw ex;
            }
            finally
            {
                // Runs on success and failure; response stays null when GetResponse threw, so only
                // what was created gets closed.
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// Same exchange as HttpReqStream but with a JSON content type and an optional proxy;
        /// AsyncRequest and PostHttp call it with an empty proxy and a 10-second timeout.
        /// </summary>
        public static string HttpReqJson(string url, string proxy, string postStr, int timeOut)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string retString = "";
            try
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postStr);
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeOut * 1000;
                request.ReadWriteTimeout = timeOut * 1000;
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "application/json;charset=utf-8";
                request.ServicePoint.Expect100Continue = false;
                // A non-empty string is used as the proxy address; an empty one keeps the
                // request's default.
                if (!string.IsNullOrEmpty(proxy))
                {
                    request.Proxy = new WebProxy(proxy);
                }
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                response = request.GetResponse() as HttpWebResponse;
                {
                    using (Stream s = response.GetResponseStream())
                    {
                        int len = 1024;
                        int offset = 0;
                        using (MemoryStream mem = new MemoryStream())
                        {
                            byte[] buffer = new byte[len];
                            do
                            {
                                offset = s.Read(buffer, 0, len);
                                mem.Write(buffer, 0, offset);
                            }
                            while (offset > 0);

                            retString = System.Text.Encoding.UTF8.GetString(mem.ToArray());
                        }
                    }
                }
                return retString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }
            }
        }
        /// <summary>
        /// Same as HttpReqJson except the body is labelled application/xml.
        /// </summary>
        public static string HttpReqXml(string url, string proxy, string postStr, int timeOut)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string retString = "";
            try
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postStr);
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeOut * 1000;
                request.ReadWriteTimeout = timeOut * 1000;
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "application/xml;charset=utf-8";
                request.ServicePoint.Expect100Continue = false;
                if (!string.IsNullOrEmpty(proxy))
                {
                    request.Proxy = new WebProxy(proxy);
                }
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                response = request.GetResponse() as HttpWebResponse;
                {
                    using (Stream s = response.GetResponseStream())
                    {
                        int len = 1024;
                        int offset = 0;
                        using (MemoryStream mem = new MemoryStream())
                        {
                            byte[] buffer = new byte[len];
                            do
                            {
                                offset = s.Read(buffer, 0, len);
                                mem.Write(buffer, 0, offset);
                            }
                            while (offset > 0);

                            retString = System.Text.Encoding.UTF8.GetString(mem.ToArray());
                        }
                    }
                }
                return retString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }
            }
        }
    }
}
