/*
 * Sends one SMS text to a list of members through whichever supplier the system settings name,
 * then records log rows for some suppliers. The constructor loads the supplier, credentials and
 * base URL into fields through GetSetInfo. Send(SMSInfo, out string) then appends the signature
 * and fills member placeholders through replaceContent. It builds a supplier-specific query string
 * on the base URL and hands it to Send(string), which makes the HTTP call and turns the reply into
 * a bool through MSMessFlowBll.getErrMsg. For two suppliers it logs per-recipient outcomes through
 * InsertNewLog; for the other two it returns true without logging.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Linq;
using System.Xml;
using System.Net;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Settings are read once, when the object is built, so a later change to the SMS settings
    /// needs another GetSetInfo call or a new instance.
    /// </summary>
    public class SMSAppService : EVMETOR.ESHOP5.Application.Vip.ISMS
    {
        /// <summary>
        /// 短信运营商
        /// </summary>
        private string sendSucpust = "";
        /// <summary>
        /// 用户ID
        /// </summary>
        private string userId = "";
        /// <summary>
        /// 用户密码
        /// </summary>
        private string userPwd = "";
        /// <summary>
        /// 用户后缀
        /// </summary>
        private string userEnd = "";
        /// <summary>
        /// 连接ID
        /// </summary>
        private string linkID = "";
        /// <summary>
        /// 连接网
        /// </summary>
        private string linkRef = "";
        /// <summary>
        /// Looks up setting values by key; GetSetInfo calls it to fill the supplier, credential and
        /// URL fields.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Used for the raw placeholder queries in replaceContent and for inserting log rows, with
        /// one Save per row.
        /// </summary>
        private EvmetorRepository _rep;
        /// <summary>
        /// Turns a supplier reply code into an error text; an empty text is treated as success.
        /// </summary>
        private MSMessFlowBll _mfb;

        /// <summary>
        /// Dependencies are created here, not passed in, and GetSetInfo runs last so every send
        /// sees the supplier fields already filled.
        /// </summary>
        public SMSAppService()
        {
            _sysSetSrv = new SysSettingService();
            _rep = new EvmetorRepository();
            _mfb = new MSMessFlowBll();
            GetSetInfo();
        }

        /// <summary>
        /// Returns true with msg empty on success. Content must not be null. The method changes
        /// info.Loan and info.Content in place, so sending the same SMSInfo a second time wraps and
        /// appends the signature again.
        /// </summary>
        public bool Send(SMSInfo info, out string msg)
        {
            msg = string.Empty;
            if (!string.IsNullOrEmpty(info.Loan))
            {
                // Only this supplier keeps full-width brackets around the signature; for example,
                // a Loan of " Shop " becomes "【Shop】", and for the others it becomes "[Shop]".
                if (sendSucpust.Equals("久宁短信"))
                {
                    info.Loan = "【" + info.Loan.Trim() + "】";
                }
                else
                {
                    info.Loan = "[" + info.Loan.Trim() + "]";
                }
            }
            // Full-width brackets in the body are turned into ASCII ones before the signature is
            // added; for example, "Hi【A】" with the signature "【Shop】" becomes "Hi[A]【Shop】".
            info.Content = info.Content.Replace('【', '[').Replace('】', ']') + info.Loan;
            string normal_msg = string.Empty;
            string NG = string.Empty;
            string content_string = string.Empty;
            // Indexed in step with info.Vips; it is read only when NG shows at least one failure.
            bool[] failed = new bool[info.Vips.Count];
            for (int i = 0; i <= info.Vips.Count - 1; i++)
            {
                SMSVipInfo item = info.Vips[i];
                // Placeholders are filled per member, with one database query for each placeholder
                // the text contains.
                content_string = replaceContent(info.Content, item.CardId);
                try
                {
                    // A member with an empty mobile matches no branch, so nothing is sent to them
                    // and they are not marked failed; they are still logged with "1" later.
                    if (sendSucpust.Equals("吉信通") && !string.IsNullOrEmpty(item.Mobile))
                    {
                        // Every parameter is URL-encoded as GB2312, and the time parameter is left
                        // empty.
                        normal_msg = linkRef + "id=" + HttpUtility.UrlEncode(userId, System.Text.Encoding.GetEncoding("gb2312"))
                            + "&pwd=" + HttpUtility.UrlEncode(userPwd, System.Text.Encoding.GetEncoding("gb2312"))
                            + "&to=" + HttpUtility.UrlEncode(item.Mobile, System.Text.Encoding.GetEncoding("gb2312"))
                            + "&content=" + HttpUtility.UrlEncode(content_string, System.Text.Encoding.GetEncoding("gb2312"))
                            + "&time=";
                        // One failure sets NG for the whole batch, and failed[i] records which
                        // recipient it was.
                        if (!Send(normal_msg))
                        {
                            NG = "1";
                            failed[i] = true;
                        }
                    }
                    else if (sendSucpust.Equals("久宁短信") && !string.IsNullOrEmpty(item.Mobile))
                    {
                        // The password parameter is the uppercase hex MD5 of the UTF-8 bytes of
                        // userId followed by userPwd; BitConverter gives "AB-CD-..." and removing
                        // the dashes leaves 32 hex characters.
                        MD5 md5 = new MD5CryptoServiceProvider();
                        byte[] str_byte = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(userId + userPwd));
                        string md5_string = BitConverter.ToString(str_byte).Replace("-", "");
                        normal_msg = linkRef + "sn=" + HttpUtility.UrlEncode(userId, System.Text.Encoding.GetEncoding("utf-8"))
                            + "&pwd=" + HttpUtility.UrlEncode(md5_string, System.Text.Encoding.GetEncoding("utf-8"))
                            + "&mobile=" + HttpUtility.UrlEncode(item.Mobile, System.Text.Encoding.GetEncoding("utf-8"))
                            + "&content=" + HttpUtility.UrlEncode(content_string, System.Text.Encoding.GetEncoding("utf-8"))
                            + "&ext=&stime=&rrid=&msgfmt=";
                        if (!Send(normal_msg))
                        {
                            NG = "1";
                            failed[i] = true;
                        }
                    }
                    else if (sendSucpust.Equals("三三得玖") && !string.IsNullOrEmpty(item.Mobile))
                    {
                        // The username is linkID and userId joined by a colon, and only content is
                        // encoded. The Send result is ignored, so this supplier never adds to the
                        // failures.
                        normal_msg = linkRef + "username=" + linkID + ":" + userId
                            + "&password=" + userPwd + "&from=001&to=" + item.Mobile
                            + "&content=" + HttpUtility.UrlEncode(content_string, System.Text.Encoding.GetEncoding("gb2312"))
                            + "&presendTime=";
                        Send(normal_msg);
                    }
                    else if (sendSucpust.Equals("快易通") && !string.IsNullOrEmpty(item.Mobile))
                    {
                        // Only content is encoded here too, and the result is also ignored.
                        normal_msg = linkRef + "id=" + userId
                            + "&pwd=" + userPwd + "&to=" + item.Mobile
                            + "&content=" + HttpUtility.UrlEncode(content_string, System.Text.Encoding.GetEncoding("gb2312"))
                            + "&time=";
                        Send(normal_msg);
                    }
                    else if (!string.IsNullOrEmpty(item.Mobile))
                    {
                        // Reached only when the supplier matches none of the four branches. No
                        // earlier member could have matched a branch either, so nothing has been
                        // sent when this returns.
                        msg = "请到<短信设置>功能中设置连接网址参数！";
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Exceptions thrown while building a request, such as a placeholder query
                    // failing, end the batch here. Recipients already sent get no log rows.
                    msg = "发送失败，请检查网络连接是否通畅！";
                    return false;
                }
            }
            // Only these two suppliers write log rows.
            if (sendSucpust.Equals("吉信通") || sendSucpust.Equals("久宁短信"))
            {
                // On a partial failure, every recipient gets their own row, "0" if failed and "1"
                // if sent, and the method returns false even though some messages went out.
                if (NG == "1")
                {
                    for (int i = 0; i <= info.Vips.Count - 1; i++)
                    {
                        InsertNewLog(failed[i] ? "0" : "1", info, info.Vips[i]);
                    }
                    msg = "短信部分发送失败：检测到服务器无法访问公网，此短信将会写到短信发送队列，由短信自动发送工具发送！";
                    return false;
                }
                else
                {
                    // With no failures, the batch overload writes a "1" row for each member.
                    InsertNewLog("1", info);
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true only when the reply can be parsed and getErrMsg gives an empty text. Any
        /// exception, including a timeout, gives false.
        /// </summary>
        public bool Send(string url)
        {
            int send_count = 0;
            try
            {
                if (sendSucpust == "吉信通")
                {
                    // The full URL, query included, is also written as the POST body in GBK.
                    // ContentLength is set from the same bytes, so it matches what is written.
                    // Timeout is in milliseconds, so this is 5 seconds.
                    HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(url);
                    Req.Timeout = 5 * 1000;
                    Req.Method = "POST";
                    Req.ContentType = "application/x-www-form-urlencoded";
                    Req.ContentLength = System.Text.Encoding.GetEncoding("GBK").GetBytes(url.ToString()).Length;
                    Stream PostData = Req.GetRequestStream();
                    PostData.Write(System.Text.Encoding.GetEncoding("GBK").GetBytes(url.ToString()), 0, System.Text.Encoding.GetEncoding("GBK").GetBytes(url.ToString()).Length);
                    PostData.Close();
                    string[] Result;
                    using (WebResponse Resp = Req.GetResponse())
                    using (Stream Steam = Resp.GetResponseStream())
                    using (StreamReader SteamRead = new StreamReader(Steam))
                    {
                        // The reply is split on '/', and the first segment must parse as an
                        // integer; for example, a reply of "3/abc" gives send_count 3 for the
                        // shared check below.
                        Result = SteamRead.ReadToEnd().Split('/');
                    }
                    if (!int.TryParse(Result[0], out send_count))
                    {
                        return false;
                    }
                }
                else if (sendSucpust == "久宁短信")
                {
                    string strResult = "";
                    // This supplier is called with a GET and answers in XML. Its result returns
                    // directly through the string overload of getErrMsg and never reaches the
                    // shared numeric check.
                    WebRequest Req = WebRequest.Create(url);
                    WebResponse wr = Req.GetResponse();
                    Stream steam = wr.GetResponseStream();
                    StreamReader sr = new StreamReader(steam);
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(sr.ReadToEnd());
                    if (xml.HasChildNodes)
                    {
                        // Only top-level nodes are checked. If no root element is named "string",
                        // strResult stays empty and that empty value is what getErrMsg judges.
                        foreach (XmlNode Node in xml.ChildNodes)
                        {
                            if (Node.Name == "string")
                            {
                                strResult = Node.InnerText;
                            }
                        }
                    }
                    steam.Close();
                    sr.Close();
                    if (string.IsNullOrEmpty(_mfb.getErrMsg(strResult, sendSucpust)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // The remaining suppliers are called with a plain GET.
                    WebRequest Req = WebRequest.Create(url);
                    string[] Result;
                    using (WebResponse Resp = Req.GetResponse())
                    using (Stream Steam = Resp.GetResponseStream())
                    using (StreamReader SteamRead = new StreamReader(Steam))
                    {
                        Result = SteamRead.ReadToEnd().Split('/');
                    }
                    if (sendSucpust == "三三得玖")
                    {
                        // A reply starting "ERROR:" fails at once, and "OK:" maps to the fixed
                        // code 200 for getErrMsg. Any other prefix leaves send_count at 0.
                        if (Result[0].StartsWith("ERROR:"))
                        {
                            return false;
                        }
                        else if (Result[0].StartsWith("OK:"))
                        {
                            send_count = 200;
                        }
                    }
                    else
                    {
                        if (!int.TryParse(Result[0], out send_count))
                        {
                            return false;
                        }
                    }
                }
                // Numeric check shared by the POST branch and the plain GET branches.
                string errMsg = _mfb.getErrMsg(send_count, sendSucpust);
                if (string.IsNullOrEmpty(errMsg))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GetSetInfo()
        {
            // The last two keys pass "" as a second argument to the lookup; the first four are
            // read without one.
            sendSucpust = _sysSetSrv.GetSystemValByVarId("mess_supplier");
            userId = _sysSetSrv.GetSystemValByVarId("link_net_user");
            userPwd = _sysSetSrv.GetSystemValByVarId("link_net_pass");
            userEnd = _sysSetSrv.GetSystemValByVarId("link_net_messname");
            linkID = _sysSetSrv.GetSystemValByVarId("link_net_id", "");
            linkRef = _sysSetSrv.GetSystemValByVarId("link_net_ref", "");
        }

        /// <summary>
        /// 替换短信内容参数
        /// </summary>
        /// <param name="content">短信内容</param>
        /// <param name="card_id">会员卡号</param>
        /// <returns>返回参数已替换短信内容</returns>
        public string replaceContent(string content, string card_id)
        {
            // Each placeholder is filled by its own query. SqlQuery binds {0} as a parameter, and
            // a null card_id is sent as an empty string. Replace changes every occurrence. With no
            // matching row, #cust and #sex stay in the text as they are.
            string sqlstr = string.Empty;
            if (content.Contains("#cust"))
            {
                sqlstr = "select vip_name from t_rm_vip_info WITH(NOLOCK) where card_id = {0}";
                DbRawSqlQuery<string> name = _rep.Database.SqlQuery<string>(sqlstr, card_id ?? string.Empty);
                if (name.Count() > 0)
                {
                    content = content.Replace("#cust", name.First());
                }
            }
            if (content.Contains("#sex"))
            {
                sqlstr = "select vip_sex from t_rm_vip_info WITH(NOLOCK) where card_id = {0}";
                DbRawSqlQuery<string> sex = _rep.Database.SqlQuery<string>(sqlstr, card_id ?? string.Empty);
                if (sex.Count() > 0)
                {
                    // Any value other than exactly "男", including null, gives "女士".
                    if ("男".Equals(sex.First()))
                    {
                        content = content.Replace("#sex", "先生");
                    }
                    else
                    {
                        content = content.Replace("#sex", "女士");
                    }
                }
            }
            if (content.Contains("#vip_grade"))
            {
                // The left join still returns a row for a member whose card_type has no match, and
                // isnull turns that into '', which the else branch removes.
                sqlstr = @"select isnull(b.[type_name],'') as vip_grade  from t_rm_vip_info a WITH(NOLOCK) left join t_rm_vip_type b on a.card_type=b.[type_id] 
                        where  a.card_id={0} ";
                DbRawSqlQuery<string> grade = _rep.Database.SqlQuery<string>(sqlstr, card_id ?? string.Empty);
                if (grade.Count() > 0 && !string.IsNullOrEmpty(grade.First()))
                {
                    content = content.Replace("#vip_grade", grade.First());
                }
                else
                {
                    content = content.Replace("#vip_grade", string.Empty);
                }
            }
            return content;
        }

        /// <summary>
        /// 批量保存短信日志
        /// </summary>
        /// <param name="region">短信状态</param>
        /// <param name="info">短信信息</param>
        public void InsertNewLog(string region, SMSInfo info)
        {
            foreach (SMSVipInfo item in info.Vips)
            {
                InsertNewLog(region, info, item);
            }
        }

        /// <summary>
        /// 保存单条短信日志
        /// </summary>
        /// <param name="region">短信状态</param>
        /// <param name="info">短信信息</param>
        /// <param name="item">会员信息</param>
        private void InsertNewLog(string region, SMSInfo info, SMSVipInfo item)
        {
            t_ms_mess_flow _mflow;
            _mflow = new t_ms_mess_flow();
            _mflow.memo = info.Title;
            var loan = info.Loan;
            if (!string.IsNullOrEmpty(loan))
            {
                loan = "[" + loan.Trim().ToString() + "]";
            }
            _mflow.mess = replaceContent(info.Content, item.CardId);
            _mflow.mobile = item.Mobile;
            _mflow.region = region;
            _mflow.send_date = Convert.ToDateTime(DateTime.Now);
            _mflow.oper_date = Convert.ToDateTime(DateTime.Now);
            _mflow.oper_id = info.OperId;
            _mflow.cust_name = item.VipName;
            _mflow.card_id = item.CardId;
            _rep.t_ms_mess_flow.Add(_mflow);
            // Saving per row means a failure partway leaves the earlier rows already stored.
            _rep.Save();
        }
    }
}
