/*
 * Reads rows of the t_sys_system settings table, keyed by sys_var_id, and uses them in three ways:
 * to build a small JSON string of feature switches, to send a text message through one of two HTTP
 * gateways, and to check whether any openid is on record for a phone number. SendMessageByJxt
 * reads the mess_supplier setting and passes the call to SendMessageByJxt1 or SendMessageByJN.
 * Each of those reads the link_net_* settings, builds a GET query string, calls the gateway and
 * turns its reply into a bool and a message using getErrMsg or getErrMsgByJN. The constructor
 * creates the domain service fields, and all data access goes through Repository.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Net;
using System.Drawing.Drawing2D;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;

using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using Evmetor.Payments;
using JALVINO.Mall.Service;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;
        private ISupplyService _supSrv;
        private IOperService _operSrv;
        private IBaseCodeService _bcSrv;
        private ICustomerService _cusSrv;
        private IOperGrantService _grantSrv;

        #region
        /// <summary>
        /// Constructor
        /// </summary>
        public CommonAppService()
        {
            // Each service is created directly with new, so every CommonAppService instance holds
            // its own service objects. _operGrant and _grantSrv each get a separate
            // OperGrantService.
            this._operGrant = new OperGrantService();
            this._sysSet = new SysSettingService();
            this._supSrv = new SupplyService();
            this._operSrv = new OperService();
            this._bcSrv = new BaseCodeService();
            this._cusSrv = new CustomerService();
            this._grantSrv = new OperGrantService();
        }
        #endregion



        /// <summary>
        /// Builds the switch payload from three settings, each with a default. For example, if only
        /// TradeVersions exists with value "0", the result is
        /// {"tradeVersions":"0","isAccessible":"0","isFaceUse":"0"}.
        /// </summary>
        public string AutoPagload()
        {
            var isShowVafunc_19 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("vafunc_19")).FirstOrDefault();
            string isAccessible = "0";//是否显示小程序待发货推送开关
            string isFaceUse = "0";//是否显示人脸识别开关
            string tradeVersions = "1";//交易版本，0是超市版本
            // Only the presence of the vafunc_19 row matters here; its sys_var_value is never
            // read, so any value turns isAccessible into "1".
            if (isShowVafunc_19 != null) {
                isAccessible = "1";
            }

            var sysis_UseFace = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("is_UseFace")).FirstOrDefault();
            if (sysis_UseFace != null)
            {
                // Unlike vafunc_19, is_UseFace passes its stored value through unchanged, so the
                // client gets whatever string is configured.
                isFaceUse = sysis_UseFace.sys_var_value;
            }

            var tradeVersionstmp = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("TradeVersions")).FirstOrDefault();
            if (tradeVersionstmp != null)
            {
                tradeVersions = tradeVersionstmp.sys_var_value;
            }
            // Built by string concatenation, so the three values go into the JSON exactly as
            // stored.
            string pload = "{\"tradeVersions\":\""+ tradeVersions + "\",\"isAccessible\":\"" + isAccessible + "\",\"isFaceUse\":\""+ isFaceUse + "\"}";

            return pload;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="tel">手机</param>
        /// <param name="errorMessage">异常消息</param>
        /// <returns></returns>
        public bool SendMessageByJxt(string content, string tel, out string errorMessage)
        {
            // success starts as true. If no mess_supplier row exists, neither branch runs, and the
            // method returns true with an empty errorMessage even though nothing was sent.
            bool success = true;
            try
            {
                // Assigning the out parameter first means every normal return path has a value,
                // including the path where the supplier row is missing.
                errorMessage = "";
                //获取短信服务商
                var messageSend = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier")).FirstOrDefault();
                
                if (messageSend != null)
                {
                    string messageStr = messageSend.sys_var_value;
                    // The stored supplier name must match one of the two literal names exactly,
                    // with no trimming or case folding. Any other value produces the "interface
                    // not found" message and false.
                    if (messageStr.Equals("吉信通"))
                    {
                        success = SendMessageByJxt1(messageStr, content, tel, out errorMessage);
                    }
                    else if (messageStr.Equals("久宁短信"))
                    {
                        success = SendMessageByJN(messageStr, content, tel, out errorMessage);
                    }
                    else
                    {
                        errorMessage = "未找到对应短信接口";
                        success = false;
                    }
                }

            }
            catch (Exception)
            {

                // The exception is rethrown, so callers get the exception itself rather than a
                // false return. Failed gateway calls and missing link_net_* rows reach the caller
                // this way.
                success = false;
                throw;
            }
            return success;
        }
        /// <summary>
        /// 发送久宁短信
        /// </summary>
        /// <param name="messageSend"></param>
        /// <param name="content"></param>
        /// <param name="tel"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SendMessageByJN(string messageSend, string content, string tel, out string errorMessage)
        {
            // The three empty checks run before any settings lookup or network call, so bad input
            // returns false without touching the gateway.
            if (String.IsNullOrEmpty(content))
            {
                errorMessage = "发送内容不能为空！";
                return false;
            }

            if (String.IsNullOrEmpty(tel))
            {
                errorMessage = "手机号不能为空！";
                return false;
            }

            if (String.IsNullOrEmpty(messageSend))
            {
                errorMessage = "短信服务商不能为空，请到<后台管理系统》短信设置>功能中设置连接网址参数！";
                return false;
            }

            // Four settings drive the request: link_net_ref is the base URL, link_net_user and
            // link_net_pass are the credentials, and link_net_messname is the signature text.
            var linkNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref")).FirstOrDefault();
            var uNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user")).FirstOrDefault();
            var pNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass")).FirstOrDefault();
            var messageNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname")).FirstOrDefault();

            string id = uNet.sys_var_value;//数字证书用户标
            string pswd = pNet.sys_var_value;//数字证书密码
            string prefix = "【" + messageNet.sys_var_value + "】";//短信内容前缀
            string xmlUrl = linkNet.sys_var_value;//短信接口网址

            string p; //MD5格式的密码
            string s;//连接字符串
            string checkUrl;//校验字符串合法性

            // Full-width brackets inside the message are changed to ASCII brackets. After this
            // step, the only full-width bracket pair in the text is the signature that gets
            // appended after the content.
            content = content.Replace('【', '[').Replace('】', ']');
            content = content + prefix;

            p = "";
            // The password is never sent as stored. The gateway gets the uppercase hex MD5 of the
            // user id followed by the password, from GetMd5.
            p = GetMd5(id + pswd).ToUpper();
            checkUrl = "";

            // Builds a 16-character rrid from digits. Random.Next(0, 9) excludes its upper bound,
            // so each digit is 0–8. The gateway's echo of this value is how success is recognised
            // later.
            Random r = new Random();
            for (int i = 0; i < 16; i++)
            {
                checkUrl = checkUrl + (r.Next(0, 9).ToString());
            }

            // Parameters are appended straight after link_net_ref, so that setting must already
            // end with "?" or "&". Every value is URL-encoded as UTF-8. ext, stime and msgfmt are
            // sent empty.
            s = xmlUrl + "sn=" + HttpUtility.UrlEncode(id, System.Text.Encoding.GetEncoding("utf-8")) + "&pwd=" + HttpUtility.UrlEncode(p, System.Text.Encoding.GetEncoding("utf-8")) + "&mobile=" + HttpUtility.UrlEncode(tel, System.Text.Encoding.GetEncoding("utf-8")) + "&content=" + HttpUtility.UrlEncode(content, System.Text.Encoding.GetEncoding("utf-8")) + "&ext=&stime=&rrid=" + checkUrl + "&msgfmt=";

            WebRequest myReq = WebRequest.Create(s);
            WebResponse myResp = myReq.GetResponse();
            Stream stream = myResp.GetResponseStream();
            if (stream != null)
            {
                StreamReader sReader = new StreamReader(stream);
                string sResult = "";

                XmlDocument xmlDoc = new XmlDocument();
                // Setting XmlResolver to null stops LoadXml from fetching external DTDs or
                // entities named in the reply.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(sReader.ReadToEnd());
                if (xmlDoc.HasChildNodes)
                {
                    // Only top-level nodes are checked, and the text of the last one named
                    // "string" wins. If there is none, sResult stays "", which getErrMsgByJN maps
                    // to an empty reason.
                    foreach (XmlNode node in xmlDoc.ChildNodes)
                    {
                        if (node.Name == "string")
                        {
                            sResult = node.InnerText;
                        }
                    }
                }

                stream.Close();
                sReader.Close();

                // The send counts as successful only when the reply equals the rrid sent. For
                // example, rrid "4071..." echoed back gives true, while a reply of "-4" gives a
                // failure message with the low-balance reason.
                if (sResult == checkUrl)
                {
                    errorMessage = "短信发送成功！";
                    return true;
                }
                else
                {
                    errorMessage = "短信发送失败：" + getErrMsgByJN(sResult) + "！";
                    return false;
                }
            }
            else
            {
                // This branch is reached only when the response stream is null; any HTTP or XML
                // error surfaces as an exception instead.
                errorMessage = "短信发送失败！";
                return false;
            }
        }

        /// 返回对应的错误信息
        private string getErrMsgByJN(string result)
        {
            // Maps the text reply of the gateway used by SendMessageByJN to a reason. The codes
            // are matched as strings, so "-2" matches but " -2" falls through to the default
            // network message.
            string errMsg = string.Empty;
            switch (result)
            {
                case "":
                    errMsg = "";
                    break;
                case "-2":
                    errMsg = "帐号/密码不正确";
                    break;
                case "-4":
                    errMsg = "余额不足支持本次发送";
                    break;
                case "-5":
                    errMsg = "数据格式错误";
                    break;
                case "-6":
                    errMsg = "参数有误";
                    break;
                case "-7":
                    errMsg = "权限受限";
                    break;
                case "-8":
                    errMsg = "流量控制错误";
                    break;
                case "-9":
                    errMsg = "扩展码权限错误";
                    break;
                case "-10":
                    errMsg = "内容长度长";
                    break;
                case "-11":
                    errMsg = "内部数据库错误";
                    break;
                case "-12":
                    errMsg = "序列号状态错误";
                    break;
                case "-14":
                    errMsg = "服务器写文件失败";
                    break;
                case "-17":
                    errMsg = "没有权限";
                    break;
                case "-19":
                    errMsg = "禁止同时使用多个接口地址";
                    break;
                case "-20":
                    errMsg = "相同手机号，相同内容重复提交";
                    break;
                case "-22":
                    errMsg = "Ip鉴权失败";
                    break;
                case "-23":
                    errMsg = "缓存无此序列号信息";
                    break;
                case "-601":
                    errMsg = "序列号为空，参数错误";
                    break;
                case "-602":
                    errMsg = "序列号格式错误，参数错误";
                    break;
                case "-603":
                    errMsg = "密码为空，参数错误";
                    break;
                case "-604":
                    errMsg = "手机号码为空，参数错误";
                    break;
                case "-605":
                    errMsg = "内容为空，参数错误";
                    break;
                case "-606":
                    errMsg = "ext长度大于9，参数错误";
                    break;
                case "-607":
                    errMsg = "参数错误 扩展码非数字";
                    break;
                case "-608":
                    errMsg = "参数错误 定时时间非日期格式";
                    break;
                case "-609":
                    errMsg = "rrid长度大于18,参数错误";
                    break;
                case "-610":
                    errMsg = "参数错误 rrid非数字";
                    break;
                case "-611":
                    errMsg = "参数错误 内容编码不符合规范";
                    break;
                case "-623":
                    errMsg = "手机个数与内容个数不匹配";
                    break;
                case "-624":
                    errMsg = "扩展个数与手机个数数";
                    break;
                case "-625":
                    errMsg = "定时时间个数与手机个数数不匹配";
                    break;
                case "-626":
                    errMsg = "rrid个数与手机个数数不匹配";
                    break;
                default:
                    errMsg = "可能是网络问题";
                    break;
            }
            return errMsg;
        }

        /// 返回Md5加密后的字符
        /// <summary>
        /// 对字符串进行MD5加密
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string GetMd5(string source)
        {
            // Hashes the UTF-8 bytes of source. BitConverter gives pairs such as "9E-10-7D..." and
            // the dashes are removed, leaving 32 hex characters.
            try
            {
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
                string md5result = BitConverter.ToString(data).Replace("-", "");

                return md5result;
            }
            catch (Exception)
            {
                // Any failure returns the literal "0" instead of a hash. For example, a null
                // source makes GetBytes throw, so the caller gets "0".
                return "0";
            }
        }

        /// <summary>
        /// 发送吉新通短信
        /// </summary>
        /// <param name="messageSend"></param>
        /// <param name="content"></param>
        /// <param name="tel"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SendMessageByJxt1(string messageSend, string content, string tel, out string errorMessage)
        {
            // Same input checks and settings as SendMessageByJN. The differences are ASCII
            // brackets around the signature, GB2312 URL encoding, raw credentials and a plain-text
            // reply.
            if (String.IsNullOrEmpty(content))
            {
                errorMessage = "发送内容不能为空！";
                return false;
            }

            if (String.IsNullOrEmpty(tel))
            {
                errorMessage = "手机号不能为空！";
                return false;
            }

            if (String.IsNullOrEmpty(messageSend))
            {
                errorMessage = "短信服务商不能为空，请到<后台管理系统》短信设置>功能中设置连接网址参数！";
                return false;
            }

            var linkNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref")).FirstOrDefault();
            var uNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user")).FirstOrDefault();
            var pNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass")).FirstOrDefault();
            var messageNet = this.Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname")).FirstOrDefault();

            string uid = uNet.sys_var_value;
            string key = pNet.sys_var_value;
            string prefix = "[" + messageNet.sys_var_value + "]";
            string xmlUrl = linkNet.sys_var_value;

            content = content + prefix;
            // link_net_ref must again end with "?" or "&". All values are encoded as GB2312 for
            // this gateway, and time is sent empty.
            string s = xmlUrl +
                       "id=" + HttpUtility.UrlEncode(uid, System.Text.Encoding.GetEncoding("gb2312")) +
                       "&pwd=" + HttpUtility.UrlEncode(key, System.Text.Encoding.GetEncoding("gb2312")) +
                       "&to=" + HttpUtility.UrlEncode(tel, System.Text.Encoding.GetEncoding("gb2312")) +
                       "&content=" + HttpUtility.UrlEncode(content, System.Text.Encoding.GetEncoding("gb2312")) +
                       "&time=";
            WebRequest myReq = WebRequest.Create(s);
            WebResponse myResp = myReq.GetResponse();
            Stream stream = myResp.GetResponseStream();
            if (stream != null)
            {
                StreamReader sReader = new StreamReader(stream);
                // Only the text before the first "/" is used as the result code. Split always
                // returns at least one element, so an empty reply gives "", which fails the
                // integer parse below.
                string resultCode = sReader.ReadToEnd().Split('/')[0];
                int ErrorRusult = 0;
                stream.Close();
                sReader.Close();

                // A reply that does not parse as an integer is reported as a failure. A numeric
                // reply is looked up as a gateway code, where "0" maps to an empty reason and so
                // reports success.
                if (!int.TryParse(resultCode, out ErrorRusult))
                {
                    errorMessage = "短信发送失败！";
                    return false;
                }
                else
                {
                    string result = getErrMsg(ErrorRusult);
                    if (string.IsNullOrEmpty(result))
                    {
                        errorMessage = "短信发送成功！";
                        return true;
                    }
                    else
                    {
                        errorMessage = "短信发送失败：" + result + "！";
                        return false;
                    }
                }

            }
            else
            {
                errorMessage = "短信发送失败！";
                return false;
            }
        }
        /// 返回对应的错误信息
        private string getErrMsg(int result)
        {
            // Maps the integer result code of the gateway used by SendMessageByJxt1. Only 0 maps
            // to an empty string, and that empty string is how SendMessageByJxt1 detects success.
            string errMsg = string.Empty;
            switch (result)
            {
                case 0:
                    errMsg = "";
                    break;
                case -1:
                    errMsg = "当前账号余额不足";
                    break;
                case -2:
                    errMsg = "当前用户ID错误";
                    break;
                case -3:
                    errMsg = "当前密码错误";
                    break;
                case -4:
                    errMsg = "参数不够或参数内容的类型错误";
                    break;
                case -5:
                    errMsg = "手机号码格式不对";
                    break;
                case -6:
                    errMsg = "短信内容编码不对";
                    break;
                case -7:
                    errMsg = "短信内容含有敏感字符";
                    break;
                case -8:
                    errMsg = "无接收数据";
                    break;
                case -9:
                    errMsg = "系统维护中..";
                    break;
                case -10:
                    errMsg = "手机号码数量超长（100个/次 超100个请自行做循环）";
                    break;
                case -11:
                    errMsg = "短信内容超长（70个字符）";
                    break;
                case -12:
                    errMsg = "其它错误";
                    break;
                // Any code not listed, including every positive number, lands here and is reported
                // as a failure. For example, a reply "5" yields the network-problem message.
                default:
                    errMsg = "可能是网络问题";
                    break;
            }
            return errMsg;
        }
        /// <summary>
        /// 是否绑定了支付通weixin2
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public bool IsBindMobile(string phone)
        {
            // Collects openids of VIP records whose mobile equals phone and has a non-empty
            // openid.
            var vipopenid = Repository.t_rm_vip_info.Where(t1 => t1.mobile.Equals(phone) && !String.IsNullOrEmpty(t1.openid))
                                           .Select(t1 => t1.openid);
            // The operator side is not filtered by phone. Any operator with Decision_Flag "1" and
            // a non-empty openid adds to the set, so this alone makes the method return true for
            // every phone.
            var opiopenid = Repository.t_sys_operator.Where(t2 => t2.Decision_Flag.Equals("1") && !String.IsNullOrEmpty(t2.openid))
                                           .Select(t2 => t2.openid);
            var queryopenid = vipopenid.Union(opiopenid);
            // Union removes duplicates, and only the first result is checked. The method returns
            // true as soon as either source yields a non-empty openid.
            string openid = queryopenid.FirstOrDefault();
            if (!string.IsNullOrEmpty(openid))
            {
                return true;
            }
            return false;
        }

    }
}
