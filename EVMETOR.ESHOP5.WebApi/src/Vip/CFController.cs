/*
 * Serves HTTP endpoints for CF sheets (the t_rm_tend_vip_conver master/detail tables) on top of a
 * generic sheet controller, and runs barcode payments for those sheets. For list queries it turns
 * the request JSON into sort and filter expressions, which the base class applies. Other endpoints
 * look up card types, look up detail rows by card, convert an amount to text, and change a sheet's
 * pay way. PayAfterApprove picks the WXF or ZFB branch, stores the pay-server address in the wcfip
 * field, and posts a payment request to that server; a pending result sends the request back to
 * the client as JSON with its account fields blanked. The client then calls PayAfterConfirm with
 * that JSON, which fills the account fields again from settings and asks the server for the trade
 * state. Each step appends an entry to a daily log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Entity;
using System.Text;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// The type arguments bind the base sheet controller to the CF master, detail and order DTOs
    /// and to the master and detail entity types, so the base CRUD and list endpoints use the
    /// override hooks in this class.
    /// </summary>
    public class CFController : BaseSheetController<CFMasterDTO, CFDetailDTO, CFOrderDTO, t_rm_tend_vip_conver_master, t_rm_tend_vip_conver_detail>
    {
        /// <summary>
        /// Holds the pay-server host for the current payment call. PayAfterApprove and
        /// PayAfterConfirm set it before calling the payment helpers. ZFBPay and aliPayConfirm read
        /// only this field, and confirm reads it when the branch is not a branch-pay branch. It
        /// must be set earlier in the same request.
        /// </summary>
        private string wcfip;
        protected CFAppService CFAS
        {
            // The cast holds because the constructor passes a CFAppService to the base class,
            // which exposes it as BaseAS.
            get { return (CFAppService)BaseAS; }
        }
        /// <summary>
        /// The settings service that supplies every payment credential, server address and flag
        /// read in this class. Branch-level values come from GetWxSystemValByVarId and global
        /// values from GetSystemValByVarId.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService _sysSetSrv;


        protected EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService SysSettingSrv
        {
            get { return _sysSetSrv; }
        }
        public CFController()
            : base(new CFAppService())
        {
            // A new settings service is created for each controller instance, and it is not shared
            // with the base class.
            this._sysSetSrv = new ESHOP5.Domain.Admin.Implement.SysSettingService();
        }
        protected override Expression<Func<CFOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<CFOrderDTO, object>> expression = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact string "asc" gives ascending order. "ASC", a missing value or
            // anything else gives descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort == "sheet_no")
                {
                    expression = e => e.sheet_no;
                }
                else if (sort == "approved")
                {
                    // The value-type columns are wrapped in an anonymous object so that the lambda
                    // body is a reference type that matches Func<CFOrderDTO, object>. The string
                    // columns are returned directly.
                    expression = e => new { e.approved };
                }
                else if (sort == "branch_name")
                {
                    expression = e => e.branch_name;
                }
                else if (sort == "oper_date")
                {
                    expression = e => new { e.oper_date };
                }
                else if (sort == "sheet_amt")
                {
                    expression = e => new { e.sheet_amt };
                }
            }
            return expression;
        }

        protected override List<Expression<Func<t_rm_tend_vip_conver_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_rm_tend_vip_conver_master, bool>>> where = new List<Expression<Func<t_rm_tend_vip_conver_master, bool>>>();
            if (data["beginDate"] != null)
            {
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    where.Add(m => (m.oper_date >= bDate));
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end date to 23:59:59 of the same day. For example, an end date at
                    // midnight becomes 23:59:59 that day, so sheets created at any time on the end
                    // day still pass the <= test.
                    eDate = new DateTime?(eDate.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0));
                    where.Add(m => (m.oper_date <= eDate));
                }
            }
            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    where.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    where.Add(m => (m.oper_id == operId));
                }
            }
            bool resultApproved = false;
            // The value is parsed from its string form, so JSON true or "True" is accepted. A
            // value such as "1" fails TryParse and adds no approval filter at all. Approved means
            // approve_flag equals "1"; every other flag value, null included, counts as not
            // approved.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out resultApproved))
            {
                if (resultApproved)
                {
                    where.Add(x => (x.approve_flag == "1"));
                }
                else
                {
                    where.Add(x => (x.approve_flag != "1"));
                }
            }
            if (data["sheetAmt"] != null)
            {
                string strSheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0M;
                // The filter is applied only to a positive amount. For example, "0", "-5" or "abc"
                // add nothing, while "100" keeps sheets whose non-null sheet_amt is strictly
                // greater than 100.
                if (decimal.TryParse(strSheetAmt, out sheetAmtm) && (sheetAmtm > 0M))
                {
                    where.Add(e => ((e.sheet_amt != null) && (((decimal)e.sheet_amt) > sheetAmtm)));
                }
            }
            // The memo text is matched as a substring of the comments column, and the raw token
            // text is used without trimming.
            if ((data["memo"] != null) && !string.IsNullOrEmpty(data["memo"].ToString()))
            {
                string sMemo = data["memo"].ToString();
                where.Add(x => x.comments.Contains(sMemo));
            }
            return where;
        }

        public string VipManageByArea
        {
            get
            {
                // Read from settings on every access with a default of "0". The value is not
                // cached, so a setting change shows up on the next request.
                return this.SysSettingSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            }
        }
        public string PosSavPlus
        {
            get
            {
                // Like VipManageByArea, this is read on each access with a default of "0". Both
                // values are sent to the client through BuildSubOrderSystemSetting.
                return this.SysSettingSrv.GetSystemValByVarId("pos_sav_plus", "0");
            }
        }

        [HttpPost]
        public GridResponseDTO<CardTypeDTO> QueryCardTypes([FromBody]JObject data)
        {
            var response = new GridResponseDTO<CardTypeDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                // A request for page "2" returns an empty response straight away, before any query
                // runs.
                if(data["page"] != null && data["page"].ToString() == "2")
                {
                    return response;
                }
                var rows = data["rows"] != null ? data["rows"].ToObject<int?>() : null;
                var page = data["page"] != null ? data["page"].ToObject<int?>() : null;
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // With loadAll set, paging is dropped so that the service returns every match. The
                // count is then taken from the list after pid filtering.
                rows = !loadAll ? rows : null;
                page = !loadAll ? page : null;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int totality = 0;
                List<CardTypeDTO> resp = new CardTypeAppService().QueryCardTypes(clsNo,query, IsAreaLogin, CurrentAreaNo, CurrentBranchNo, page, rows, out totality);
                // The pid filter runs in memory after the paged query, comparing trimmed values.
                // On a paged request it can therefore shrink a page below its row count.
                if (data["pid"] != null)
                {
                    var pid = data["pid"].ToObject<string>();
                    resp = resp.Where(t => t.pid.Trim() == pid.Trim()).ToList();
                }
                if (loadAll)
                {
                    totality = resp.Count;
                }
                if (resp != null && resp.Count > 0)
                {
                    response.rows.AddRange(resp);
                }
                return response;
            }
            catch(Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
            
        }


        [HttpPost]
        public GridResponseDTO<CFDetailDTO> GetCFDTOBySelectedCardId([FromBody]JObject obj)
        {
            GridResponseDTO<CFDetailDTO> response = new GridResponseDTO<CFDetailDTO>();
            string cardId = obj["cardId"] != null ? obj["cardId"].ToObject<string>() : "";
            string branchNo = CurrentBranchNo;
            string fatherCardId = string.Empty;
            List<CFDetailDTO> admins = CFAS.GetCFDTOBySelectedCardId(cardId, branchNo, out fatherCardId);
            response.rows.AddRange(admins);
            response.total = admins.Count;
            // A non-empty parent card id turns success to false while the rows are still returned.
            // The message field carries that id, or an empty string when there is none, so the
            // client can tell the two cases apart.
            if (!string.IsNullOrEmpty(fatherCardId))
            {
                response.success = false;
            }
            else
            {
                response.success = true;
            }
            response.message = fatherCardId;
            return response;
        }

        [HttpPost]
        public BaseResponseDTO GetAmtEn([FromBody]JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["payAmt"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "payAmt");
                    return response;
                }
                string currentBranchNo = CurrentBranchNo;
                string payAmt = data["payAmt"].ToObject<string>();
                string payAmtEn = CFAS.GetAmtEn(payAmt);
                // The JSON is built by string concatenation with no escaping, so a result
                // containing a quote character would produce invalid JSON.
                response.message = "{\"amt\":\"" + payAmtEn + "\"}";

            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
            return response;
        }


        [HttpPost]
        public QueryOneResponseDTO<string> PayAfterApprove([FromBody]JObject data)
        {
            QueryOneResponseDTO<string> response = new QueryOneResponseDTO<string>();
            try
            {
                if (data["sheet_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sheet_no");
                    return response;
                }
                if (data["pay_barcode"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "pay_barcode");
                    return response;
                }
                if(data["pay_money"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "pay_money");
                    return response;
                }
                string sheetNo = data["sheet_no"].ToObject<string>();
                string PayBarCode = data["pay_barcode"].ToObject<string>();
                // pay_way is not part of the null checks above. A missing key makes this line
                // throw, and the catch returns that as a failure.
                string payWay = data["pay_way"].ToObject<string>();
                // pay_money is parsed with the server's current culture. A non-numeric value
                // throws and is reported through the catch.
                decimal payMoney = decimal.Parse(data["pay_money"].ToObject<string>());
                string oper = CurrentOperId;
                string payResult = string.Empty;
                string msg = string.Empty;
                if (payWay == "WXF")
                {
                    // wcfip is set here even though HandleWzf reads its own server address from
                    // settings. The field matters for the later confirm step when the branch does
                    // not use branch-level settings.
                    wcfip = SysSettingSrv.GetSystemValByVarId("wzf_wxpay_serverip", "pay.example");
                    payResult = HandleWzf(payMoney, PayBarCode, sheetNo, ref msg);
                    // success is true even when the payment fails. The client must inspect data
                    // ("1", "-1" or JSON) and message to learn the outcome.
                    response.success = true;
                    response.message = msg;
                    response.data = payResult;
                    return response;
                   
                }
                else if (payWay == "ZFB")
                {
                    wcfip = SysSettingSrv.GetSystemValByVarId("zfb_serverip", "pay.example");
                    payResult = ZFBHandle(payMoney, PayBarCode, sheetNo, ref msg);
                    response.success = true;
                    response.message = msg;
                    response.data = payResult;
                    return response;
                }

                // A pay_way other than WXF or ZFB returns the response untouched, with no message
                // and no data.
                return response;
    
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                response.data = "";
                return response;
            }
        }

       

        [HttpPost]
        public QueryOneResponseDTO<string> PayAfterConfirm([FromBody]JObject data)
        {
            QueryOneResponseDTO<string> response = new QueryOneResponseDTO<string>();
            try
            {
                if (data["sheet_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sheet_no");
                    return response;
                }
                if (data["payJson"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "payJson");
                    return response;
                }
                if (data["pay_way"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "pay_way");
                    return response;
                }
                string sheetNo = data["sheet_no"].ToObject<string>();
                string payJson = data["payJson"].ToObject<string>();
                string payWay = data["pay_way"].ToObject<string>();
                string operid = CurrentOperId;
                string payResult = string.Empty;
                string msg = string.Empty;
                if (payWay == "WXF")
                {
                    wcfip = SysSettingSrv.GetSystemValByVarId("wzf_wxpay_serverip", "pay.example");
                    // The "1", "0", "-1" or "-2" status returned by confirm is discarded. The
                    // result is carried only in msg, formatted as "1&sheetNo" on success or
                    // "0&reason" otherwise, and msg stays empty while the payment is still
                    // pending.
                    confirm(sheetNo, payJson, ref msg);
                    response.success = true;
                    response.message = msg;
                    response.data = payResult;
                    return response;
                }
                else if (payWay == "ZFB")
                {
                    wcfip = SysSettingSrv.GetSystemValByVarId("zfb_serverip", "pay.example");
                    // The status returned by aliPayConfirm is discarded as well. On success its
                    // message is just the sheet number, without the "1&" prefix that the WXF
                    // branch uses.
                    aliPayConfirm(sheetNo, payJson, ref msg);
                    response.success = true;
                    response.message = msg;
                    response.data = payResult;
                    return response;
                }

                return response;

            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                response.data = "";
                return response;
            }
        }
        //微收付处理
        private string HandleWzf(decimal payAmt, string payBarcode, string flowNo, ref string err)
        {
            // Runs a WXF barcode payment for payAmt against the barcode. It loads credentials from
            // branch-level or global settings, builds a WxPayInfo and validates the required
            // fields. It then calls WZFPay and returns "1" (paid), "-1" (failed or exception, with
            // the reason in err) or the serialized request for a pending payment.
            try
            {
                // Branch pay decides whether every credential comes from the current branch's
                // settings or from the global settings. FillWzfAccount uses the same split, so
                // both stages of one payment read the same account.
                bool isBranchPay = new CommonAppService().isBranchPay(CurrentBranchNo);
                string msg = string.Empty;
                string appid = string.Empty;
                string mchid = string.Empty;
                string subMchid = string.Empty;
                string key = string.Empty;
                string serverip = string.Empty;
                if(isBranchPay)
                {
                    appid = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_appid");
                    mchid = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_mch_id");
                    subMchid = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_sub_mch_id");
                    key = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_paternerkey", "YOUR_PARTNER_KEY");
                    serverip = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_wxpay_serverip", "pay.example");
                }
                else
                {
                    appid = SysSettingSrv.GetSystemValByVarId("wzf_appid");
                    mchid = SysSettingSrv.GetSystemValByVarId("wzf_mch_id");
                    subMchid = SysSettingSrv.GetSystemValByVarId("wzf_sub_mch_id");
                    key = SysSettingSrv.GetSystemValByVarId("wzf_paternerkey", "YOUR_PARTNER_KEY");
                    serverip = SysSettingSrv.GetSystemValByVarId("wzf_wxpay_serverip", "pay.example");
                }
                WxPayInfo payIfo = new WxPayInfo();
                payIfo.app_name = "eShop5";
                // The fee is sent in minor units as an int. Negative amounts are made positive,
                // and rounding uses banker's rounding. For example, 12.345 rounds to 12.34 and
                // becomes 1234, and -5 becomes 500.
                payIfo.total_fee = Convert.ToInt32(Math.Round(Math.Abs(payAmt), 2) * 100);
                payIfo.refund_fee = 0;
                payIfo.appid = appid;
                payIfo.mch_id = mchid;
                payIfo.sub_mch_id = subMchid;
                payIfo.key = key;
                payIfo.wxpay_serverip = serverip;
                payIfo.body = "条码支付-" + CurrentBranchNo;
                // sub_appid is set from sub_mch_id rather than from a separate setting.
                // FillWzfAccount repeats this when it restores the account.
                payIfo.sub_appid = payIfo.sub_mch_id;
                // The lock key, or a fixed default when it is empty, becomes the first part of the
                // out-trade number. The whitespace check below also replaces a key made only of
                // spaces.
                payIfo.softdog_id = String.IsNullOrEmpty(PublicComponent.GlobalContext.Gvar.LockKey) ? "00000000" : PublicComponent.GlobalContext.Gvar.LockKey;
                payIfo.sell_way = "A";
                payIfo.flow_no = flowNo;
                payIfo.branch_no = CurrentBranchNo;
                payIfo.auth_code = payBarcode;

                // The loop runs once and appends a single random digit from 0 to 8, because Next's
                // upper bound is exclusive.
                Random ran = new Random();
                string strSoftdogID = payIfo.softdog_id;
                if (string.IsNullOrEmpty(strSoftdogID) || string.IsNullOrEmpty(strSoftdogID.Trim()))
                {
                    strSoftdogID = "00000000";
                }
                string strFlowNo = payIfo.flow_no;
                string str1 = "";
                for (int i = 1; i <= 1; i++)
                {
                    str1 += ran.Next(0, 9);
                }
                // The trade number concatenates lock key, branch number, sheet number and the
                // random digit. For example, key K, branch "001", sheet "CF0001" and digit 7 give
                // "K001CF00017", so repeated attempts on one sheet differ only in that last digit.
                string sOutTradeNo = strSoftdogID + payIfo.branch_no + strFlowNo + str1;
                payIfo.out_trade_no = sOutTradeNo;

                // These checks run after the request object is built but before anything is logged
                // or sent. A missing server address, appid, merchant id or key returns "-1" with a
                // reason, while an empty sub-merchant id is allowed.
                if (string.IsNullOrEmpty(payIfo.wxpay_serverip))
                {
                    err = "服务地址未设置，微信付款失败！";
                    return "-1";
                }
                if (string.IsNullOrEmpty(payIfo.appid))
                {
                    err = "公众号未设置，微信付款失败！";
                    return "-1";
                }
                if (string.IsNullOrEmpty(payIfo.mch_id))
                {
                    err = "商户ID未设置，微信付款失败！";
                    return "-1";
                }
                if (string.IsNullOrEmpty(payIfo.key))
                {
                    err = "商户微信账号交易安全校验码未设置，微信付款失败！";
                    return "-1";
                }
                //记录日志
                string logContent = string.Format("启动微支付付款：手机条码:[{0}]；支付流水号：[{1}]", payBarcode, sOutTradeNo);
                // The log entry includes the full customer barcode next to the trade number.
                logPay(flowNo, logContent);
                string rev = string.Empty;
                // WZFPay leaves msg empty in its pending case, so err is also empty when "0" comes
                // back.
                switch(WZFPay(payIfo, out msg))
                {
                    case "1":
                        err = msg;
                        rev = "1";
                        break;
                    // For a pending payment, the account fields are blanked before the request is
                    // serialized for the client. The trade number, fee and nonce stay in place,
                    // and confirm fills the account fields again from settings before querying.
                    case "0":
                        err = msg;
                        payIfo.appid = "";
                        payIfo.mch_id = "";
                        payIfo.sub_mch_id = "";
                        payIfo.sub_appid = "";
                        payIfo.key = "";
                        rev = JsonConvert.SerializeObject(payIfo);
                        break;
                    case "-1":
                        err = msg;
                        rev = "-1";
                        break;
                    default:
                        err = msg;
                        rev = "-1";
                        break;
                }
                return rev;
            }
            catch (Exception ex)
            {
                string logContent = string.Format("启动支付异常：[{0}]", ex.Message);
                logPay(flowNo, logContent);
                err = "付款异常：" + ex.Message;
                return "-1";
            }
        }
        private string WZFPay(WxPayInfo payinfo, out string msg)
        {
            // Posts the micropay request to the wxpay server and maps the reply to a status. It
            // returns "1" when return_code and result_code are both SUCCESS, "0" when result_code
            // is FAIL with USERPAYING, SYSTEMERROR or BANKERROR, and "-1" otherwise. Every outcome
            // except the pending case writes a message to msg.
            msg = string.Empty; ;
            try
            {
                // The posted body is the copy from MakeModel, in which the credentials, trade
                // number and fee travel only inside request_data.
                WxPayInfo reqInfo = MakeModel(payinfo);
                WebClient Client = new WebClient();
                Client.Headers["Content-Type"] = "application/json";//采取POST方式必须加的 header，如果改为 GET 方式的话就去掉这句话即可
                Client.Encoding = System.Text.Encoding.UTF8;
                string jsonPay = JsonConvert.SerializeObject(reqInfo);
                string serverip = payinfo.wxpay_serverip;
                // The server address is taken from the WxPayInfo, not from wcfip, and the request
                // uses plain HTTP on a fixed port.
                string url = "http://" + serverip + ":18916/wxpay/micropay";
                string Response = Client.UploadString(url, "POST", jsonPay);//获取返回的结果
                WxPayReturnInfo result = JsonConvert.DeserializeObject<WxPayReturnInfo>(Response);
                if (result != null)
                {
                    // Codes are compared after trimming and upper-casing, so " success " also
                    // counts as SUCCESS.
                    if (!string.IsNullOrEmpty(result.return_code) && result.return_code.Trim().ToUpper() == "SUCCESS")
                    {
                        if (!string.IsNullOrEmpty(result.result_code) && result.result_code.Trim().ToUpper() == "SUCCESS")
                        {
                            string transactionId = "";
                            if (!string.IsNullOrEmpty(result.transaction_id))
                            {
                                transactionId = transactionId + "微信订单号：" + result.transaction_id;
                            }
                            string logContent = string.Format("支付成功！{0}", transactionId);
                            logPay(payinfo.flow_no, logContent);
                            msg = "支付已完成！";
                            return "1";
                        }
                        else if (!string.IsNullOrEmpty(result.result_code) && result.result_code.Trim().ToUpper() == "FAIL" && !string.IsNullOrEmpty(result.err_code))
                        {
                            // These error codes mean the outcome is still open, so "0" is returned
                            // for the caller to poll. msg is left empty in this case.
                            if (result.err_code.Trim().ToUpper() == "USERPAYING" || result.err_code.Trim().ToUpper() == "SYSTEMERROR" || result.err_code.Trim().ToUpper() == "BANKERROR")
                            {
                                string logContent = string.Format("发起支付请求，正在确认交易状态,等待顾客确认付款（可查看客户手机是否付款成功）！");
                                logPay(payinfo.flow_no, logContent);
                                return "0";
                            }
                        }
                        // This line is reached both when result_code is FAIL with another err_code
                        // and when result_code is something other than SUCCESS or FAIL.
                        msg = "支付失败:  " + result.err_code_des + " (" + result.err_code + ")";
                        // err_code is not null-checked here. A reply without it throws, and the
                        // catch reports the exception as "-1".
                        if (result.err_code.ToUpper() == "AUTHCODEEXPIRE")
                        {
                            msg = "支付失败:条码错误，请重新输入！(" + result.err_code_des + ")";
                        }
                        string logContent2 = string.Format(msg + "");
                        logPay(payinfo.flow_no, logContent2);
                        return "-1";
                    }
                    else
                    {
                        // A non-SUCCESS return_code gives a generic message unless return_msg is
                        // present. Two known return_msg texts are reworded to point at the
                        // sub-merchant settings.
                        msg = "支付失败：未知错误。";
                        if (!string.IsNullOrEmpty(result.return_msg))
                        {
                            msg = "支付失败:" + result.return_msg;
                            if (result.return_msg == "sub_mch_id参数格式错误")
                            {
                                msg = "支付失败:子商户参数格式错误，请检查设置！(" + result.return_msg + ")";
                            }
                            if (result.return_msg == "商户号mch_id或sub_mch_id不存在")
                            {
                                msg = "支付失败:子商户参数错误，请检查设置！(" + result.return_msg + ")";
                            }
                            string logContent = string.Format(msg + "");
                            logPay(payinfo.flow_no, logContent);
                            return "-1";
                        }
                        return "-1";
                    }
                }
                else
                {
                    // A null result comes from an empty or "null" response body, since a failed
                    // connection throws instead and ends in the catch.
                    string logContent = string.Format("支付失败:未能连接到服务。");
                    logPay(payinfo.flow_no, logContent);
                    msg = "支付失败:未能连接到服务。";
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                string logContent = string.Format("支付异常:{0}。", ex.Message);
                logPay(payinfo.flow_no, logContent);
                msg = "支付异常：" + ex.Message;
                return "-1";
            }
        }
        private string confirm(string flwoNo, string jsonPay, ref string err)
        {
            // Queries the wxpay server for the trade state of a pending payment. Results go into
            // err as "0&reason", or as "1&flowNo" on success. The return value is "1" paid, "-1"
            // failed, "-2" rescan needed, or "0" still open or unknown.
            string msg = string.Empty;
            try
            {
                string logContent = string.Format("查询付款状态！");
                logPay(flwoNo, logContent);
                WebClient Client = new WebClient();
                Client.Headers["Content-Type"] = "application/json";//采取POST方式必须加的 header，如果改为 GET 方式的话就去掉这句话即可
                Client.Encoding = System.Text.Encoding.UTF8;
                // Branch-pay branches read the server from branch settings. Other branches use
                // wcfip, which PayAfterConfirm set from the global setting just before this call.
                string serverip = new CommonAppService().isBranchPay(CurrentBranchNo) ? SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_wxpay_serverip", "pay.example") : wcfip;
                WxPayInfo queryInfo = JsonConvert.DeserializeObject<WxPayInfo>(jsonPay);
                // The client's JSON arrives with its account fields blank, so they are filled
                // again here, from the same branch-level or global source that HandleWzf used.
                FillWzfAccount(queryInfo);
                jsonPay = JsonConvert.SerializeObject(queryInfo);
                string Response = Client.UploadString("http://" + serverip + ":18916/wxpay/orderquery", "POST", jsonPay);//获取返回的结果
                WxPayReturnInfo result = JsonConvert.DeserializeObject<WxPayReturnInfo>(Response);
                if (result != null)
                {
                    if (!string.IsNullOrEmpty(result.return_code) && result.return_code.Trim().ToUpper() == "SUCCESS")
                    {
                        if (!string.IsNullOrEmpty(result.result_code) && result.result_code.Trim().ToUpper() == "SUCCESS")
                        {

                            // A missing or blank trade_state is treated as NOTPAY. That state
                            // falls through to the last else, which returns "0" with an
                            // unknown-error message.
                            string tradeState = "NOTPAY";
                            if (!string.IsNullOrEmpty(result.trade_state) && !string.IsNullOrEmpty(result.trade_state.Trim()))
                            {
                                tradeState = result.trade_state.Trim().ToUpper();
                            }
                            if (tradeState == "CLOSED")
                            {
                                logContent = string.Format("支付失败，交易已关闭！");
                                logPay(flwoNo, logContent);
                                // The "{0}&{1}" format gives a status digit and text joined by
                                // "&". 0 marks a failure or open state, and 1 marks success with
                                // the sheet number as text.
                                err = string.Format("{0}&{1}", 0, "交易已关闭，支付失败！");
                                return "-1";
                            }
                            if (tradeState == "REVOKED")
                            {
                                logContent = string.Format("支付失败，交易已撤销！");
                                logPay(flwoNo, logContent);
                                err = string.Format("{0}&{1}", 0, "交易已撤销，支付失败！");
                                return "-1";
                            }
                            else if (tradeState == "PAYERROR")
                            {
                                logContent = string.Format("支付失败，需要重新扫码。(输错密码或其他原因，如银行返回失败。)！");
                                logPay(flwoNo, logContent);
                                err = string.Format("{0}&{1}", 0, "支付失败，需要重新扫码。(输错密码或其他原因，如银行返回失败。)");
                                // PAYERROR is the only state that returns "-2". It tells the
                                // caller to scan a new barcode rather than keep polling.
                                return "-2";
                            }
                            else if (tradeState == "SUCCESS")
                            {
                                //返回支付成功
                                string transactionId = "";
                                if (!string.IsNullOrEmpty(result.transaction_id))
                                {
                                    transactionId = transactionId + "微信支付单号：" + result.transaction_id;
                                }
                                logContent = string.Format("支付成功！{0}", transactionId);
                                logPay(flwoNo, logContent);
                                // On success the text part is the sheet number, not a message.
                                err = string.Format("{0}&{1}", 1, flwoNo);
                                return "1";
                            }
                            else if (tradeState == "USERPAYING")//用户支付中
                            {
                                // While the customer is still paying, err is left unchanged, so
                                // the caller sees an empty message and polls again.
                                return "0";
                            }
                            else
                            {
                                err = string.Format("{0}&{1}", 0, "支付失败，未知错误。请查看客户手机是否付款成功！");
                                return "0";
                            }

                        }
                        else
                        {
                            // A SUCCESS return_code with a result_code other than SUCCESS is
                            // treated as still open, not as a failure.
                            return "0";
                        }
                    }
                    else if (!string.IsNullOrEmpty(result.return_code) && result.return_code.Trim().ToUpper() == "FAIL")
                    {
                        // An explicit FAIL return_code is final, and the server's return_msg, when
                        // present, is added to the reason.
                        string reason = "支付失败";
                        if (!string.IsNullOrEmpty(result.return_msg))
                        {
                            reason = reason + "，失败原因:" + result.return_msg;
                        }
                        logContent = string.Format(reason + "");
                        logPay(flwoNo, logContent);
                        err = string.Format("{0}&{1}", 0, reason);
                        return "-1";
                    }
                    else
                    {
                        // Any other return_code, or an empty or "null" body below, gives "0" with
                        // err unchanged, so the payment is not marked as failed.
                        return "0";
                    }
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception)
            {
                msg = "支付出现异常！";
                string logContent = string.Format(msg + "");
                logPay(flwoNo, logContent);
                err = string.Format("{0}&{1}", 0, (msg));
                return "-1";
            }
        }
        private WxPayInfo MakeModel(WxPayInfo payinfo)
        {
            Random ran = new Random();
            string strrand = string.Empty;
            // The nonce is 32 digits, each from 0 to 8, because Next(9) excludes 9.
            for (int i = 1; i <= 32; i++)
            {
                strrand += ran.Next(9);
            }
            payinfo.nonce_str = strrand;
            // The nonce is set before the copy, so both objects carry it, and HandleWzf can later
            // serialize it for the pending case.
            WxPayInfo pi = payinfo.ShallowCopy();

            // The same 2048-capacity buffer first receives the version string, which is read
            // before the buffer is passed to GetEnc. request_data is then read from what GetEnc
            // leaves in it.
            StringBuilder strRevData = new StringBuilder(2048);
            RsaHelper.GetVer(strRevData, 2048);
            pi.version = strRevData.ToString();

            string splitStr = "\n";
            // The fields are joined with "\n" in a fixed order: appid, mch_id, sub_mch_id, key,
            // out_trade_no, total_fee. The receiving server must split them in that same order.
            string str = payinfo.appid + splitStr + payinfo.mch_id + splitStr + payinfo.sub_mch_id + splitStr +
                payinfo.key + splitStr + payinfo.out_trade_no + splitStr + payinfo.total_fee.ToString();

            RsaHelper.GetEnc(str, strRevData, 2048);

            pi.request_data = strRevData.ToString();
            // These fields are cleared only on the copy, so the credentials and trade number leave
            // this process only through request_data.
            pi.appid = "";
            pi.mch_id = "";
            pi.sub_mch_id = "";
            pi.key = "";
            pi.out_trade_no = "";
            pi.total_fee = 0;
            return pi;
        }
        private void logPay(string flowNo, string content)
        {
            // The file name is the current date, so entries go to one file per day, and the path
            // mixes back and forward slashes.
            string dir = HttpRuntime.AppDomainAppPath + "\\Log/WZFPAY\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(" ================================================================================---- ");
            sb.AppendLine(" 时间---- " + DateTime.Now.ToString());
            sb.AppendLine(" 流水号---- " + flowNo);
            sb.AppendLine(" 信息---- " + content);
            sb.AppendLine(" ================================================================================---- ");
            FileOper.WriteLog(dir, sb.ToString());
        }


        private void FillWzfAccount(WxPayInfo info)
        {
            if (info == null)
            {
                return;
            }
            if (new CommonAppService().isBranchPay(CurrentBranchNo))
            {
                info.appid = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_appid");
                info.mch_id = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_mch_id");
                info.sub_mch_id = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_sub_mch_id");
                info.key = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "wzf_paternerkey", "YOUR_PARTNER_KEY");
            }
            else
            {
                info.appid = SysSettingSrv.GetSystemValByVarId("wzf_appid");
                info.mch_id = SysSettingSrv.GetSystemValByVarId("wzf_mch_id");
                info.sub_mch_id = SysSettingSrv.GetSystemValByVarId("wzf_sub_mch_id");
                info.key = SysSettingSrv.GetSystemValByVarId("wzf_paternerkey", "YOUR_PARTNER_KEY");
            }
            // Mirrors HandleWzf, where sub_appid carries the sub-merchant id.
            info.sub_appid = info.sub_mch_id;
        }

        private void FillZfbAccount(PayInfo info)
        {
            if (info == null)
            {
                return;
            }
            if (new CommonAppService().isBranchPay(CurrentBranchNo))
            {
                info.partner = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "zfb_partner");
                info.md5key = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "zfb_md5key");
            }
            else
            {
                info.partner = SysSettingSrv.GetSystemValByVarId("zfb_partner");
                info.md5key = SysSettingSrv.GetSystemValByVarId("zfb_md5key");
            }
        }

        //支付宝支付
        private string ZFBHandle(decimal payAmt, string payBarcode, string flowNo, ref string msg)
        {
            // Runs a ZFB barcode payment. It accepts only settings version "1.0" and a positive
            // amount, builds a PayInfo with a randomized flow number, and calls ZFBPay. It returns
            // "1" when paid, "-1" on failure, or the serialized PayInfo with partner and md5key
            // blanked when the payment is pending.
            msg = string.Empty;
            try
            {
                // For branch-pay branches, the version and credentials all come from the branch's
                // settings; otherwise they come from the global settings.
                bool isBranchPay = new CommonAppService().isBranchPay(CurrentBranchNo);
                string zfb_partner = "";
                string zfb_md5key = "";
                string alipay_version = "1.0";
                if (isBranchPay)
                {
                    alipay_version = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "alipay_version", "1.0");
                    if(alipay_version == "1.0")
                    {
                        zfb_partner = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "zfb_partner");
                        zfb_md5key = SysSettingSrv.GetWxSystemValByVarId(CurrentBranchNo, "zfb_md5key");
                    }
                }
                else
                {
                    alipay_version = SysSettingSrv.GetSystemValByVarId("alipay_version", "1.0");
                    if(alipay_version == "1.0")
                    {
                        zfb_partner = SysSettingSrv.GetSystemValByVarId("zfb_partner");
                        zfb_md5key = SysSettingSrv.GetSystemValByVarId("zfb_md5key");
                    }
                }

                // Any other version stops before a request is built, and msg uses the "0&reason"
                // form.
                if (alipay_version != "1.0")
                {
                    string strErr = "暂不支持支付宝2.0，请选择其他支付方式！";
                    msg = string.Format("{0}&{1}", 0, strErr);
                    return "-1";
                }

                PayInfo payinfo = new PayInfo();
                payinfo.app_name = "eShop5";
                payinfo.bar_code = payBarcode;
                // pay_amt holds the absolute value rounded to two places, but the positive check
                // below tests the raw payAmt, so zero and negative amounts are still refused.
                payinfo.pay_amt = Math.Round(Math.Abs(payAmt),2);
                payinfo.partner = zfb_partner;
                payinfo.md5key = zfb_md5key;
                payinfo.softdog_id = String.IsNullOrEmpty(PublicComponent.GlobalContext.Gvar.LockKey) ? "00000000" : PublicComponent.GlobalContext.Gvar.LockKey;
               
                if (payAmt > 0)
                {
                    payinfo.order_title = "条码支付-" + CurrentBranchName;
                    Random ran = new Random();

                    string sOutTradeNo = string.Empty;
                   
                    string strSoftdogID = payinfo.softdog_id;
                    if (string.IsNullOrEmpty(strSoftdogID) || string.IsNullOrEmpty(strSoftdogID.Trim()))
                    {
                        strSoftdogID = "00000000";
                    }
                    // Five random digits, each from 0 to 8, are appended to make the ZFB flow
                    // number different on each attempt for the same sheet.
                    for (int i = 1; i <= 5; i++)
                    {
                        sOutTradeNo += ran.Next(0, 9);
                    }

                    // The flow number concatenates lock key, branch number, sheet number and the
                    // five digits. For example, key K, branch "001", sheet "CF0001" and "12345"
                    // give "K001CF000112345".
                    string flow_no = strSoftdogID + CurrentBranchNo + flowNo + sOutTradeNo;
                    payinfo.flow_no = flow_no;
                    payinfo.out_request_no = string.Empty;
                   
                    //记录日志
                    string logContent = string.Format("启动支付宝支付：手机条码:[{0}]；支付流水号：[{1}]", payBarcode, flow_no);
                    // The start entry is keyed by the sheet number, while ZFBPay's entries are
                    // keyed by the full flow number.
                    logPay(flowNo, logContent);
                    string revlt = string.Empty;
                    switch(ZFBPay(payinfo,out msg))
                    {
                        case "1":
                            revlt = "1";
                            break;
                        // In the pending case, pay_amt, flow_no and bar_code stay in the returned
                        // JSON, and FillZfbAccount restores the credentials when the client
                        // confirms.
                        case "0":
                            payinfo.partner = "";
                            payinfo.md5key = "";
                            revlt = JsonConvert.SerializeObject(payinfo);
                            break;
                        case "-1":
                            revlt = "-1";
                            break;
                        default:
                            revlt = "-1";
                            break;
                    }
                    return revlt;
                }
                else
                {
                    msg = "不允许负值支付！";
                    return "-1";
                   
                }
            }
            catch (Exception ex)
            {
                string logContent = string.Format("启动支付异常：[{0}]", ex.Message);
                logAliPay(flowNo, logContent);
                msg = "付款异常：" + ex.Message;
                return "-1";
            }
        }
        protected string ZFBPay(PayInfo payinfo, out string msg)
        {
            // Posts the ZFB create-and-pay request to the server in wcfip. It returns "1" for
            // ORDER_SUCCESS_PAY_SUCCESS, "0" for ORDER_SUCCESS_PAY_INPROCESS, and "-1" otherwise.
            // Only some failure messages use the "0&reason" form; the order-failure branch does
            // not.
            msg = string.Empty; ;

            try
            {

                // Only the fields that are not secret are copied by value into a new PayInfo.
                // Partner, md5key, flow number and amount reach the server only inside
                // request_data.
                PayInfo pi = new PayInfo();
                pi.softdog_id = payinfo.softdog_id;
                pi.order_title = payinfo.order_title;
                pi.bar_code = payinfo.bar_code;
                pi.app_name = payinfo.app_name;
                pi.out_request_no = payinfo.out_request_no;

                StringBuilder strRevData = new StringBuilder(2048);
                RsaHelper.GetVer(strRevData, 2048);
                pi.version = strRevData.ToString();

                string splitStr = "\n";
                // The values are joined with "\n" in the order partner, md5key, flow_no, pay_amt.
                // The amount uses decimal's default string form, for example "12.50".
                string str = payinfo.partner + splitStr + payinfo.md5key + splitStr + payinfo.flow_no + splitStr +
                    payinfo.pay_amt;

                RsaHelper.GetEnc(str, strRevData, 2048);
                pi.request_data = strRevData.ToString();
                WebClient Client = new WebClient();
                Client.Headers["Content-Type"] = "application/json";//采取POST方式必须加的 header，如果改为 GET 方式的话就去掉这句话即可
                Client.Encoding = System.Text.Encoding.UTF8;
                string jsonPay = JsonConvert.SerializeObject(pi);
                // wcfip must already hold the ZFB server address; PayAfterApprove sets it just
                // before calling ZFBHandle.
                string serverip = wcfip;
                string port = "18911";
                string url = "http://" + serverip + ":" + port + "/PayServer/CreatAndPay1";
                string Response = Client.UploadString(url, "POST", jsonPay);//获取返回的结果

                ReturnPayInfo result = JsonConvert.DeserializeObject<ReturnPayInfo>(Response);
                if (result != null)
                {
                    // is_success is compared with "T" exactly, so any other value, including a
                    // lowercase one, takes the failure branch that reads result.error.
                    if (result.is_success == "T")
                    {
                        if (result.result_code == "ORDER_SUCCESS_PAY_SUCCESS")
                        {
                            string logContent = string.Format("支付成功！");
                            logAliPay(payinfo.flow_no, logContent);

                            msg = "支付宝支付已完成！";
                            return "1";
                        }
                        else if (result.result_code == "ORDER_SUCCESS_PAY_INPROCESS")
                        {
                            string logContent = string.Format("发起支付请求，等待确认付款！");
                            logAliPay(payinfo.flow_no, logContent);
                            return "0";
                        }
                        else
                        {
                            string logContent = string.Format("支付失败，[{0}]！", result.detail_error_des);
                            logAliPay(payinfo.flow_no, logContent);
                            msg = "支付失败，失败原因:" + result.detail_error_des;
                            return "-1";
                        }
                    }
                    else
                    {
                        // A known settings error text from the server is extended before logging
                        // and before it is shown to the user.
                        string logContent = string.Format("支付失败，[{0}]！", result.error.Replace("后台没有配置", "后台没有配置或配置不正确"));
                        logAliPay(payinfo.flow_no, logContent);
                        msg = "支付失败，失败原因:" + result.error.Replace("后台没有配置", "后台没有配置或配置不正确");
                        msg = string.Format("{0}&{1}", 0, msg);
                        return "-1";
                    }
                }
                else
                {
                    // A null result comes from an empty or "null" body, while transport errors
                    // throw and end in the catch.
                    string logContent = string.Format("支付失败，[{0}]！", "未能连接到服务器！");
                    logAliPay(payinfo.flow_no, logContent);
                    msg = "支付失败，失败原因:未能连接到服务器！";
                    msg = string.Format("{0}&{1}", 0, msg);
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                string logContent = string.Format("支付失败，异常：[{0}]！", ex.Message);
                logAliPay(payinfo.flow_no, logContent);
                msg = "支付异常：" + ex.Message;
                msg = string.Format("{0}&{1}", 0, msg);
                return "-1";
            }
        }
        private string aliPayConfirm(string flwoNo, string jsonPay, ref string err)
        {
            // Queries the ZFB server for the trade status of a pending payment. On success, err
            // receives only the sheet number. The method returns "1" for paid, pending or finished
            // trades, "-1" for closed trades, error replies and exceptions, and "0" for other
            // states.
            try
            {
                string logContent = string.Format("查询付款状态！");
                logPay(flwoNo, logContent);
                WebClient Client = new WebClient();
                Client.Headers["Content-Type"] = "application/json";//采取POST方式必须加的 header，如果改为 GET 方式的话就去掉这句话即可
                Client.Encoding = System.Text.Encoding.UTF8;
                PayInfo queryInfo = JsonConvert.DeserializeObject<PayInfo>(jsonPay);
                FillZfbAccount(queryInfo);
                // The object is serialized twice, so the posted body is a JSON string literal that
                // contains the object's JSON, not the object itself.
                string jsonStr = JsonConvert.SerializeObject(JsonConvert.SerializeObject(queryInfo));
                // Unlike confirm, this uses wcfip even for branch-pay branches. wcfip holds the
                // global ZFB server address that PayAfterConfirm read.
                string serverip = wcfip;
                string Response = Client.UploadString("http://" + serverip + ":18911/PayServer/PayQuery1", "POST", jsonStr);//获取返回的结果

                ReturnQueryInfo result = JsonConvert.DeserializeObject<ReturnQueryInfo>(Response);
                if (result != null)
                {
                    if (result.is_success == "T")
                    {
                        if (result.result_code == "SUCCESS")
                        {
                            // TRADE_CLOSED is the only state reported as a failure; the states on
                            // the next check count as paid.
                            if (result.trade_status == "TRADE_CLOSED")
                            {
                                logContent = string.Format("支付失败，交易已关闭！");
                                logPay(flwoNo, logContent);
                                err = "交易已关闭，支付失败！";
                                return "-1";
                            }
                            // TRADE_PENDING is treated the same as a completed trade, so the sheet
                            // number is returned as the success message.
                            if (result.trade_status == "TRADE_SUCCESS" || result.trade_status == "TRADE_FINISHED" || result.trade_status == "TRADE_PENDING")
                            {
                                //返回支付成功
                                logContent = string.Format("支付成功！");
                                logPay(flwoNo, logContent);
                                err = string.Format("{0}", flwoNo);
                                return "1";
                            }
                            else
                            {
                                // Any other trade status leaves err unchanged and returns "0", so
                                // the caller gets an empty message.
                                return "0";
                            }

                        }
                    }
                    else
                    {
                        logContent = string.Format("支付失败,{0}！", result.error.Replace("后台没有配置", "后台没有配置或配置不正确"));
                        logPay(flwoNo, logContent);
                        err = "支付失败，失败原因:" + result.error.Replace("后台没有配置", "后台没有配置或配置不正确");
                        return "-1";
                    }
                    // This is reached when is_success is "T" but result_code is not SUCCESS, which
                    // is treated as still open.
                    return "0";
                }
                else
                {
                    // An empty or "null" response body is treated as still open, not as a failure.
                    return "0";
                }
            }
            catch (Exception ex)
            {
                string logContent = string.Format("支付异常-查询付款状态,{0}！", ex.Message);
                logPay(flwoNo, logContent);
                err = "支付出现异常！";
                return "-1";
            }
        }
        protected void logAliPay(string flowNo, string content)
        {
            string dir = HttpRuntime.AppDomainAppPath + "/Log/ZFBPAY/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(" ================================================================================---- ");
            sb.AppendLine(" 时间---- " + DateTime.Now.ToString());
            sb.AppendLine(" 流水号---- " + flowNo);
            sb.AppendLine(" 信息---- " + content);
            sb.AppendLine(" ================================================================================---- ");
            FileOper.WriteLog(dir, sb.ToString());
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("vipManageByArea", VipManageByArea));
            setting.Add(new JProperty("posSavPlus", PosSavPlus));
        }

        [HttpPost]
        public QueryOneResponseDTO<CFMasterDTO> ApproveBefore([FromBody]JObject data)
        {
            QueryOneResponseDTO<CFMasterDTO> response = new QueryOneResponseDTO<CFMasterDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["sheetNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sheetNo");
                    return response;
                }
                string sheetNo = data["sheetNo"].ToObject<string>();

                // payway is not null-checked like sheetNo. A missing key throws here and comes
                // back through the catch.
                string rev_payway = data["payway"].ToObject<string>();
                
                // The comparisons are exact string matches, so a numeric 1 in the JSON still
                // matches, because ToObject<string> turns it into "1", but " 1" falls through to
                // SPY.
                if(rev_payway == "1")
                {
                    rev_payway = "SZF";
                }
                else if(rev_payway == "2")
                {
                    rev_payway = "SWX";
                }
                else if(rev_payway == "3")
                {
                    rev_payway = "SUP";
                }
                else
                {
                    rev_payway = "SPY";
                }
                response.data = CFAS.AlterPayWay(sheetNo, rev_payway);
                response.success = true;
            }
            catch(Exception rex)
            {
                // Any exception, from parsing or from AlterPayWay, returns success = false with
                // the exception message and no data.
                response.message = rex.Message;
                response.success = false;
                return response;
            }
            return response;
        }
    }
}
