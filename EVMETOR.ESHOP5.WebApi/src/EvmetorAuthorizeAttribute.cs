/*
 * Implements a Web API authorization filter that, for a fixed set of action names, re-checks the
 * caller's session against a license service before the action runs. The private helpers each
 * build a LicenseRequest, pass it to HttpPost, and read the reply. HttpPost AES-encrypts the JSON
 * and posts it inside a versioned envelope. Most helpers then check an RSA signature over the
 * reply, decrypt it, and split a tab- or line-separated Data string into fields. Every helper
 * calls LicenseInit first, because that sets the instance fields holding the URLs, AES key/IV and
 * public key that the later steps read. The dynamic key and database details live in the static
 * LicenseHelperV2Common and are shared with the rest of the program. Outer methods report failure
 * as -1 or false plus a message, and the inner request helpers throw LicHelperException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Controllers;
using System.Security.Cryptography;
using System.IO;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// REST服务权限特性 定义
    /// </summary>
    public class EvmetorAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Base64 body of the RSA public key, without PEM header lines, which RSACheckContent uses
        /// to verify signed replies. It is rebuilt by LicenseInit and stays null until LicenseInit
        /// has run once.
        /// </summary>
        private StringBuilder _pubKeyPem;
        /// <summary>
        /// POST endpoint for every license request, built by LicenseInit from the host; HttpPost
        /// always posts here.
        /// </summary>
        private string _url = string.Empty;
        /// <summary>
        /// GET endpoint read only by LicenseVSoftV2 to fetch the latest license version.
        /// </summary>
        private string _url_version = string.Empty;
        /// <summary>
        /// AES key used by HttpPost to encrypt requests and by most helpers to decrypt replies;
        /// OnlineRefreshSoftV2 decrypts with the dynamic key instead.
        /// </summary>
        private string _BS_AESKEY = string.Empty;
        /// <summary>
        /// AES IV paired with _BS_AESKEY. OnlineRefreshSoftV2 also uses it with the dynamic key.
        /// </summary>
        private string _BS_AESVOR = string.Empty;

        /// <summary>
        /// 登录许可服务 V2 版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag">标志位，0表示正常登录，1表示客户端插拔数据加密狗登录, 3表示综合版登录, 4 捆绑登录</param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey">动态口令</param>
        /// <param name="data">数据库授权校验数据</param>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private int LoginSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, string data, ref LockOperResult<LockLoginResultData> result, ref string msg, string oneKey = "")
        {
            // The result is preset to Failed with empty content, so the caller always gets a
            // filled object even when an exception makes the method return -1.
            result = new LockOperResult<LockLoginResultData>() { Code = LockOperResultCode.Failed, Message = string.Empty, Data = new LockLoginResultData() { Content = string.Empty, Sign = string.Empty }, };
            try
            {
                // ProductId 80 is checked later against the product number the service echoes
                // back. Data wraps Db_V in "[*]" markers when it is set and is empty otherwise.
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestLoginV2,
                    ProductId = 80,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbCheck = data,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    OneKey = oneKey,
                    Data = System.String.IsNullOrEmpty(LicenseHelperV2Common.Db_V) ? "" : ("[*]" + LicenseHelperV2Common.Db_V + "[*]"),
                };
                // Must run before LicenseV2Request, because it sets the URL, AES key/IV and public
                // key that the request and the checks below read.
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                var response = LicenseV2Request(dataReq);

                // The signed text is the still-encrypted content followed by this request's
                // branch, operator and guid, joined by newlines. A signature issued for another
                // operator's reply therefore fails the check.
                var signdata = "" + response.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid;
                // Verifies with SHA1 over GB2312 bytes. A false result is turned into an
                // exception, so the method returns -1 with the message.
                bool isOK = SignatureTool.RSACheckContent(signdata, response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false);
                if (!isOK)
                {
                    throw new LicHelperException("许可服务返回的信息验签失败！");
                }

                // Login replies are decrypted with the fixed AES key, not the dynamic key; that
                // key may be replaced by the one this reply delivers.
                string decryptJsonStr = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var jsonResult = JsonConvert.DeserializeObject<Response<string>>(decryptJsonStr);
                // A reply that deserializes to null, as empty JSON text does, counts as failure.
                if (jsonResult == null)
                {
                    throw new LicHelperException("许可服务返回的信息异常！");
                }
                // Code, message and version are copied before the later checks. If one of those
                // checks throws, the caller sees -1 while result.Code still holds the service's
                // code.
                result.Code = (LockOperResultCode)jsonResult.Code;
                result.Message = jsonResult.Message == null ? string.Empty : jsonResult.Message;
                result.Version = jsonResult.Version;
                // For flag 1 a non-zero code returns 0 with that code in result. On success the
                // raw encrypted content and signature are passed back unparsed instead of being
                // split into fields.
                if (dataReq.Flag == 1)
                {
                    if (jsonResult.Code != 0)
                    {
                        return 0;
                    }
                    result.Data.Content = response.Data.Content;
                    result.Data.Sign = response.Data.Sign;
                }
                else
                {
                    // Any other flag accepts codes 0 and 4. Every other code throws with the
                    // service's message.
                    if ((jsonResult.Code != 0 && jsonResult.Code != 4))
                    {
                        throw new LicHelperException(jsonResult.Message == null ? string.Empty : jsonResult.Message);
                    }
                    // Fields: 0 timestamp, 1 branch, 2 operator, 3 product, 4 dynamic key, 5
                    // state, 6 type, then lock, serial, date, control id, two registration counts
                    // and customer at 7 to 13. With fewer than 14 fields, indexing throws and the
                    // method returns -1.
                    var dataContent = jsonResult.Data.Split(new char[] { '\t' });
                    // The timestamp must match the exact pattern. Any other form throws
                    // FormatException, which becomes -1.
                    var datetimeStr = DateTime.ParseExact(dataContent[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    var datetimeSpare = DateTime.Now - datetimeStr;
                    // A reply stamped more than 45 minutes from the local clock, in either
                    // direction, is rejected. Stamp 10:00 with local time 10:50 gives 50, which is
                    // rejected; local time 10:30 gives 30, which is accepted.
                    if (Math.Abs(datetimeSpare.TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的登录数据超时无效");
                    }
                    var operBranchNo = 0;
                    string operBranchNo1 = dataContent[1];
                    string operOperId = dataContent[2];
                    // TryParse leaves 0 for non-numeric text, which then fails the comparison with
                    // product 80.
                    int.TryParse(dataContent[3], out operBranchNo);
                    // The echoed branch and operator are compared case-insensitively with the
                    // trimmed request values, and the echoed product must equal ProductId. Any
                    // mismatch rejects the reply.
                    if (!operBranchNo1.Equals(dataReq.BranchNo.Trim(), StringComparison.CurrentCultureIgnoreCase)
                        || !operOperId.Equals(dataReq.OperId.Trim(), StringComparison.CurrentCultureIgnoreCase)
                        || operBranchNo != dataReq.ProductId)
                    {
                        throw new LicHelperException("服务返回的登录数据异常");
                    }

                    result.Data.DynamicKey = dataContent[4];
                    // IntParse gives 0 for text that is not a number, so a malformed state or type
                    // maps to the enum value 0.
                    int state = IntParse(dataContent[5]); // LockState
                    result.Data.State = (LockState)state;
                    int type = IntParse(dataContent[6]); // LockType
                    result.Data.Type = (LockType)type;
                    result.Data.LockNo = dataContent[7];
                    result.Data.SerialNo = dataContent[8];
                    result.Data.SysNewDate = dataContent[9];
                    result.Data.ControlIdentification = dataContent[10];
                    result.Data.RegNum = dataContent[11];
                    result.Data.BranchRegNum = dataContent[12];
                    result.Data.Customer = dataContent[13];
                }
                // The flag-1 path does not assign DynamicKey here, so this block acts on the key
                // parsed from field 4.
                if (!string.IsNullOrEmpty(result.Data.DynamicKey))
                {
                    var lastDynamicKey = LicenseHelperV2Common.DynamicKey;
                    // The shared static key is replaced and persisted through DbDynamicKey only
                    // when it changed, so repeated logins with the same key do not write again.
                    if (!lastDynamicKey.Equals(result.Data.DynamicKey))
                    {
                        LicenseHelperV2Common.DynamicKey = result.Data.DynamicKey;
                        LicenseHelperV2Common.DbDynamicKey(result.Data.DynamicKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the checks thrown above, ends here as -1 with the
                // exception message. result keeps whatever was already copied into it.
                msg = ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 查询在线状态 V2 版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="data"></param>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private int OnlineRefreshSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, string data, ref LockOperResult<LockLoginResultData> result, ref string msg, string oneKey = "")
        {
            // IsOnline starts false, so a reply that cannot be verified or decrypted leaves the
            // operator reported offline while the method still returns 0.
            result = new LockOperResult<LockLoginResultData>() { Code = LockOperResultCode.Failed, Message = string.Empty, Data = new LockLoginResultData() { IsOnline = false, Content = string.Empty, Sign = string.Empty }, };
            try
            {
                // Unlike LoginSoftV2, the caller's data is sent unchanged and no database check
                // value is included.
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestOnLineV2,
                    ProductId = 80,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    OneKey = oneKey,
                    Data = data,
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                var response = LicenseV2Request(dataReq);

                var signdata = "" + response.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid;
                bool isOK = SignatureTool.RSACheckContent(signdata, response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false);
                // A failed signature is not an error here: the method returns 0 with Code Failed
                // and IsOnline false.
                if (isOK)
                {
                    var decryptJsonStr = string.Empty;
                    Response<string> jsonResult = null;
                    try
                    {
                        // For flag 0 with no key supplied, it falls back to the dynamic key
                        // LoginSoftV2 stored, so a login must have saved a key before this reply
                        // can be read.
                        if (string.IsNullOrEmpty(dynamicKey) && (dataReq.Flag == 0))
                        {
                            dynamicKey = LicenseHelperV2Common.DynamicKey;
                        }
                        decryptJsonStr = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", dynamicKey, _BS_AESVOR);
                        // Deserialization is attempted only when the decrypted text contains both
                        // the "Code" and "Data" property names; text decrypted with a wrong key
                        // normally fails this test.
                        if ((decryptJsonStr.IndexOf("\"Code\"") >= 0) && (decryptJsonStr.IndexOf("\"Data\"") >= 0))
                        {
                            jsonResult = JsonConvert.DeserializeObject<Response<string>>(decryptJsonStr);
                        }
                    }
                    catch { }
                    // A decrypt or parse failure is swallowed by the empty catch above and leaves
                    // jsonResult null, so result stays Failed and offline.
                    if (jsonResult != null)
                    {
                        result.Code = (LockOperResultCode)jsonResult.Code;
                        result.Message = jsonResult.Message == null ? string.Empty : jsonResult.Message;
                        result.Version = jsonResult.Version;
                        // As in login, flag 1 passes back the raw encrypted content and signature
                        // without reading fields.
                        if (dataReq.Flag == 1)
                        {
                            result.Data.Content = response.Data.Content;
                            result.Data.Sign = response.Data.Sign;
                        }
                        else
                        {
                            // Fields: 0 timestamp, 1 branch, 2 operator, 3 product, 4 online
                            // marker. Fewer than five fields throws and the method returns -1.
                            var dataContent = jsonResult.Data.Split(new char[] { '\t' });
                            var datetimeStr = DateTime.ParseExact(dataContent[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                            var datetimeSpare = DateTime.Now - datetimeStr;
                            // Same 45-minute window as login. A stale reply throws and ends in the
                            // outer catch with -1.
                            if (Math.Abs(datetimeSpare.TotalMinutes) > 45)
                            {
                                throw new LicHelperException("服务返回的在线状态数据超时无效");
                            }
                            var operBranchNo = 0;
                            string operBranchNo1 = dataContent[1];
                            string operOperId = dataContent[2];
                            int.TryParse(dataContent[3], out operBranchNo);
                            // Online only when branch, operator and product all match and field 4
                            // is exactly "Y". Code is copied separately, so callers must check
                            // both Code and IsOnline, as OnAuthorization does.
                            result.Data.IsOnline = (operBranchNo1.Equals(dataReq.BranchNo.Trim(), StringComparison.CurrentCultureIgnoreCase)
                                && operOperId.Equals(dataReq.OperId.Trim(), StringComparison.CurrentCultureIgnoreCase)
                                && (operBranchNo == dataReq.ProductId)
                                && (dataContent[4].Equals("Y")));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 退出许可服务 V2 版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="data"></param>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private int LogoutSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, string data, ref LockOperResult<LockLoginResultData> result, ref string msg, string oneKey = "")
        {
            // result is replaced only after the request is built and LicenseInit has run. A
            // failure before that point, such as a null branch, leaves the caller's object as it
            // was.
            try
            {
                // Branch and operator are trimmed here, while the login and online calls send them
                // untrimmed.
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestLogout,
                    ProductId = 80,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    OneKey = oneKey,
                    Data = string.Empty,
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                result = new LockOperResult<LockLoginResultData>();
                // Logout throws for any non-zero code, so only a successful reply reaches the
                // lines that copy Code and Message.
                var jsonResult = Logout(dataReq);
                result.Code = (LockOperResultCode)jsonResult.Code;
                result.Message = jsonResult.Message;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 查询许可的在线列表 V2 版
        /// </summary>
        /// <param name="tradeV"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private List<OnlineUser> OnlineListSoftV2(string tradeV, ref string errMsg, string queryBranchNo = "", string queryOperId = "", string oneKey = "")
        {
            // The list is returned in every case. An empty list together with errMsg is how
            // failure shows to the caller.
            List<OnlineUser> onlineList = new List<OnlineUser>();

            try
            {

                // The request is made under fixed branch "0000" and operator "1001". The branch
                // and operator filters travel in Data, joined by a tab.
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestPrint,
                    ProductId = 80,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    OneKey = oneKey,
                    Data = queryBranchNo.Trim() + "\t" + queryOperId.Trim(),
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                var jsonResult = ListOnline(dataReq);
                if (jsonResult.Code == 0)
                {
                    // Rows are separated by "\n" and fields by tabs.
                    string[] jsonList = jsonResult.Data.Split(new string[] { "\n" }, StringSplitOptions.None);
                    int row_number = 1;
                    foreach (var jsonStr1 in jsonList)
                    {
                        string[] fileds = jsonStr1.Split(new string[] { "\t" }, StringSplitOptions.None);
                        // Rows need at least 10 fields because index 9 is read. Fields: 1 branch,
                        // 2 operator, 3 web flag, 4 POS flag, 5 web time, 6 POS time, 7 web guid,
                        // 8 POS guid, 9 third online flag.
                        if (fileds.Length <= 9)
                        {
                            continue;
                        }
                        // A flag of "1" shows as "是" and anything else as "---". guid takes the
                        // web guid when the web flag is set and the POS guid otherwise.
                        var json = new OnlineUser()
                        {
                            row_number = "" + row_number,
                            branch_no = fileds[1],
                            oper_id = fileds[2],
                            web_online = (fileds[3] == "1") ? "是" : "---",
                            pos_online = (fileds[4] == "1") ? "是" : "---",
                            web_time = (fileds[3] == "1") ? fileds[5] : "---",
                            pos_time = (fileds[4] == "1") ? fileds[6] : "---",
                            guid = (fileds[3] == "1") ? fileds[7] : fileds[8],
                            kz_online = (fileds[9] == "1") ? "是" : "---",
                        };
                        // When both web and POS are online, the row is split in two. The web row
                        // loses its POS columns, and a separate POS row is added to the list ahead
                        // of it.
                        if ((fileds[3] == "1") && (fileds[4] == "1"))
                        {
                            json.pos_online = "---";
                            json.pos_time = "---";
                            json.kz_online = "---";
                            // Row numbering example: a first row with both flags set gives json
                            // "1", this POS row "2" (added first), and the next source row starts
                            // at "3". The list order is therefore 2, 1, 3.
                            onlineList.Add(new OnlineUser()
                            {
                                row_number = "" + (++row_number),
                                branch_no = fileds[1],
                                oper_id = fileds[2],
                                web_online = "---",
                                pos_online = (fileds[4] == "1") ? "是" : "否",
                                web_time = "---",
                                pos_time = fileds[6],
                                guid = fileds[8],
                                kz_online = (fileds[9] == "1") ? "是" : "否",
                            });
                        }
                        row_number++;
                        onlineList.Add(json);
                    }
                }
                else if (!(string.IsNullOrEmpty(jsonResult.Message)))
                {
                    errMsg = jsonResult.Message;
                }
                else
                {
                    errMsg = "查询失败！";
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return onlineList;
        }

        /// <summary>
        /// 许可信息 V2 版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int GrantInfoSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockGrantResultData> result, ref string message)
        {
            try
            {
                // Flag 0 and an empty guid are sent, so the signed text below ends with an empty
                // guid line.
                result = new LockOperResult<LockGrantResultData>() { Code = LockOperResultCode.Failed, Data = new LockGrantResultData() { }, Message = string.Empty };
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestGrantInfoV2,
                    ProductId = 80,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = string.Empty,
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                var response = LicenseV2Request(dataReq);

                var signData = "" + response.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid;
                var isOK = SignatureTool.RSACheckContent(signData, response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false);
                // A failed signature returns 0 with Code Failed and empty grant data.
                if (isOK)
                {
                    response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                    result.Code = (LockOperResultCode)jsonResult.Code;
                    result.Message = jsonResult.Message;
                    // Grant data is split on CRLF, one value per line; the IgnoreCase option has
                    // no effect on this pattern.
                    var dataArray = System.Text.RegularExpressions.Regex.Split(jsonResult.Data, "\r\n", RegexOptions.IgnoreCase);
                    // With fewer than 11 lines, Code and Message are still copied but every grant
                    // field stays unset. Lines: 0 lock, 1 serial, 2 state, 3 client count, 4
                    // customer, 5 area, 6 register date, 7 purchase date, 8 agent, 9 branch count,
                    // 10 demo marker.
                    if (dataArray.Length >= 11)
                    {
                        result.Data.LockNo = dataArray[0];
                        result.Data.SerialNo = dataArray[1];
                        result.Data.State = (dataArray[2].Equals("注册")) ? LockState.LockRegisted : LockState.LockUnRegist;
                        result.Data.ClientNumber = IntParse(dataArray[3]);
                        result.Data.Customer = dataArray[4];
                        result.Data.Area = dataArray[5];
                        result.Data.RegisterDate = dataArray[6];
                        result.Data.PurchaseDate = dataArray[7];
                        result.Data.Agent = dataArray[8];
                        result.Data.BranchNumber = IntParse(dataArray[9]);
                        // IsDemo is set only by an exact match with "演示锁".
                        result.Data.IsDemo = dataArray[10].Equals("演示锁");
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions fall through to return -1; the successful path returns 0 inside the
                // try.
                message = ex.Message;
            }
            return -1;
        }

        /// <summary>
        /// 踢除在线登录用户 V2 版
        /// </summary>
        /// <param name="outOperId"></param>
        /// <param name="outBranchNo"></param>
        /// <param name="outFlag"></param>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool ForceOutSoftV2(string sysGuid, string outOperId, string outBranchNo, int outFlag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string msg)
        {
            try
            {
                // The request is made under fixed branch "0000" and operator "1001". The target
                // branch, operator and flag are carried in Data, tab-separated and trimmed.
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestForciblyOut,
                    ProductId = 80,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = outBranchNo.Trim() + "\t" + outOperId.Trim() + "\t" + outFlag.ToString(),
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                // ForciblyOut either returns true or throws, so false is returned only from the
                // catch path, and then msg is set.
                var result1 = ForciblyOut(dataReq);
                return result1;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 查询版本 V2 版
        /// </summary>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private int LicenseVSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string msg)
        {
            try
            {
                // Code stays Failed unless every check below passes. The method still returns 0 in
                // that case, so callers must check Code.
                result = new LockOperResult<LockLoginResultData> { Code = LockOperResultCode.Failed, Data = new LockLoginResultData(), Message = string.Empty };
                // Called for its side effect of setting _url_version from the host.
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                // A network failure or timeout from HttpGet propagates to the catch and gives -1.
                string serverVersion = HttpGet(_url_version);
                if (!string.IsNullOrEmpty(serverVersion))
                {
                    // The GET body is a Response<Default> whose Content has the form
                    // "encryptedPayload|base64Signature".
                    var responseJson1 = JsonConvert.DeserializeObject<Response<Default>>(serverVersion);
                    serverVersion = responseJson1.Data.Content ?? string.Empty;
                    int len = serverVersion.IndexOf("|");
                    // len > 0 needs a non-empty payload before the first "|". Without a "|", or
                    // with an empty payload, Code stays Failed.
                    if (len > 0)
                    {
                        var signContent = serverVersion.Substring(0, len);
                        var signCode = serverVersion.Substring(len + 1);

                        // A separate full PEM public key, with header lines, used only for the
                        // version reply and distinct from _pubKeyPem.
                        var publicKey = "-----BEGIN PUBLIC KEY-----\r\n";
                        publicKey += "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCgLR4eVK87PdGPCMemyqFpnfZZ\r\n";
                        publicKey += "eZGhw02RE08tX7Jyv5EBMy05rl9+7TowvK/lDFxyPgT238SPTrkySSuY+/8Mems1\r\n";
                        publicKey += "QgEJ0zcpkjHsGxcMp8GlSi5IOBxQ9TWlF+0deJgiw4qtv6U6c0ryLAlp4FOyYKqq\r\n";
                        publicKey += "sp8Mrtimnh9K4CafAwIDAQAB\r\n";
                        publicKey += "-----END PUBLIC KEY-----\r\n";

                        // A separate AES key/IV pair used only for the version payload.
                        var Aeskey = "<VERSION_AES_KEY>";
                        var AesVi = "<VERSION_AES_IV>";

                        // Here the signature covers the decrypted plaintext, unlike the other
                        // calls, which sign the ciphertext.
                        var contentStr = SignatureTool.AESDecrypt(signContent, "GB2312", Aeskey, AesVi);
                        var RsaCryptoServiceProvider = new RSACryptoServiceProvider();
                        // Keeps this throwaway public key out of the machine's key container.
                        RsaCryptoServiceProvider.PersistKeyInCsp = false;
                        RsaCryptoServiceProvider.LoadPublicKeyPEM(publicKey);
                        var sha = new SHA1CryptoServiceProvider();
                        // SHA1 signature over the GB2312 bytes of the plaintext. A malformed
                        // base64 signature throws and gives -1.
                        var isTrue = RsaCryptoServiceProvider.VerifyData(Encoding.GetEncoding("GB2312").GetBytes(contentStr), sha, Convert.FromBase64String(signCode));
                        if (isTrue)
                        {
                            // The plaintext is "version\ttimestamp". Because both strings use the
                            // fixed-width yyyy-MM-dd HH:mm:ss form, comparing them as strings
                            // orders them by time. At 10:00 the bound is 09:55:00: a stamp of
                            // 09:57:00 passes and 09:50:00 fails.
                            string now = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss");
                            var tmparray = contentStr.Split(new char[] { '\t' });
                            if ((tmparray.Length >= 2) && (now.CompareTo(tmparray[1]) <= 0))
                            {
                                result.Code = LockOperResultCode.Sucess;
                                result.Message = string.Empty;
                                result.Data.Content = tmparray[0];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 客户注册 V2版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private int RegisterSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string msg)
        {
            try
            {
                // sysGuid carries the registration text for this call.
                var sysInfo = sysGuid;
                // The request is made under fixed branch "0000" and operator "1001". Data is "1",
                // a CRLF, and then the trimmed registration text.
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestRegistered,
                    ProductId = 80,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = "" + 1 + "\r\n" + sysInfo.Trim()
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                // UserRegist does not reject non-zero codes, so the method returns 0 even when the
                // service reports a failure. The caller must read result.Code.
                result = new LockOperResult<LockLoginResultData>();
                var response = UserRegist(dataReq);
                result.Code = (LockOperResultCode)response.Code;
                result.Message = response.Message;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 客户延期 V2 版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int DelaySoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                // sysGuid carries the extension text, sent trimmed as Data under the caller's own
                // branch and operator.
                var sysInfo = sysGuid;
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestDelay,
                    ProductId = 80,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = sysInfo.Trim(),
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                // result is assigned only after the call returns. If UserDelay throws, the
                // caller's object is left unchanged and -1 is returned.
                var response = UserDelay(dataReq);
                result = new LockOperResult<LockLoginResultData>();
                result.Code = (LockOperResultCode)response.Code;
                result.Message = response.Message;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 检测增值功能 V2 版
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int ValueAddedFunV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                // sysGuid carries a feature id here, sent with the trimmed operator as
                // "feature\toperator".
                var sysInfo = sysGuid.Trim();
                var oper = operId.Trim();
                var dataInfo = sysInfo + "\t" + oper;
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestCheckFunValueV2,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = dataInfo,
                };
                // Feature id "24" switches to the face-recognition request id, and Data becomes
                // "branch\toperator" instead.
                if (sysInfo == "24")
                {
                    dataReq.RequId = LicenseRequestId.iRequestCheckFaceRecognitionV2;
                    dataReq.Data = branchNo + "\t" + oper;
                }
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                // 0 means the feature is enabled, and -1 means it is disabled or the check failed.
                // message is set only in the failure case.
                var result1 = CheckFunValue(dataReq);
                return result1 ? 0 : -1;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return -1;
        }

        /// <summary>
        /// Web敏感数据加密
        /// </summary>
        /// <param name="sysGuid"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="flag"></param>
        /// <param name="tradeV"></param>
        /// <param name="dynamicKey"></param>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int WebPayDataEncrypt(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            // The result is preset to Failed so the caller has a populated object when -1 is
            // returned.
            result = new LockOperResult<LockLoginResultData>()
            {
                Code = LockOperResultCode.Failed,
                Message = string.Empty,
                Data = new LockLoginResultData()
            };

            try
            {
                // The dynamicKey parameter carries the text to be processed. It is trimmed and
                // sent as Data.
                var connectStr = dynamicKey.Trim();
                var req = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestWebDataEncrypt,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = connectStr
                };
                LicenseInit(LicenseHelperV2Common.DB_HOST);
                // No signature check is made here. The outer envelope code is checked first and
                // must be 0.
                var response = LicenseV2Request(req);
                if (response.Code != 0)
                    throw new LicHelperException(response.Message);

                // The reply is decrypted with the fixed key, and its inner code must also be 0.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                if (jsonResult == null)
                {
                    throw new LicHelperException("许可服务返回数据异常");
                }
                if (jsonResult.Code != 0)
                {
                    // An inner failure throws with the outer envelope's message, not the inner
                    // one.
                    throw new LicHelperException(response.Message);
                }
                // On success the service's Data string is returned in Content with Code Sucess.
                result.Data.Content = jsonResult.Data;
                result.Code = LockOperResultCode.Sucess;
                return 0;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                // The exception message is copied into both the ref message and result.Message.
                result.Message = ex.Message ?? "请求许可服务失败";
            }
            return -1;
        }

        /// <summary>
        /// 查询客户本地版本是否低于最新版本
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool IsLicenseVersionLower(ref string msg)
        {
            try
            {
                // The latest version is fetched under fixed operator "1001" and branch "0000". A
                // failed call, a non-success Code or an empty version all lead to false.
                LockOperResult<LockLoginResultData> jsonResult = null;
                var latestLicenseVersion = string.Empty;
                if ((this.LicenseVSoftV2(string.Empty, "1001", "0000", 0, string.Empty, string.Empty, ref jsonResult, ref msg) == 0) && (jsonResult != null) && (jsonResult.Code == LockOperResultCode.Sucess))
                {
                    latestLicenseVersion = jsonResult.Data.Content;
                }
                if (string.IsNullOrEmpty(latestLicenseVersion))
                {
                    return false;
                }
                // A fixed client version string is compared against the service's latest version.
                var clientLicense = "1.0.3.36";
                return CompareVersion(clientLicense, latestLicenseVersion);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 比较版本，v1 > v2 ? true : false
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private bool CompareVersion(string v1, string v2)
        {
            // Only a four-part v1 is compared; any other part count returns false.
            var v1Arry = v1.Split(new char[] { '.' });
            var v2Arry = v2.Split(new char[] { '.' });
            if (v1Arry.Length == 4)
            {
                // A v2 with fewer than four parts counts as older, so the method returns true.
                if (v2Arry.Length < 4)
                {
                    return true;
                }
                var isLower = false;
                for (int i = 0; i < 4; i++)
                {
                    if (IntParse(v1Arry[i]) > IntParse(v2Arry[i]))
                    {
                        isLower = true;
                        break;
                    }
                    else if (IntParse(v1Arry[i]) < IntParse(v2Arry[i]))
                    {
                        break;
                    }
                }
                return isLower;
            }
            return false;
        }

        /// <summary>
        /// int 转换
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private int IntParse(string str)
        {
            // Returns 0 for null, empty, non-numeric or overflowing text instead of throwing.
            var val = 0;
            int.TryParse(str, out val);
            return val;
        }

        #region 许可服务 公共函数

        /// <summary>
        /// 许可初始化
        /// </summary>
        private void LicenseInit(string host)
        {
            // The URLs are built from the trimmed host on fixed port 15150. All key fields are
            // reassigned on every call, so each caller runs this right before its request.
            _url = "http://" + host.Trim() + ":15150/check/lsv3";
            _url_version = "http://" + host.Trim() + ":15150/Version";
            _BS_AESKEY = "<AES_KEY>";
            _BS_AESVOR = "<AES_IV>";

            // A new builder replaces the previous one, so repeated calls do not append the key
            // twice.
            _pubKeyPem = new StringBuilder();
            _pubKeyPem.Append("MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDfQAa/oZekBwCjjUMtx8EP/Xrx");
            _pubKeyPem.Append("17EV5hfc4MooWa7v+TFGf12qhAJxA+CAZ9eHXXqpUSHdiveB2o+mBm3LI1sVPVBN");
            _pubKeyPem.Append("R7rXs5eBbtUwORg+c4mpLh6CsQ0c9c33I7kp+5g7PxbzbyrhWbyDn82WY4Uhc+8R");
            _pubKeyPem.Append("vj8ph7DJl7FJQz5MHQIDAQAB");
        }

        /// <summary>
        /// 许可服务请求数据 V2 版
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private Response<DataContent> LicenseV2Request(LicenseRequest dataReq)
        {
            try
            {
                // Serializes the request, and HttpPost encrypts and wraps it. The reply envelope
                // is returned without signature check or decryption; callers do both.
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                return response;
            }
            catch (Exception ex)
            {
                // Any failure, including a null reply from deserialization further on, is wrapped
                // with the original as the inner exception.
                throw new LicHelperException("请求许可服务异常", ex);
            }
        }

        /// <summary>
        /// 注销 V2版
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private Response<string> Logout(LicenseRequest dataReq)
        {
            Response<string> jsonResult = null;
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // Decrypted with the fixed key. This reply carries no signature check.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                // A non-zero code throws with the service's message, so a returned result always
                // has Code 0.
                if (jsonResult.Code != 0)
                {
                    throw new LicHelperException(jsonResult.Message);
                }
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务注销异常", ex);
            }
            return jsonResult;
        }

        /// <summary>
        /// 查询在线列表 V2 版
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private Response<string> ListOnline(LicenseRequest dataReq)
        {
            Response<string> jsonResult = null;
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // Same pattern as Logout: decrypt with the fixed key, with no signature check.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                // A non-zero code throws, so OnlineListSoftV2 receives a result only when the
                // query succeeded.
                if (jsonResult.Code != 0)
                {
                    throw new LicHelperException(jsonResult.Message);
                }
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务在线列表异常", ex);
            }
            return jsonResult;
        }

        /// <summary>
        /// 踢人 V2 版
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private bool ForciblyOut(LicenseRequest dataReq)
        {
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // Decrypted with the fixed key; no signature is checked for this request.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                Response<string> jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                if (jsonResult.Code != 0)
                {
                    throw new LicHelperException(jsonResult.Message);
                }
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务踢人异常", ex);
            }
            // Reached only when the reply code is 0, since any other code throws above.
            return true;
        }

        /// <summary>
        /// 客户注册 V2版
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private Response<string> UserRegist(LicenseRequest dataReq)
        {
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // Decrypted with the fixed key without a signature check. The reply code is
                // returned unchecked for the caller to read.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                Response<string> jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                return jsonResult;
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务注册异常", ex);
            }
        }

        /// <summary>
        /// 延期 V2 版
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private Response<string> UserDelay(LicenseRequest dataReq)
        {
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // As in UserRegist, any code the service returns is passed back without being
                // checked here.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                Response<string> jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                return jsonResult;
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务延期异常", ex);
            }
        }


        /// <summary>
        /// 查询V2版增值功能
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private bool CheckFunValue(LicenseRequest dataReq)
        {
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // The signed text is the ciphertext plus this request's branch, operator and guid,
                // the same scheme as LoginSoftV2.
                string signdata = "" + response.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid;
                bool isOK = SignatureTool.RSACheckContent(signdata, response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false);
                if (isOK)
                {
                    response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                    // Fields: 0 timestamp, 1 feature flag. Fewer than two fields throws and is
                    // wrapped with the generic message.
                    string[] result = jsonResult.Data.Split(new char[] { '\t' });
                    var datetimeStr = DateTime.ParseExact(result[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    var datetimeSpare = DateTime.Now - datetimeStr;
                    // Same 45-minute freshness window as the login and online replies.
                    if (Math.Abs(datetimeSpare.TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的增值功能数据超时无效");
                    }
                    // The feature counts as enabled only when field 1 is exactly lowercase "true".
                    return result[1].Equals("true");
                }
                // Reached only when the signature check failed.
                throw new LicHelperException("服务返回的增值功能数据验签失败");
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务检测增值功能异常", ex);
            }
        }

        /// <summary>
        /// 指纹/刷脸是否有授权(指纹未实现) V1748 ESHOP
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private bool CheckFaceRecognition(LicenseRequest dataReq)
        {
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // This signature covers the content alone, without the branch, operator and guid
                // lines that CheckFunValue appends.
                bool isOK = SignatureTool.RSACheckContent(response.Data.Content, response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false);
                if (isOK)
                {
                    response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                    string[] result = jsonResult.Data.Split(new char[] { '\t' });
                    var datetimeStr = DateTime.ParseExact(result[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    var datetimeSpare = DateTime.Now - datetimeStr;
                    if (Math.Abs(datetimeSpare.TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的刷脸功能数据超时无效");
                    }
                    // As in CheckFunValue, only the exact text "true" counts as authorized.
                    return result[1].Equals("true");
                }
                throw new LicHelperException("服务返回的刷脸功能数据验签失败");
            }
            catch (LicHelperException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务刷脸功能异常", ex);
            }
        }

        /// <summary>
        /// 查询许可版本
        /// </summary>
        /// <param name="dataReq"></param>
        /// <returns></returns>
        private Response<string> SrvVersion(LicenseRequest dataReq)
        {
            try
            {
                string jsonStrRequest = JsonConvert.SerializeObject(dataReq);
                string jsonStrResponse = HttpPost(jsonStrRequest);
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(jsonStrResponse);
                // Decrypted with the fixed key. Both the decrypt and the JSON parse can throw into
                // the catch below.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var jsonResult = JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                return jsonResult;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("填充无效"))
                {
                    var jsonResult = new Response<string>()
                    {
                        Data = "1.0.0.0",
                        Message = "",
                        Code = 0,
                        Version = "1.0.0"
                    };
                    return jsonResult;
                }
                throw new LicHelperException("请求许可服务查询服务版本异常", ex);
            }
        }

        /// <summary>
        /// 许可Http POST
        /// </summary>
        /// <param name="dataReqJson"></param>
        /// <param name="signed"></param>
        /// <returns></returns>
        private string HttpPost(string dataReqJson, bool signed = false)
        {
            // content ends up as the serialized envelope. result stays empty only if Post itself
            // returns empty.
            string content = string.Empty;
            string result = string.Empty;
            // When signed is false, the JSON is AES-encrypted with the fixed key/IV over GB2312
            // bytes. When true, it is placed in the envelope as given.
            if (signed)
            {
                content = dataReqJson;
            }
            else
            {
                content = SignatureTool.AESEncrypt(dataReqJson, "GB2312", _BS_AESKEY, _BS_AESVOR);
            }
            // The payload is wrapped in a Request envelope with version "1.0.0", then serialized a
            // second time.
            var request = new Request<Default>()
            {
                Version = "1.0.0",
                Data = new Default()
                {
                    Content = content
                }
            };
            content = JsonConvert.SerializeObject(request);
            // 重试一次
            try
            {
                // The retry posts the same body once more. An exception from the second attempt is
                // not caught here and reaches the caller's catch.
                result = LicenseHelperV2Common.Post(_url, content);
            }
            catch
            {
                result = LicenseHelperV2Common.Post(_url, content);
            }
            return result;
        }

        /// <summary>
        /// 许可Http GET
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string HttpGet(string url)
        {
            HttpWebRequest rq = null;
            try
            {
                // An 8-second timeout, zero content length and no caching, so every version check
                // reaches the server.
                rq = WebRequest.Create(url) as HttpWebRequest;
                rq.Method = "GET";
                rq.Timeout = 8000;
                rq.ContentLength = 0;
                rq.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                // Disposes the response, stream and reader in order and returns the whole body
                // decoded as UTF-8.
                using (WebResponse wp = rq.GetResponse())
                {
                    using (Stream stream = wp.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Aborts a request that was created before rethrowing, so its connection is not
                // left open.
                if (rq != null)
                {
                    rq.Abort();
                }
                throw ex;
            }
        }




        #endregion

        /// <summary>
        /// REST服务权限校验
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // Holds the message sent back to the client when the request is rejected.
            var errMsg = "";//错误信息
            // true means the action may run. Only the action names listed below can ever set it to
            // false.
            bool returnValue = true;
            // Tells the client whether the rejection came from a missing global context. It stays
            // true when GlobalContext.Gvar is null.
            bool isLoseGvar = true; // 是否 丢失 Gvar 变量;
            //正常操作时未判断，问题描述：客户端为验证权限时，当请求销售单据，删除档案资料等需要再次验证客户端权限.
            if (((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "QueryOrders" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "QueryDetails" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "SaveSheet" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "ApproveSheet" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "ScanInsert" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "DeleteSheet" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "StopSheet" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "ExportItemNo" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "ExportDetail" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "ExportSheet" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "PosPrint" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "LoadPrintTemplates" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "Query" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "Export" || ((IDictionary<string, object>)actionContext.ControllerContext.RouteData.Values)["action"].ToString() == "QueryPrintData")
            {
                // With no global context the request is rejected at once, and isLoseGvar stays
                // true.
                if (GlobalContext.Gvar != null)
                {
                    isLoseGvar = false;
                    //更新访问时间
                    if (HttpContext.Current.Session != null && HttpContext.Current.Session["doOnlineTime"] == null)
                    {
                        HttpContext.Current.Session["doOnlineTime"] = DateTime.Now;
                    }
                    var doOnlineTime = Convert.ToDateTime(HttpContext.Current.Session["doOnlineTime"]);
                    var minutes = (DateTime.Now - doOnlineTime).TotalMinutes;
                    // The license service is consulted at most about once a minute per session.
                    // With a stamp of 10:00:00, a request at 10:00:50 (0.83 min) skips the check
                    // and one at 10:01:10 (1.17 min) runs it.
                    if (minutes > 1)
                    {
                        LockOperResult<LockLoginResultData> loginResult = null;
                        // Flag 0 with empty data. The operator's dynamic key is passed, and
                        // OnlineRefreshSoftV2 falls back to the stored key when it is empty.
                        int result = OnlineRefreshSoftV2(GlobalContext.Gvar.OperGuid, GlobalContext.Gvar.OperId, GlobalContext.Gvar.LoginBranchNo, 0, "", GlobalContext.Gvar.DynamicKey, "", ref loginResult, ref errMsg, GlobalContext.Gvar.OneKey);
                        if (result == 0)
                        {
                            if (loginResult.Code != LockOperResultCode.Sucess)
                            {
                                //出错了也给更新最后访问时间，防止每次提示许可服务器未启动
                                errMsg = loginResult.Message;
                                returnValue = false;
                            }
                            else if (loginResult.Data == null || loginResult.Data.IsOnline == false)
                            {
                                bool isSession = false;
                                //登录下获取服务器端动态口令
                                LockOperResult<LockLoginResultData> loginResult1 = null;
                                ISysSettingService sysSettingApi = new SysSettingService();
                                        result = LoginSoftV2(GlobalContext.Gvar.OperGuid, GlobalContext.Gvar.OperId, GlobalContext.Gvar.LoginBranchNo, 0, "", GlobalContext.Gvar.DynamicKey, sysSettingApi.GetSystemValByVarId("WEBXKFWDBID", "", false), ref loginResult1, ref errMsg, GlobalContext.Gvar.OneKey);
                                
                                        // A -1 return or a non-success code from the re-login
                                        // marks the session to be abandoned.
                                        if (result != 0)
                                        {
                                            isSession = true;
                                        }
                                        else if (loginResult1.Code != LockOperResultCode.Sucess)
                                        {
                                            //出错了也给更新最后访问时间，防止每次提示许可服务器未启动
                                            errMsg = loginResult1.Message;
                                            isSession = true;
                                        }
                                if (isSession == true)
                                {//登录校验失败，注销当前Session
                                    // Ends the whole session as well as rejecting this request, so
                                    // the client has to log in again.
                                    HttpContext.Current.Session.Abandon();
                                    returnValue = false;
                                }
                            }
                        }
                        else
                        {
                            // A -1 from the online query, such as a network failure, rejects this
                            // request but keeps the session.
                            returnValue = false;
                        }
                        if (HttpContext.Current.Session != null)
                        {
                            // The stamp is renewed after every check, whether it passed or failed,
                            // so a failing service is queried again only after another minute.
                            HttpContext.Current.Session["doOnlineTime"] = DateTime.Now;
                        }
                    }
                }
                else
                {
                    returnValue = false;
                }
            }
            IsAuthorized(actionContext);
            if (returnValue == false)
            {
                // Rejection does not throw. Setting actionContext.Response short-circuits the
                // action and returns the response from CreateResponse, carrying a JSON body.
                var response = actionContext.ControllerContext.Request.CreateResponse();
                var ret = new JObject(
               new JProperty("lockFailed", true),
               new JProperty("message", errMsg),
               new JProperty("isLoseGvar", isLoseGvar));
                // The body has lockFailed true, the error message and isLoseGvar, served as UTF-8
                // "text/json".
                response.Content = new StringContent(ret.ToString(), Encoding.UTF8, "text/json");
                actionContext.Response = response;
            }
        }
    }
}
