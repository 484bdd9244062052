/*
 * Serves the web API for one recpay sheet type (master t_fm_recpay_ly_master, detail
 * t_fm_recpay_ly_detail) on top of BaseSheetController. It adds branch lookup endpoints, a
 * supplier/branch/date record query, list filter and sort overrides, extra sub-order settings and
 * print-column loading. Each HttpPost endpoint first checks its JSON body for required keys and
 * returns success=false with a Message.ArgNull text naming the first missing key. It then passes
 * the request values, plus session context such as operator, branch, area and trade type, to
 * CommonAppService or DXAppService. Any exception inside the try block becomes success=false with
 * the exception text instead of propagating.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// Binds the generic sheet controller to the DX DTOs and the recpay entities, so inherited
    /// sheet endpoints and the overrides below all work on t_fm_recpay_ly_master and
    /// t_fm_recpay_ly_detail rows.
    /// </summary>
    public class DXController : BaseSheetController<DXMasterDTO, DXDetailDTO, DXOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {
        /// <summary>
        /// Holds the service used only for the branch lookups; each controller instance creates its
        /// own.
        /// </summary>
        CommonAppService ComAS;

        /// <summary>
        /// The base class receives a new DXAppService, which the DXAS property relies on when it
        /// casts the base service back.
        /// </summary>
        public DXController() : base(new DXAppService())
        {
            ComAS = new CommonAppService();
        }

        /// <summary>
        /// Casts the base service back to DXAppService; this holds only while the constructor
        /// passes a DXAppService, and any other service type would throw InvalidCastException on
        /// first use.
        /// </summary>
        protected DXAppService DXAS
        {
            get { return (DXAppService)BaseAS; }
        }

        /// <summary>
        /// 通过关键字加载分店信息
        /// </summary>
        /// <param name="data">{id, clsNo}</param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The checks run in a fixed order (data, id, clsNo), so a body missing both id and
                // clsNo reports only id.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                string branchNo = data["id"].ToObject<string>();
                // Trimming before the test rejects a whitespace-only code such as "  " as well as
                // an empty one.
                if (string.IsNullOrEmpty(branchNo.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入分店编码！", branchNo);
                    return result;
                }
                // The match is case-sensitive: "ALL" returns a synthetic all-branches row with
                // count 1 and no service call, while "all" goes to the normal lookup.
                if (branchNo == "ALL")
                {
                    result.data = new BranchDTO() { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" };
                    result.count = 1;
                    return result;
                }
                string operaNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                //依据分店权限类型
                string filterTradeType = GlobalContext.Gvar.BranchHeader;
                Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
                dic.Add("chainStoreType", data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>());
                dic.Add("CurrentOperId", JToken.FromObject(CurrentOperId));
                dic.Add("CurrentBranchNo", JToken.FromObject(CurrentBranchNo));
                dic.Add("CurrentAreaNo", JToken.FromObject(CurrentAreaNo));
                dic.Add("IsAreaLogin", JToken.FromObject(IsAreaLogin));
                dic.Add("CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType));
                dic.Add("BranchHeader", JToken.FromObject(filterTradeType));
                // A missing tradeType or filterTradeType reads as "", a missing chainStoreType as "0".
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeTypeStr = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                // The trailing "0" and "" arguments are fixed for this endpoint. Argument order
                // differs from QueryBranches, so align any change with the CommonAppService
                // signature.
                List<BranchDTO> branchList = ComAS.QueryBranchById(
                    branchNo,
                    CurrentBranchTradeType,
                    tradeType,
                    filterTradeTypeStr,
                    operaNo,
                    CurrentBranchNo,
                    IsAreaLogin,
                    CurrentAreaNo,
                    CurrentOperId, chainStoreType, "0", "");
                // count always carries the number of matches. With one match data is that branch;
                // with several data stays null but count shows the ambiguity, so a code matching 3
                // branches gives data=null, count=3. With none, count is 0 and the message reports
                // the missing branch.
                if (branchList != null && branchList.Count > 0)
                {
                    if (branchList.Count > 1)
                    {
                        result.data = null;
                        result.count = branchList.Count;
                    }
                    else
                    {
                        result.data = branchList[0];
                        result.count = branchList.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", branchNo);
                }
                return result;
            }
            catch (Exception e)
            {
                // Conversion errors also land here, such as an id value that cannot become a
                // string.
                result.success = false;
                result.message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// 加载分店信息列表
        /// </summary>
        /// <param name="data">{rows, page, loadAll, query, clsNo}</param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody] JObject data)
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
                // rows, page and clsNo are required even when loadAll is true, because the checks
                // run before loadAll is read.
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
                // Nullable ints let loadAll send null page and row values to the service, which
                // marks the query as unpaged.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string querystr = data["query"] == null ? "" : data["query"].ToObject<string>();
                string operaNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int totalCount = 0;
                //依据分店权限类型
                string filterTradeType = GlobalContext.Gvar.BranchHeader;
                Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
                dic.Add("chainStoreType", data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>());
                dic.Add("CurrentOperId", JToken.FromObject(CurrentOperId));
                dic.Add("CurrentBranchNo", JToken.FromObject(CurrentBranchNo));
                dic.Add("CurrentAreaNo", JToken.FromObject(CurrentAreaNo));
                dic.Add("IsAreaLogin", JToken.FromObject(IsAreaLogin));
                dic.Add("CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType));
                dic.Add("BranchHeader", JToken.FromObject(filterTradeType));
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeTypeStr = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                //查询分店列表
                List<BranchDTO> branchList = ComAS.QueryBranches(
                    CurrentBranchNo,
                    CurrentBranchTradeType,
                    IsAreaLogin, CurrentAreaNo,
                    operaNo, tradeType,
                    filterTradeTypeStr,
                    querystr, page,
                    rows, out totalCount,
                    CurrentOperId, chainStoreType, "0", "");
                // In an unpaged load the list itself is the full result, so its length replaces
                // the count returned through the out parameter.
                if (loadAll)
                {
                    totalCount = branchList.Count;
                }
                if (branchList != null && branchList.Count > 0)
                {
                    result.rows.AddRange(branchList);
                }
                // The all-branches row always goes first, even on an empty result. total adds one
                // for it: 25 matches paged by 10 give 11 rows (ALL plus 10) and total 26.
                result.rows.Insert(0, new BranchDTO() { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" });
                result.total = totalCount + 1;
                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;
                return result;
            }
        }

        #region 主挂接口的查询
        /// <summary>
        /// Builds on the base class's expressions and appends one per recognised filter key in the
        /// request; keys that are absent or unusable add nothing.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ly_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_fm_recpay_ly_master, bool>>> whereList = base.CreateWhereExpression(data);
            #region 审核标志
            // Only text that bool.TryParse accepts ("true"/"false", any case) filters. true keeps
            // approve_flag "1"; false keeps every other value, including null; anything else
            // leaves approval unfiltered.
            if (bool.TryParse(data["approved"]?.ToString(), out bool approve))
            {
                if (approve)
                {
                    whereList.Add(m => m.approve_flag == "1");
                }
                else
                {
                    whereList.Add(m => m.approve_flag != "1");
                }
            }
            #endregion
            #region 供应商
            if (data["supplyNo"] != null)
            {
                // The value goes into a local that the expression captures; an empty supplyNo adds
                // no filter.
                string customerNo = data["supplyNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    whereList.Add(m => m.sup_no == customerNo);
                }
            }
            #endregion
            #region 应付额
            if (data["sheetAmt"] != null)
            {
                string sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                // The amount arrives as text and filters only when it parses to a positive number.
                // "100" keeps rows with sheet_amt above 100 (strictly), and rows with a null
                // sheet_amt drop out; "0", "-5" or "abc" add nothing.
                if (decimal.TryParse(sheetAmt, out sheetAmtm))
                {
                    if (sheetAmtm > 0)//只针对正数过滤
                    {
                        whereList.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                    }
                }
            }
            #endregion

            #region 超市数据过滤
            // When SupermarketWhereExpression returns supplier numbers, the list is limited to
            // those suppliers; a null or empty result leaves suppliers unrestricted.
            IList<string> supplierNo = SupermarketWhereExpression();
            if (supplierNo != null && supplierNo.Count > 0)
            {
                whereList.Add(f => supplierNo.Contains(f.sup_no));
            }
            #endregion

            return whereList;
        }
        #endregion

        #region 副挂接口的查询
        /// <summary>
        /// Maps the sort key to a DXOrderDTO selector. Any order other than exactly "asc",
        /// including a missing one or "ASC", gives asc=false; a missing or unlisted sort key
        /// returns null.
        /// </summary>
        protected override Expression<Func<DXOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DXOrderDTO, object>> result = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no": result = e => e.sheet_no; break;
                    // approved, oper_date and sheet_amt are wrapped in anonymous objects, while
                    // sheet_no, oper_name and sup_name return the field directly.
                    case "approved": result = e => new { e.approved }; break;
                    case "oper_name": result = e => e.oper_name; break;
                    case "sup_name": result = e => e.sup_name; break;
                    case "oper_date": result = e => new { e.oper_date }; break;
                    case "sheet_amt": result = e => new { e.sheet_amt }; break;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 依据供应商&分店查询对账记录
        /// </summary>
        /// <param name="obj">{supcustNo,startDate,endDate,branchNo}</param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<DXDetailDTO> GetDXDTOBySelectedSupcustNo([FromBody]JObject obj)
        {
            GridResponseDTO<DXDetailDTO> result = new GridResponseDTO<DXDetailDTO>();
            try
            {
                // All four keys must be present, checked in the order obj, supcustNo, branchNo,
                // startDate, endDate; the first one missing is the one reported.
                if (obj == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "obj");
                    return result;
                }
                if (obj["supcustNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "supcustNo");
                    return result;
                }
                if (obj["branchNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branchNo");
                    return result;
                }
                if (obj["startDate"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "startDate");
                    return result;
                }
                if (obj["endDate"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "endDate");
                    return result;
                }
                var sup_no = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
                var branch_no = obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";
                // A date value that cannot convert to DateTime throws here, and the catch block
                // turns it into the error message.
                var startDate = obj["startDate"] == null ? null : obj["startDate"].ToObject<DateTime?>();
                var endDate = obj["endDate"] == null ? null : obj["endDate"].ToObject<DateTime?>();
                // The service can write a message into retMsg by reference; that message alone
                // decides success below.
                string retMsg = string.Empty;
                //依据分店权限类型
                var filterTradeType = GlobalContext.Gvar.BranchHeader;
                List<DXDetailDTO> dxList = DXAS.GetDXDTOBySelectedSupcustNo(
                         sup_no,
                         startDate,
                         endDate,
                         branch_no,
                         filterTradeType,
                         ref retMsg);
                // The footer comes from the same rows, through the base sheet service type, only
                // when at least one record came back; otherwise rows stay empty and total and
                // footer keep their defaults.
                if (dxList.Any())
                {
                    result.rows.AddRange(dxList);
                    result.total = dxList.Count;
                    result.footer = ((BaseSheetAppService<DXMasterDTO, DXDetailDTO, DXOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_ly_detail>)DXAS).GetFooterDTO(result.rows);
                }
                // A non-empty retMsg sets success=false even when rows were returned, and both the
                // rows and the message go back to the caller.
                if (!string.IsNullOrEmpty(retMsg))
                {
                    result.success = false;
                }
                else
                {
                    result.success = true;
                }
                result.message = retMsg;
                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// Adds the base settings first, then five flags from the sheet service. JObject.Add throws
        /// on a property name already present, so the base must not have added any of these names.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
        }

        /// <summary>
        /// 读取动态报表字段 以及偏好设置中的报表字段
        /// </summary>
        /// <param name="data">{page_id, temp_no, menuId}</param>
        /// <returns></returns>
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
                // temp_no converts to decimal, so a non-numeric value throws and is returned as
                // success=false with the exception text.
                decimal temp_no = data["temp_no"].ToObject<decimal>();
                string menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();
                // This sheet sends empty trade type and shift-date type values to the column
                // loader; only the page, template, menu and current operator vary per call.
                string tradeType = "";
                string shiftDateType = "";
                IList<PrintGridColumnDTO> columns = DXAS.LoadPrintGridColumns(page_id, temp_no, menuId, tradeType, shiftDateType, CurrentOperId);
                result.Add(new JProperty("success", true));
                result.Add(new JProperty("columns", JArray.FromObject(columns)));
                return result;
            }
            catch (Exception e)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", e.Message));
                return result;
            }
        }
    }
}
