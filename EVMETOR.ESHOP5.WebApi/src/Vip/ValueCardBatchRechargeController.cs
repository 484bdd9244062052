/*
 * Handles the web requests for topping up stored-value member cards in batch at the current
 * branch. It also answers the lookups that screen needs. Each POST action checks the JSON body for
 * required keys and reads the branch, operator and area context from the base controller. It then
 * hands the work to the ValueCardBatchRechargeAppService held by the base class and returns either
 * the result or the exception's message in a response DTO. Several actions pack their result as
 * JSON text inside the message field. Branches whose trade type is "8" take a separate recharge
 * overload and also get a grant quota: a remaining difference plus a message type, which
 * BuildSystemSetting publishes to the client.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// CurrentBranchNo, CurrentOperId, CurrentBranchTradeType, CurrentAreaNo, IsAreaLogin,
    /// Sale_flag, Sale_id, IsVipOnly, BaseAS and Upload are not declared in this class; they come
    /// from BaseGridController.
    /// </summary>
    public class ValueCardBatchRechargeController : BaseGridController
    {
        /// <summary>
        /// Used only by LoadGridColumns, to fetch the operator's column layout for a grid flag.
        /// </summary>
        private GridCommonAppService _gridAS = new GridCommonAppService();
        /// <summary>
        /// Used only to read the TradeVersions system value, which decides whether the send_cnt
        /// column is hidden.
        /// </summary>
        private SysSettingService _sys = new SysSettingService();
        
        /// <summary>
        /// The base class receives the concrete app service here, and valueCardAppService below
        /// reads it back through BaseAS.
        /// </summary>
        public ValueCardBatchRechargeController()
            : base(new ValueCardBatchRechargeAppService())
        {

        }
        /// <summary>
        /// Casts BaseAS to the concrete service type so that members found only on
        /// ValueCardBatchRechargeAppService (BatchRecharge, GetJMDGrant, VipManageByArea and so on)
        /// can be called.
        /// </summary>
        public ValueCardBatchRechargeAppService valueCardAppService
        {
            get { return (ValueCardBatchRechargeAppService)this.BaseAS; }
        }
        /// <summary>
        /// 系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("possavplus", valueCardAppService.PosSavPlus));//卡统一规则

            setting.Add(new JProperty("vipsavamtequal", valueCardAppService.VipsavAmtEqual));//判断【消费额】和【赠送余额】累计值是否相等（0的时候相等，1的时候不相等 对应配送表里的值【t_rm_vipcls.vipsavamtequal】）

            setting.Add(new JProperty("savinggrantset", valueCardAppService.SavingGrantSet));//积木盒 #754057 随机/比例发放,用于控制交易后是否判断发放数目,和按照发放数目进行发放处理
            #region 积木盒
            // The grant-related settings below let the client apply the trade type "8" rules
            // without making another request.
            setting.Add(new JProperty("currentBranchTradeType", this.CurrentBranchTradeType));
            // Starts at "0" and is changed only by the trade type "8" path of
            // GetJMDGrantDifferenceAmt. On other trade types the client gets msgType "0" and
            // savingdiffAmt 0, because that method returns its initial grant_amt of 0 there.
            string msgtype = "0";
            setting.Add(new JProperty("savingdiffAmt", this.GetJMDGrantDifferenceAmt(this.CurrentBranchNo, ref msgtype)));
            setting.Add(new JProperty("msgType", msgtype));
            #endregion
        }
        /// <summary>
        /// 储值卡批量充值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO ValueCardBatchRecharge([FromBody]JObject data)
        {
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                // Each required key is checked in turn, and the first one missing ends the request
                // with Message.ArgNull filled with that key's name. With Json.NET, an indexer
                // returns C# null only when the key is absent. A key sent with a JSON null value
                // passes these checks.
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rows");
                    return retDTO;
                }
                if (data["pay_way"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "pay_way");
                    return retDTO;
                }
                if (data["memo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "memo");
                    return retDTO;
                }

                // In this action the pay way is read into strNo and passed to BatchRecharge in the
                // position that follows the branch number.
                string strBranchNo = this.CurrentBranchNo;//门店编码
                string strNo = "";
                List<ValueCardBatchRechargeDTO> lstItems = data["rows"].ToObject<List<ValueCardBatchRechargeDTO>>();
                strNo = data["pay_way"].ToObject<string>();
                string strMemo = data["memo"].ToObject<string>();
                string flowno = data["flowno"] == null ? "" : data["flowno"].ToObject<string>();
                // An absent or empty sale_id becomes "9999", so checkSaleman and BatchRecharge
                // always get a non-empty salesman id.
                string strSaleID = data["sale_id"] == null || string.IsNullOrEmpty(data["sale_id"].ToObject<string>()) ? "9999" : data["sale_id"].ToObject<string>();
                string strErrMsg = string.Empty;

                // Runs before any row is touched. If it throws, the catch below returns its
                // message and nothing is recharged.
                this.valueCardAppService.checkSaleman(strSaleID);

                // All rows are normalized and validated in the loop below before BatchRecharge
                // runs, so a row that fails validation stops the whole batch before any card is
                // recharged.
                if (lstItems != null && lstItems.Count > 0)
                {                    
                    // 1.处理数据
                    lstItems.ForEach(v =>
                    {
                        //卡充值金额
                        v.recharge_amt = SIConverter.TryDec(v.recharge_amt, 0);
                        //支付金额
                        v.pay_amt = SIConverter.TryDec(v.pay_amt, 0);
                        //赠送金额
                        v.send_amt = SIConverter.TryDec(v.send_amt, 0);
                        //赠送次数
                        v.send_cnt = SIConverter.TryInt(v.send_cnt, 0);
                        //赠送积分
                        v.send_acc = SIConverter.TryDec(v.send_acc, 0);
                        // Focus is overwritten on every row, so it always names the card being
                        // processed. If vipValidator throws, the catch returns this same retDTO,
                        // and its focus still points the client at the failing card_id. After a
                        // full pass it names the last row.
                        FocusHelper fh = new FocusHelper()
                        {
                            field = "card_id",
                            key = new Dictionary<string, string>() { { "card_id", v.card_id } }
                        };
                        retDTO.focus = fh;
                        // 2.数据验证
                        valueCardAppService.vipValidator(v);
                    });

                    // 储值卡充值
                    // 交易时完成生成交易单据,会员卡成交(增减余额)
                    if (CurrentBranchTradeType == "8")
                    {
                        // 积木盒
                        bool bFlag = valueCardAppService.BatchRecharge(this.CurrentOperId, strBranchNo, strNo, lstItems, strMemo, flowno, ref strErrMsg, this.CurrentBranchTradeType, strSaleID);
                        // bFlag is copied into success only when an error message comes back. With
                        // an empty strErrMsg the response keeps BaseResponseDTO's default success
                        // whatever bFlag is, and the message stays unset.
                        if (!string.IsNullOrEmpty(strErrMsg))
                        {
                            retDTO.message = strErrMsg;
                            retDTO.success = bFlag;
                        }
                    }
                    else
                    {
                        bool bFlag = valueCardAppService.BatchRecharge(this.CurrentOperId, strBranchNo, strNo, lstItems, strMemo, flowno, ref strErrMsg, strSaleID);
                        // Same result handling as the trade type "8" branch: success follows bFlag
                        // only together with a returned error message.
                        if (!string.IsNullOrEmpty(strErrMsg))
                        {
                            retDTO.message = strErrMsg;
                            retDTO.success = bFlag;
                        }
                    }
                }
                else
                {
                    // Reached when rows deserialized to null or to an empty list, for example when
                    // the client posts "rows": [].
                    retDTO.success = false;
                    retDTO.message = "明细数据不能为空！";
                    return retDTO;
                }
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        /// <summary>
        /// 获取小票号
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO GetFlowNoAndEnAmt([FromBody]JObject data)
        {
            // Returns a newly generated flow number for the current branch together with payAmt
            // converted by GetAmtEn. The client has to parse both out of message.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["payAmt"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "payAmt");
                    return retDTO;
                }
                string strBranchNo = this.CurrentBranchNo;
                // A flow number is generated on every call, before payAmt is converted. If
                // GetAmtEn then throws, the generated number is not returned.
                string strFlowNo = valueCardAppService.GenerateFlowNo(strBranchNo);

                string strPayAmt = data["payAmt"].ToObject<string>();
                string strEnAmt = valueCardAppService.GetAmtEn(strPayAmt);

                // The result is JSON text built by concatenation, for example
                // {"flowno":"<number>","amt":"<converted text>"}. The client must parse message
                // rather than read typed fields.
                retDTO.message = "{\"flowno\":\"" + strFlowNo + "\",\"amt\":\"" + strEnAmt + "\"}";
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        /// <summary>
        /// 实时算出赠送金额，赠送余额，赠送次数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO GetSendAmtByRechargeAmt([FromBody]JObject data)
        {
            // Computes the bonus amount, points and count that go with a given recharge amount,
            // using the branch and the IsVipOnly switch.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rechargeAmt"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rechargeAmt");
                    return retDTO;
                }
                string strBranchNo = this.CurrentBranchNo;
                // IsVipOnly counts as on only when it is exactly "1". Any other value, including
                // null, means false.
                bool bIsVipOnly = GlobalContext.Gvar.IsVipOnly == "1" ? true : false;
                // A JSON null gives a null amount, which is passed on unchanged. A value that
                // cannot be read as a decimal throws, and the catch returns its message.
                decimal? dRechargeAmt = data["rechargeAmt"].ToObject<decimal?>();
                // The send amount is computed first because both GetSendAcc and GetSendCnt take it
                // as input alongside the recharge amount.
                decimal sendAmt = valueCardAppService.GetSendAmtByRechargeAmt(dRechargeAmt, strBranchNo, bIsVipOnly);
                decimal? sendAcc = valueCardAppService.GetSendAcc(dRechargeAmt, sendAmt, bIsVipOnly, strBranchNo);
                decimal? sendCnt = valueCardAppService.GetSendCnt(dRechargeAmt, sendAmt, bIsVipOnly, strBranchNo);
                // A null acc or cnt turns into an empty string when concatenated, so the client
                // can receive "acc":"". Decimals keep their scale in the text, so 50.00 appears as
                // "50.00".
                retDTO.message = "{\"amt\":\"" + sendAmt + "\",\"acc\":\"" + sendAcc + "\",\"cnt\":\"" + sendCnt + "\"}";
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        /// <summary>
        /// 取卡余额对应的赠送金额和积分
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public QueryDetailResponseDTO<t_rm_vip_saveset> GetSendAmtAndAcc()
        {
            // Returns the branch's recharge bonus rules as a list in details. No request body is
            // needed, because the branch and the IsVipOnly switch come from the session and global
            // context.
            QueryDetailResponseDTO<t_rm_vip_saveset> retDTO = new QueryDetailResponseDTO<t_rm_vip_saveset>();
            try
            {
                string strBranchNo = this.CurrentBranchNo;
                bool bIsVipOnly = GlobalContext.Gvar.IsVipOnly == "1" ? true : false;
                List<t_rm_vip_saveset> lst;
                lst = valueCardAppService.GetSendAmtAndAcc(strBranchNo, bIsVipOnly);
                retDTO.details = lst;
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        /// <summary>
        /// 充值比例发放积分
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO GetSendAcc([FromBody]JObject data)
        {
            // Recomputes only the bonus points. It uses the sendAmt sent by the client instead of
            // one derived from the recharge amount, as GetSendAmtByRechargeAmt does.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rechargeAmt"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rechargeAmt");
                    return retDTO;
                }
                if (data["sendAmt"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sendAmt");
                    return retDTO;
                }
                string strBranchNo = this.CurrentBranchNo;
                bool bIsVipOnly = GlobalContext.Gvar.IsVipOnly == "1" ? true : false;
                decimal? dRechargeAmt = data["rechargeAmt"].ToObject<decimal?>();
                decimal? sendAmt = data["sendAmt"].ToObject<decimal?>();
                // Same rule source as in GetSendAmtByRechargeAmt, with the same branch and
                // IsVipOnly flag, so the two actions agree when they are given the same inputs.
                decimal? sendAcc = valueCardAppService.GetSendAcc(dRechargeAmt, sendAmt, bIsVipOnly, strBranchNo);
                retDTO.message = "{\"acc\":\"" + sendAcc + "\"}";
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        
        /// <summary>
        /// Imports recharge rows from an uploaded file and returns the valid rows for the client to
        /// edit. The answer is always serialized as JSON text with a text/html content type,
        /// including on error.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> ValueCardBatchImport()
        {
            // Created before the try block, so that both the upload-failure path and the final
            // serialization write into the same response. Request.CreateResponse() with no status
            // gives 200 OK, so errors are reported only inside the JSON body.
            HttpResponseMessage retDTO = this.Request.CreateResponse();
            ImportResponseDTO<ValueCardBatchRechargeDTO> retDTO1 = new ImportResponseDTO<ValueCardBatchRechargeDTO>(); //上传返回对象！        
            try
            {
                HttpContext.Current.Server.MapPath("~/ExportFiles");
                // If the upload fails, the upload result itself is returned as the body and the
                // file is never parsed.
                UploadResult upResultDTO = await Upload();
                if (!upResultDTO.success)
                {
                    string st1 = JObject.FromObject(upResultDTO).ToString();
                    retDTO.Content = new StringContent(st1, System.Text.Encoding.UTF8, "text/html");
                    return retDTO;
                }

                string excelPath = upResultDTO.fileServerPath;
                string ExcelSuffix = upResultDTO.fileExtension;

                int dataCount = 0;
                // Session and branch context is handed to the import as named tokens, so the
                // service can apply the same branch, area and salesman scoping that the
                // interactive queries use.
                var dynParams = new Dictionary<string, JToken>();
                dynParams.Add("sale_flag", JToken.FromObject(this.Sale_flag));
                dynParams.Add("sale_id", JToken.FromObject(this.Sale_id));
                dynParams.Add("IsAreaLogin", JToken.FromObject(this.IsAreaLogin));
                dynParams.Add("CurrentAreaNo", JToken.FromObject(this.CurrentAreaNo));
                dynParams.Add("CurrentBranchNo", JToken.FromObject(this.CurrentBranchNo));
                dynParams.Add("VipManageByArea", JToken.FromObject(this.valueCardAppService.VipManageByArea));
                dynParams.Add("IsVipOnly", JToken.FromObject(this.IsVipOnly));
                dynParams.Add("CurrentOperId", JToken.FromObject(this.CurrentOperId));

                // dataCount receives the number of records read from the file, and lst holds only
                // the ones the service accepted.
                List<ValueCardBatchRechargeDTO> lst = valueCardAppService.ValueCardBatchImport(excelPath, dynParams, out dataCount);

                int resultCount = 0;

                if (lst != null && lst.Count > 0)
                {
                    // The message reports accepted and rejected counts. With dataCount 10 and 7
                    // rows returned, it reads 成功导入7个记录,3个记录无效,没有导入！.
                    resultCount = lst.Count;                      //有效的导入记录
                    retDTO1.details.AddRange(lst);                   //将返回的明细列表导入到返回的对象
                    if ((dataCount - resultCount) == 0)
                    {
                        retDTO1.message = "成功导入" + resultCount + "个记录," + (dataCount - resultCount) + "个记录无效,没有导入！";
                    }
                    else
                    {
                        retDTO1.message = "成功导入" + resultCount + "个记录," + (dataCount - resultCount) + "个记录无效,没有导入！";
                    }
                }
                else
                {
                    // Covers both a null list and an empty list, that is, a file where no record
                    // was accepted.
                    retDTO1.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                }
            }
            catch (Exception e)
            {
                // Any failure, including a parse error inside ValueCardBatchImport, is carried in
                // retDTO1 and still goes out through the serialization below.
                retDTO1.success = false;
                retDTO1.message = e.Message;
            }
            string st = JObject.FromObject(retDTO1).ToString();
            retDTO.Content = new StringContent(st, System.Text.Encoding.UTF8, "text/html");
            return retDTO;
        }
        /// <summary>
        /// 查找卡类别数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CardTypeDTO> QueryCardTypes([FromBody]JObject data)
        {
            // Lists card types for a picker, optionally paged, filtered by clsNo and a query
            // string, and narrowed by pid.
            GridResponseDTO<CardTypeDTO> retDTO = new GridResponseDTO<CardTypeDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                // A request for page "2" is answered with the untouched response and no rows,
                // before any query runs.
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    return retDTO;
                }

                int? rows = data["rows"] == null ? null : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? null : data["page"].ToObject<int?>();
                // With loadAll true, rows and page are cleared, so the query is unpaged whatever
                // the client sent.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string strQuery = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                int recordCount = 0;
                CardTypeAppService appHelper = new CardTypeAppService();

                List<CardTypeDTO> lstCardTypes = appHelper.QueryCardTypes(clsNo, strQuery, this.IsAreaLogin,
                                            this.CurrentAreaNo, this.CurrentBranchNo, page, rows,
                                            out recordCount);
                #region 如果前台传了PID，根据参数筛选
                // The pid filter runs in memory on the rows already fetched, after paging. Both
                // sides are trimmed, so " A1 " matches "A1".
                if (data["pid"] != null)
                {
                    string pid = data["pid"].ToObject<string>();
                    lstCardTypes = lstCardTypes.Where(t => t.pid.Trim() == pid.Trim()).ToList();
                }
                #endregion
                // With loadAll, recordCount is recounted after the pid filter, so it reflects the
                // filtered list.
                if (loadAll)
                {
                    recordCount = lstCardTypes.Count;
                }
                if (lstCardTypes != null && lstCardTypes.Count > 0)
                {
                    retDTO.rows.AddRange(lstCardTypes);
                }
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        #region 364397 储值卡批量充值搜索会员条件改成个性化设置
        /// <summary>
        /// 查询会员
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<ValueCardBatchRechargeVipDTO> QueryVips([FromBody]JObject data)
        {
            // Searches members for the batch recharge grid, paged and scoped by class, branch,
            // area and the operator. The total goes back in retDTO.total for the grid's pager.
            GridResponseDTO<ValueCardBatchRechargeVipDTO> retDTO = new GridResponseDTO<ValueCardBatchRechargeVipDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                // rows, page and clsNo must all be present even when loadAll is sent, although
                // loadAll then discards rows and page.
                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rows");
                    return retDTO;
                }
                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "page");
                    return retDTO;
                }
                if (data["clsNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "clsNo");
                    return retDTO;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string strQuery = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string valueCardAppService_VipManageByArea = this.valueCardAppService.VipManageByArea;
                string CurrentBranchNo = this.CurrentBranchNo;
                string IsVipOnly = GlobalContext.Gvar.IsVipOnly;

                int recordCount = 0;

                // Salesman context is passed as named tokens. A null global Sale_id is sent as an
                // empty string.
                Dictionary<string, JToken> dynParams = new Dictionary<string, JToken>();
                dynParams.Add("sale_flag", JToken.FromObject(this.Sale_flag));
                dynParams.Add("sale_id", JToken.FromObject(GlobalContext.Gvar.Sale_id ?? ""));

                List<ValueCardBatchRechargeVipDTO> lstItems = this.valueCardAppService.QueryVipInfos(
                    this.CurrentOperId,
                    IsVipOnly,
                    CurrentBranchNo,
                    this.IsAreaLogin,
                    this.CurrentAreaNo,
                    valueCardAppService_VipManageByArea,
                    clsNo,
                    strQuery,
                    page,
                    rows,
                    dynParams,
                    out recordCount);

                // An unpaged load reports the number of rows actually returned as the total,
                // instead of the count from the query.
                if (loadAll)
                {
                    recordCount = lstItems.Count;
                }

                if (lstItems != null && lstItems.Count > 0)
                {
                    retDTO.rows.AddRange(lstItems);
                }
                // total is set even when no rows came back, so an empty search reports 0 or the
                // query's count.
                retDTO.total = recordCount;
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
            return retDTO;
        }
        #endregion
        /// <summary>
        /// 加载表格列配置数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public LoadGridColumnsResponseDTO LoadGridColumns([FromBody]JObject data)
        {
            // Returns the saved column layout for the grid named by flag and the current operator,
            // adjusted by the TradeVersions system setting.
            LoadGridColumnsResponseDTO retDTO = new LoadGridColumnsResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["flag"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "flag");
                    return retDTO;
                }
                string flag = data["flag"].ToObject<string>();
                string sheetType = data["sheetType"] == null ? "" : data["sheetType"].ToObject<string>();
                List<GridColumnDTO> lstItems = null;
                lstItems = _gridAS.LoadGridColumns(flag, this.CurrentOperId);
                string TradeVersions = _sys.GetSystemValByVarId("TradeVersions", "");
                // When TradeVersions is "A", the send_cnt column is removed from the layout. Only
                // the first column with that field is removed.
                if (TradeVersions == "A")
                {
                    bool f = lstItems.Any(e => e.field == "send_cnt");
                    if (f == true)
                    {
                        GridColumnDTO s = lstItems.First(e => e.field == "send_cnt");
                        lstItems.Remove(s);
                    }
                }
                    if (lstItems != null && lstItems.Count > 0)
                    {
                        retDTO.columns.AddRange(lstItems);
                    }

                    return retDTO;
                }
                catch (Exception e)
                {
                    // Reports the message from at most two levels down: the inner exception's
                    // message, or that exception's own inner message if there is one. Deeper
                    // causes are not unwrapped.
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage = e.InnerException.Message;
                        if (e.InnerException.InnerException != null)
                        {
                            strMessage = e.InnerException.InnerException.Message;
                        }
                    }
                    retDTO.success = false;
                    retDTO.message = strMessage;
                    return retDTO;
                }
            }
        /// <summary>
        /// 查询积木盒发放额度
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO GetJMDGrant([FromBody]JObject data)
        {
            // Returns the branch's grant quota as {"grant_amt":"<amount>"} in message. This
            // happens only for trade type "8" when a grant record exists. In every other case
            // success is false and no message is set.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                if (this.CurrentBranchTradeType == "8")
                {
                    t_sys_saving_grant jmdGrant = valueCardAppService.GetJMDGrant(this.CurrentBranchNo);
                    if (jmdGrant != null)
                    {
                        retDTO.success = true;
                        // A null grant_amt turns into an empty string here, giving
                        // {"grant_amt":""}.
                        retDTO.message = "{\"grant_amt\":\"" + jmdGrant.grant_amt + "\"}"; //发放额度
                        return retDTO;
                    }
                    else
                    {
                        retDTO.success = false;
                        return retDTO;
                    }
                }
                else
                {
                    retDTO.success = false;
                    return retDTO;
                }
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                return retDTO;
            }
        }
        /// <summary>
        /// 获取积木盒可发放差额 -传
        /// </summary>
        /// <returns></returns>
        public decimal? GetJMDGrantDifferenceAmt(string branchNo)
        {
            // Remaining grant quota for a branch: the granted amount minus the amount already used
            // within the grant's date range, floored at 0. Only trade type "8" is computed. Other
            // types get the initial 0.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            decimal? grant_amt = new decimal(0);      //发放额度
            decimal? jmd_used_amt = new decimal(0);   //已使用额度
            try
            {
                if (this.CurrentBranchTradeType == "8")
                {
                    t_sys_saving_grant jmdGrant = valueCardAppService.GetJMDGrant(branchNo);
                    if (jmdGrant != null)
                    {
                        retDTO.success = true;
                        // A missing grant amount counts as 0, so a grant record with no amount
                        // always leaves a difference of 0.
                        grant_amt = jmdGrant.grant_amt == null ? new decimal(0) : jmdGrant.grant_amt; //发放额度
                        // Runs on jmdGrant before its begin_date and end_date are passed to
                        // GetJMDUsedAmt, so any change it makes to those dates moves the window in
                        // which used amounts are counted.
                        valueCardAppService.SetJMDGrantDate(jmdGrant);
                        jmd_used_amt = valueCardAppService.GetJMDUsedAmt(branchNo, jmdGrant.begin_date, jmdGrant.end_date);//已使用额度
                        // A lifted comparison with a null operand is false, so a null used amount
                        // falls through to 0. With a grant of 1000 and 300 used the result is 700.
                        // With 1200 used, or exactly 1000, it is 0.
                        if (grant_amt > jmd_used_amt && grant_amt != null && jmd_used_amt != null)
                        {
                            return grant_amt - jmd_used_amt;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        retDTO.success = false;
                        return 0;
                    }
                }
                else
                {
                    //这种方式不执行
                    return grant_amt;
                }
            }
            catch (Exception e)
            {
                // The exception is rethrown after being recorded, so callers such as
                // BuildSystemSetting see the failure itself rather than a 0 difference.
                retDTO.success = false;
                retDTO.message = e.Message;
                throw;
            }
            // Not reached: every path above returns a value or rethrows the exception.
            return grant_amt;
        }
        /// <summary>
        /// 获取积木盒可发放差额
        /// </summary>
        /// <returns></returns>
        public decimal? GetJMDGrantDifferenceAmt(string branchNo,ref string msgType)
        {
            // Same quota calculation as the overload above. It also reports why the result is what
            // it is, through msgType.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            decimal? grant_amt = new decimal(0);      //发放额度
            decimal? jmd_used_amt = new decimal(0);   //已使用额度
            try
            {
                if (this.CurrentBranchTradeType == "8")
                {
                    t_sys_saving_grant jmdGrant = valueCardAppService.GetJMDGrant(branchNo);
                    if (jmdGrant != null)
                    {
                        retDTO.success = true;
                        // As in the other overload, a null granted amount is treated as 0 before
                        // the comparison.
                        grant_amt = jmdGrant.grant_amt == null ? new decimal(0) : jmdGrant.grant_amt; //发放额度
                        valueCardAppService.SetJMDGrantDate(jmdGrant);
                        jmd_used_amt = valueCardAppService.GetJMDUsedAmt(branchNo, jmdGrant.begin_date, jmdGrant.end_date);//已使用额度
                        // msgType "0" means quota remains and the difference is returned. For
                        // example, 1000 granted with 400 used returns 600.
                        if (grant_amt > jmd_used_amt && grant_amt != null && jmd_used_amt != null)
                        {
                            msgType = "0";
                            return grant_amt - jmd_used_amt;//可发放差额
                        }
                        else
                        {
                            // msgType "2" covers a grant that is used up or over-used, and also a
                            // null used amount. In each of these cases the difference returned is
                            // 0.
                            msgType = "2";
                            return 0;
                        }
                    }
                    else
                    {
                        // msgType "1" means the branch has no grant record at all.
                        msgType = "1";
                        return 0;
                    }
                }
                else
                {
                    //这种方式不执行
                    return grant_amt;
                }
            }
            catch (Exception e)
            {
                retDTO.success = false;
                retDTO.message = e.Message;
                // Rethrown so the failure surfaces to the caller. BuildSystemSetting does not
                // catch it.
                throw;
            }
            return grant_amt;
        }
    }
}
