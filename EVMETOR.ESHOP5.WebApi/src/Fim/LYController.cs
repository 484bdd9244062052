/*
 * Serves the Web API endpoints for the sheets built on the t_fm_recpay_ly master and detail
 * entities, on top of the generic sheet handling in BaseSheetController. The constructor passes an
 * LYAppService to the base, and the LYAS property later casts that same instance back for the
 * controller's own calls. Branch lookups go through a separate CommonAppService, and each call
 * carries the logged-in operator, branch, area and trade type. The filter and sort overrides
 * supply expressions that the base listing logic applies. The endpoints report bad input and
 * caught exceptions through success=false and a message in the response.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class LYController : BaseSheetController<LYMasterDTO, LYDetailDTO, LYOrderDTO, Entity.t_fm_recpay_ly_master, Entity.t_fm_recpay_ly_detail>
    {
        /// <summary>
        /// Created in the constructor and used only by the two branch endpoints.
        /// </summary>
        CommonAppService ComAS = null;
        public LYController() : base(new LYAppService())
        {
            ComAS = new CommonAppService();
        }
        /// <summary>
        /// The cast works because the constructor hands an LYAppService to the base. If the base
        /// were given any other service type, every LYAS access would throw InvalidCastException.
        /// </summary>
        protected EVMETOR.ESHOP5.Application.Fim.LYAppService LYAS { get { return (LYAppService)BaseAS; } }
        #region 查询单个分店信息

        /// <summary>
        /// 查询单个分店信息
        /// </summary>
        /// <param name="data">
        /// id:分店编号
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                // Checks run in a fixed order, and only the first missing key is reported.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                // clsNo must be present as a key, even if its value is empty. Because of this
                // early return, the empty-string fallback when clsNo is read below never applies.
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }

                string id = data["id"].ToObject<string>();
                // A blank or whitespace-only id is rejected before any query runs.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入分店编码！", id);
                    return result;
                }
                // "ALL" is matched case-sensitively and returns a synthetic "all branches" row
                // with count 1, without querying the service.
                if (id == "ALL")
                {
                    result.data = new BranchDTO() { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" };
                    result.count = 1;
                    return result;
                }

                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                //查询时是否区分门店类型
                //总部门店
                string check_branch_header = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.BranchHeader;
                JObject jobChainStoreType = new JObject(new JProperty("chainStoreType", data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>()),
                   new JProperty("CurrentOperId", JToken.FromObject(CurrentOperId)),
                   new JProperty("CurrentBranchNo", JToken.FromObject(CurrentBranchNo)),
                   new JProperty("CurrentAreaNo", JToken.FromObject(CurrentAreaNo)),
                   new JProperty("IsAreaLogin", JToken.FromObject(IsAreaLogin)),
                   new JProperty("CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType)),
                   new JProperty("BranchHeader", JToken.FromObject(check_branch_header)));
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                // Defaults to "0" when absent, the same default used by the JObject built just
                // above.
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();//直营不包含连锁加盟店(默认传值)
                // The last two arguments are always "0" and "". The current session's branch,
                // area, trade type and operator are passed with the caller's filters.
                List<BranchDTO> data2 = ComAS.QueryBranchById(id, CurrentBranchTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, chainStoreType, "0", "");
                if (data2 != null && data2.Count > 0)
                {
                    // More than one match returns no data but keeps the count. A caller can
                    // therefore tell an ambiguous id (for example, 3 matches gives data null and
                    // count 3) from a missing one (count 0 plus a message).
                    if (data2.Count > 1)
                    {
                        result.data = null;
                        result.count = data2.Count;
                    }
                    else
                    {
                        result.data = data2[0];
                        result.count = data2.Count;
                    }
                }
                else
                {
                    // Not found still leaves success as initialised. Only data, count and the
                    // message signal the miss.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        #endregion

        #region 分页查询分店单据
        /// <summary>
        /// Returns one page of branches, always with an extra "ALL" row on top. The rows, page and
        /// clsNo keys are required even when loadAll is set.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            GridResponseDTO<BranchDTO> result = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // With loadAll, page and rows are passed to the service as null instead of the
                // requested values.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int iRecordCount = 0;//返回总记录数
                //查询时是否区分门店类型
                //总部门店
                string check_branch_header = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.BranchHeader;
                JObject jobChainStoreType = new JObject(new JProperty("chainStoreType", data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>()),
                   new JProperty("CurrentOperId", JToken.FromObject(CurrentOperId)),
                   new JProperty("CurrentBranchNo", JToken.FromObject(CurrentBranchNo)),
                   new JProperty("CurrentAreaNo", JToken.FromObject(CurrentAreaNo)),
                   new JProperty("IsAreaLogin", JToken.FromObject(IsAreaLogin)),
                   new JProperty("CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType)),
                   new JProperty("BranchHeader", JToken.FromObject(check_branch_header)));
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();//直营不包含连锁加盟店(默认传值)
                List<BranchDTO> list = ComAS.QueryBranches(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out iRecordCount, CurrentOperId, chainStoreType, "0", "");
                // In loadAll mode the total comes from the size of the returned list rather than
                // from the service's out count.
                if (loadAll)
                {
                    iRecordCount = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                }
                // The "ALL" row is inserted at position 0 of every page, and the total is
                // increased by one to match. For example, 25 branches with rows=10 gives 11 rows
                // on page 1 and a total of 26.
                result.rows.Insert(0, new BranchDTO() { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" });
                result.total = iRecordCount + 1;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        #endregion

        /// <summary>
        /// 构造单据搜索条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<Entity.t_fm_recpay_ly_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base filters and appends LY-specific ones. Each added expression is
            // returned in the same list.
            List<Expression<Func<Entity.t_fm_recpay_ly_master, bool>>> wheres = base.CreateWhereExpression(data);

            bool approved;
            // bool.TryParse accepts "true"/"false" in any letter case, which covers a JSON boolean
            // rendered as "True". A missing or unparsable value adds no approval filter.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {//已审核：审核标识=1
                    wheres.Add(m => m.approve_flag == "1");
                }
                else
                { //未审核：审核标识<> 1
                    // Anything other than exactly "1" counts as not approved.
                    wheres.Add(m => m.approve_flag != "1");
                }
            }

            #region 供应商/客户
            //供应商.客户
            if (data["supplyNo"] != null)
            {
                string customerNo = data["supplyNo"].ToObject<string>();
                // An empty supplyNo adds no filter. The local variable is captured by the
                // expression and compared against sup_no.
                if (!string.IsNullOrEmpty(customerNo))
                {
                    wheres.Add(m => m.sup_no == customerNo);
                }
            }
            //金额
            if (data["sheetAmt"] != null)
            {
                decimal sheetAmtm = 0;
                string sheetAmt = data["sheetAmt"].ToObject<string>();
                // Only a parseable, positive amount filters, and the comparison is strict. "100"
                // keeps sheets whose sheet_amt is above 100, while "0", "-5" or "abc" add nothing.
                // Rows with a null sheet_amt are always excluded by this filter.
                if (decimal.TryParse(sheetAmt, out sheetAmtm))
                {
                    if (sheetAmtm > 0)
                    {
                        wheres.Add(e => e.sheet_amt != null && (decimal)e.sheet_amt > sheetAmtm);
                    }
                }
            }

            #endregion
            return wheres;
        }
        /// <summary>
        /// Maps the grid's sort column name to a key on LYOrderDTO. An empty or unknown name
        /// returns null. asc is true only when order is exactly "asc", so a missing or different
        /// value means descending.
        /// </summary>
        protected override Expression<Func<LYOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<LYOrderDTO, object>> expr = null;
            string sort = data["sort"] == null ? "" : data["sort"].ToObject<string>();
            string order = data["order"] == null ? "" : data["order"].ToObject<string>();
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        expr = e => e.sheet_no;
                        break;
                    case "approved":
                        // Non-string columns are wrapped in a one-property anonymous object so the
                        // lambda can return object.
                        expr = e => new { e.approved };
                        break;
                    case "oper_name":
                        expr = e => e.oper_name;
                        break;
                    case "sup_name":
                        expr = e => e.sup_name;
                        break;
                    case "oper_date":
                        expr = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        expr = e => new { e.sheet_amt };
                        break;
                }
            }
            return expr;
        }

        /// <summary>
        /// Loads detail rows for one supplier or customer, branch and date range. All four keys
        /// must be present, although a JSON null date still reaches the service as a null
        /// DateTime?.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<LYDetailDTO> GetDXDTOBySelectedSupcustNo([FromBody]JObject obj)
        {
            GridResponseDTO<LYDetailDTO> res = new GridResponseDTO<LYDetailDTO>();
            try
            {
                if (obj == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "obj");
                    return res;
                }
                if (obj["supcustNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "supcustNo");
                    return res;
                }
                if (obj["branchNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "branchNo");
                    return res;
                }
                if (obj["startDate"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "startDate");
                    return res;
                }
                if (obj["endDate"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "endDate");
                    return res;
                }
                string supcustNo = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
                string branchNo = obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";
                DateTime? startDate = obj["startDate"] == null ? null : obj["startDate"].ToObject<System.Nullable<DateTime>>();
                DateTime? endDate = obj["endDate"] == null ? null : obj["endDate"].ToObject<System.Nullable<DateTime>>();
                string errorMsg = string.Empty;
                string branch_header = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.BranchHeader;
                // The branch header from global settings is passed with the filters, and the
                // service reports problems through errorMsg rather than by throwing.
                List<LYDetailDTO> data = LYAS.GetLYDTOBySelectedSupcustNo(supcustNo, startDate, endDate, branchNo, branch_header, ref errorMsg);
                // Rows, total and footer are filled only when data exists. The footer is computed
                // by the service from the rows just added.
                if (data.Any())
                {
                    res.rows.AddRange(data);
                    res.total = data.Count;
                    res.footer = LYAS.GetFooterDTO(res.rows);
                }
                // Success depends only on errorMsg. Rows can therefore come back together with
                // success=false and the service's message.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    res.success = false;
                }
                else
                {
                    res.success = true;
                }
                res.message = errorMsg;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// The base settings are added first, then five sheet-service flags. JObject.Add throws if
        /// the base already added any of these property names, so new keys must not collide with
        /// the base's.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));//审核后打印
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));//保存后提示审核
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));//负库存单据不允许保存
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));//打印框是否有分店
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));//自动保存
        }

        /// <summary>
        /// Returns the print grid columns for a page and template. Missing-input checks run outside
        /// the try block and return directly with success=false.
        /// </summary>
        [HttpPost]
        public override JObject LoadPrintGridColumns(JObject data)
        {
            JObject result = new JObject();
            if (data == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return result;
            }
            if (data["page_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return result;
            }
            if (data["temp_no"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return result;
            }
            try
            {
                string page_id = data["page_id"].ToObject<string>();
                // temp_no is read as a decimal. A value that cannot be converted throws, and the
                // catch reports that exception's message.
                decimal temp_no = data["temp_no"].ToObject<decimal>();
                string menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();
                string prt_paper_id = "";
                string printer = "";
                // prt_paper_id and printer are always passed empty, and the column layout is
                // requested for the current operator.
                IList<PrintGridColumnDTO> columns = LYAS.LoadPrintGridColumns(page_id, temp_no, menuId, prt_paper_id, printer, CurrentOperId); ;
                result.Add(new JProperty("success", true));
                // The columns are serialised into a JSON array under "columns" alongside
                // success=true.
                result.Add(new JProperty("columns", JArray.FromObject(columns)));
                return result;
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", ex.Message));
                return result;
            }
        }
    }
}
