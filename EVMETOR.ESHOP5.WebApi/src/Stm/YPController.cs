/*
 * Serves the pre-count sheet screens over HTTP. Almost every endpoint takes a JObject body and
 * checks the keys it needs, returning an ArgNull message for the first one missing. It then hands
 * the typed values to the YPAppService held by the base controller and wraps the result, or any
 * caught exception's message, in a response DTO carrying success and message. List endpoints share
 * one paging rule: rows and page are required, loadAll sets both to null, and total then becomes
 * the returned count. Exports write .xls files under ~/ExportFiles and return a relative path.
 * Imports run in two steps (upload the file and read its columns, then map and import), and saves
 * merge detail rows by item_no before the service stores them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// Binds the generic sheet controller to the pre-count master, detail and order DTOs and to the
    /// check-record master and detail entities. It overrides the base hooks for list filtering,
    /// sorting, settings, order queries and saving, and adds its own detail, scan, export, import
    /// and branch-picker endpoints.
    /// </summary>
    public class YPController : BaseSheetController<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// Casts the base controller's service to the concrete type. The cast holds because the
        /// constructor below hands the base a new YPAppService.
        /// </summary>
        protected YPAppService YPAS { get { return (YPAppService)this.BaseAS; } }
        /// <summary>
        /// Each controller instance gets its own new service instance, and that object is what
        /// BaseAS returns and what YPAS casts.
        /// </summary>
        public YPController() : base(new YPAppService() ) { }

        #region Controller中有公共的必须在前端参与的方法
        /// <summary>
        /// 根据输入的data，确定预盘单列表查询条件。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_checkrecord_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the conditions the base class builds from the same data and only appends
            // to that list, so every base filter still applies.
            List<Expression<Func<t_im_checkrecord_master, bool>>> whereExps = base.CreateWhereExpression(data);

            // Keeps only records whose trans_no is "YP", so master rows with other trans_no values
            // in the same entity set never appear in this list.
            whereExps.Add(m => m.trans_no == "YP");

            // branchNo is optional; a missing key or an empty string adds no branch condition,
            // while a value adds an exact match on branch_no.
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    whereExps.Add(m => m.branch_no == branchNo);
                }
            }
            // grantBranch is the JSON array string that QueryOrders adds, or the literal "ALL",
            // which skips the filter. A branch passes when the first four characters of its
            // branch_no are in the list; for example, with ["0101"] a row with branch_no "010105"
            // matches because "010105".Substring(0,4) is "0101".
            if (data["grantBranch"] != null)
            {
                var grantBranch = data["grantBranch"].ToObject<string>();
                if (grantBranch != "ALL")
                {
                    // The list is deserialized once here and captured by the lambda below, so the
                    // query provider sees it as a constant collection for a Contains test.
                    var grantBranchList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(grantBranch);
                    whereExps.Add(m => grantBranchList.Contains(m.branch_no.Substring(0,4)));
                }
            }

            // The tips filter applies only when isTips is the exact string "isTips"; any other
            // value, or no key, leaves the list unrestricted here.
            if (data["isTips"] != null)
                {
                    var isTips = data["isTips"].ToObject<string>();
                    if (isTips == "isTips")
                    {
                    // A CR service supplies the sheet numbers that getVoucherNo returns. Sheets
                    // whose sheet_no is in that list are excluded, and the exclusion is added only
                    // when the list is non-null and non-empty.
                    var CRAS = new CRAppService();
                    var vouList = CRAS.getVoucherNo();
                    if (vouList != null && vouList.Count > 0)
                    {
                        whereExps.Add(m => !(vouList.Contains(m.sheet_no)));
                    }

                    // Compares the first four characters of branch_no with the whole
                    // CurrentBranchNo, so a row matches only when CurrentBranchNo is exactly those
                    // four characters.
                    whereExps.Add(m => m.branch_no.Substring(0,4) == this.CurrentBranchNo);
                     }
                }

            return whereExps;
        }

        /// <summary>
        /// 根据输入的data，确定预盘单列表查询排序。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override Expression<Func<YPOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Returns null when sort is missing, empty or not one of the six listed fields; what
            // happens with a null ordering is left to the base QueryOrders.
            Expression<Func<YPOrderDTO, object>> orderBy = null;
            string sortField = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string sortOrder = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Ascending only when order is exactly "asc"; a missing, empty or any other order
            // value sorts descending.
            asc = sortOrder == "asc";
            if (!string.IsNullOrEmpty(sortField))
            {
                switch (sortField)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "branch_no":
                        // branch_no and oper_date are wrapped in an anonymous type while the other
                        // fields return the property directly, so these two keys reach the base as
                        // a projection rather than a bare value.
                        orderBy = e => new { e.branch_no };
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "oper_id":
                        orderBy = e => e.oper_id;
                        break;
                    case "oper_name":
                        orderBy = e => e.oper_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { e.oper_date };
                        break;
                    default:
                        break;
                }

            }
            return orderBy;
        }

        /// <summary>
        /// 参照单据子表超量的系统设置、条码扫描模式默认扫描数量的系统设置填充当前系统设置JSON对象。
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Lets the base fill its own sub-order settings first. The extra property is added
            // afterwards, and JObject.Add throws if a property of the same name is already there.
            base.BuildSubOrderSystemSetting(setting);
            // openInputMinus is the boolean the service derives from the "cr_sheet_realqty" system
            // setting, exposed to the front end under this name.
            setting.Add(new JProperty("openInputMinus", YPAS.IsShowSysSetFunc("cr_sheet_realqty")));
        }

        /// <summary>
        /// 加载预盘单列表
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        ///     query:描述查询单据表头的数据，
        ///     rows:每页行数，
        ///     page:当前页，
        ///     branchNoParam:查询仓店编码条件单控件名, 
        ///     grantBranch:店权限GrantBranch， 
        ///     sort:排序字段，
        ///     order:排序方向
        ///}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<YPOrderDTO> QueryOrders([FromBody]JObject data)
        {
            // For every operator other than id "1001", the branches this operator may see are
            // computed and passed on as grantBranch. For "1001" no key is added, so
            // CreateWhereExpression applies no branch-permission filter.
            if (this.CurrentOperId != "1001")
            {
                IOperGrantService operGrantService = new OperGrantService();
                // The permission set depends on the operator, the login branch, its trade type and
                // the area login state and area number; the last argument is the constant "0".
                GrantBranch grantBranch = operGrantService.GetGrantBranchForSheet1(this.CurrentOperId, this.CurrentBranchNo,this.CurrentBranchTradeType,this.IsAreaLogin, this.CurrentAreaNo, "0");

                List<string> grantBranchIdList = grantBranch.GrantBranchNoList();

                // The list travels as a JSON string inside the same JObject because
                // CreateWhereExpression only receives data. It is deserialized back into a
                // List<string> there.
                string grantBranchString= Newtonsoft.Json.JsonConvert.SerializeObject(grantBranchIdList);

                // JObject.Add throws if the request already carries a grantBranch property; that
                // exception is not caught here.
                data.Add("grantBranch", grantBranchString);
            }

            return base.QueryOrders(data);
        }
        #endregion

        #region 预盘单表头维护功能所需调用方法
        /// <summary>
        /// 加载预盘单对应的明细
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        /// sheetNo:预盘单编号，
        /// rows:每页行数，
        /// page:当前页，
        /// loadAll:true/false,
        /// branchNoParam:仓店编码条件单控件名,  （门店单据不会有这个属性）
        ///     branchNo:单据上的仓店编码  （仓店单据不会有这个属性）}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<YPDetailDTO> QueryDetails([FromBody]JObject data)
        {
            // Every exit returns this one DTO: validation failures set success false with an
            // ArgNull message, and exceptions from the service are turned into their message text.
            GridResponseDTO<YPDetailDTO> retObj = new GridResponseDTO<YPDetailDTO>();
            try
            {
                if (data==null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj; 
                }
                if (data["sheetNo"]==null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "sheetNo");
                    return retObj;
                }
                if (data["rows"]==null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "rows");
                    return retObj;
                }
                if (data["page"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "page");
                    return retObj;
                }
                // branchNo is optional and falls back to an empty string, so the service always
                // receives a non-null branch code.
                string branchNo=string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string sheetNo = data["sheetNo"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false. When true, rows and page become null so the service
                // returns every detail of the sheet instead of one page.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string sortField = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string sortOrder = data["order"] != null ? data["order"].ToObject<string>() : null;
                // Details default to ascending and switch to descending only when a sort field is
                // given and order is exactly "desc". This is the opposite default of
                // CreateOrderByExpression, where a missing order means descending.
                bool asc = true;
                if (!string.IsNullOrEmpty(sortField) && sortOrder == "desc")
                {
                    asc = false;
                }
                // The base helper turns the request into the dictionary the service reads its
                // extra filters from; it is built after the typed values have been read.
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);

                // total comes back through the out parameter as the service's count, which can be
                // larger than the page returned.
                var details = YPAS.GetDetails(queryParam, sheetNo, branchNo, page, rows, sortField, asc, out int total);
                // Regroups the returned page so that rows with the same item_no sit next to each
                // other before they are sent.
                details= DetailDTOsToDetailPattern(details);
                // With loadAll the count of returned rows replaces the service total, so the grid
                // shows exactly what was delivered.
                if (loadAll)
                {
                    total = details.Count;
                }

                if (details.Count > 0)
                {
                    retObj.rows.AddRange(details);
                }
                retObj.total = total;

                // The footer rows are computed from details, which holds only the current page
                // unless loadAll was set. Paged requests therefore get footer totals for the
                // visible rows only.
                var footerList = (_sheetAS as YPAppService).GetFooterDTO(details);
                retObj.footer.AddRange(footerList);
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// 获取明细的款式模式，默认返回明细模式
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual List<YPDetailDTO> DetailDTOsToDetailPattern(List<YPDetailDTO> details, bool isVoucher = false)
        {
            // Groups by item_no and flattens the groups back into one list, so no row is added,
            // dropped or merged; only the order changes. LINQ to Objects keeps groups in order of
            // first appearance and rows in their original order within a group, so [A1, B1, A2]
            // becomes [A1, A2, B1].
            var DistinctDetails = (from t in details
                                   group t by new { t.item_no } into e
                                   select e.ToList()).ToList();
            List<YPDetailDTO> retDetails = new List<YPDetailDTO>();
            DistinctDetails.ForEach(m=> 
            {
                retDetails.AddRange(m);
            });
            return retDetails;
        }

        /// <summary>
        /// 加载当前orderHead选中的所有item
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<YPItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            // Follows the same required-key checks and loadAll paging rule as QueryDetails, adding
            // id, type and branchNo as required keys.
            GridResponseDTO<YPItemDTO> retObj = new GridResponseDTO<YPItemDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["rows"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "rows");
                    return retObj;
                }
                if (data["page"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "page");
                    return retObj;
                }
                if (data["id"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "id");
                    return retObj;
                }
                if (data["type"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "type");
                    return retObj;
                }
                if (data["branchNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "branchNo");
                    return retObj;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string id = data["id"].ToObject<string>();
                string type = data["type"].ToObject<string>();
                string branchNo = data["branchNo"].ToObject<string>();
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);

                // The service gets the selection type and id, the branch, the extra filters and
                // the current operator and branch; the final argument is the constant "Detail".
                var itemList = YPAS.LoadSelectItems(type, id, branchNo, queryParam, CurrentOperId, CurrentBranchNo, page, rows, out int total, "Detail");
                // Sorting happens on the rows the service returned, so with paging it orders only
                // the current page.
                itemList = SelectItemsToDetailPattern(itemList);
                if (loadAll)
                {
                    total = itemList.Count;
                }
                // rows and total are filled only when items came back; for an empty result total
                // keeps the value the DTO was created with.
                if (itemList != null && itemList.Count > 0)
                {
                    retObj.rows.AddRange(itemList);
                    retObj.total = total;
                }
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// Orders by item_no, then color_id, then size_id, so the sizes of one colour of one item
        /// sit together; for example A/red/M, A/blue/S, A/red/S come out as A/blue/S, A/red/M,
        /// A/red/S.
        /// </summary>
        protected virtual List<YPItemDTO> SelectItemsToDetailPattern(List<YPItemDTO> itemList)
        {
            return itemList.OrderBy(t => t.item_no).ThenBy(t => t.color_id).ThenBy(t => t.size_id).ToList();
        }

        /// <summary>
        /// 预盘单导入明细前对商品（商品，商品子码，商品款号）的校验
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public ValidateMasterResponseDTO ValidateBeforeBatchInputDetails([FromBody]JObject data)
        {
            // Only a failed check changes the response: success becomes false and the message is
            // the text the service wrote through the ref parameter. On a pass the DTO is returned
            // as constructed.
            var returnObj = new ValidateMasterResponseDTO();
            try
            {
                if (data == null)
                {
                    returnObj.success = false;
                    returnObj.message = string.Format(Message.ArgNull, "data");
                    return returnObj;
                }
                string errormsg = "";
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);
                // The service validates against the request's parameter dictionary and the current
                // operator and branch, and its error text comes back through errormsg.
                if(!YPAS.ValidateBeforeBatchInputDetails(queryParam, this.CurrentOperId, this.CurrentBranchNo, ref errormsg))
                {
                    returnObj.success = false;
                    returnObj.message = errormsg;
                }
                return returnObj;
            }
            catch (Exception e)
            {
                returnObj.success = false;
                returnObj.message = e.Message;
                return returnObj;
            }
        }

        /// <summary>
        /// 预盘单新增明细时决定开窗控件是否可输入
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public ValidateMasterResponseDTO ValidateItemNoIsOrNotFreshNo([FromBody]JObject data)
        {
            var returnObj = new ValidateMasterResponseDTO();
            try
            {
                if (data == null)
                {
                    returnObj.success = false;
                    returnObj.message = string.Format(Message.ArgNull, "data");
                    return returnObj;
                }
                string errormsg = "";
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);
                // Both outcomes pass errormsg through, so the service can send a message even when
                // it returns true; success mirrors the boolean the service returned.
                if (YPAS.ValidateItemNoIsOrNotFreshNo(queryParam, ref errormsg))
                {
                    returnObj.success = true;                   
                    returnObj.message = errormsg;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.message = errormsg;
                }
                return returnObj;
            }
            catch (Exception e)
            {
                returnObj.success = false;
                returnObj.message = e.Message;
                return returnObj;
            }
        }

        /// <summary>
        /// 扫描录入时搜索，获取单个item的规格信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<YPDetailDTO> ScanInsert([FromBody]JObject data)
        {
            // Needs qty, branchNo, gridPattern and itemBarcode. The barcode may be shortened by
            // the Split_Count setting before lookup, and the scanned item is then shaped by the
            // requested grid pattern.
            var retObj = new QueryOneResponseDTO<YPDetailDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["qty"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "qty");
                    return retObj;
                }
                if (data["branchNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "branchNo");
                    return retObj;
                }
                if (data["gridPattern"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "gridPattern");
                    return retObj;
                }
                // Reads the Split_Count system setting, defaulting to "0". Int32.Parse throws on a
                // non-numeric setting, which the catch below turns into the response message.
                string scanProcJieqoStr = (string)(this.YPAS.GetSystemValByVarId("Split_Count", "0"));
                int scanProcJieqoCount = Int32.Parse(scanProcJieqoStr);

                if (data["itemBarcode"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "itemBarcode");
                    return retObj;
                }
                else
                {
                    // A positive Split_Count removes that many trailing characters from the
                    // trimmed barcode. With a count of 2, "ABC12345" (length 8) becomes "ABC123".
                    if (scanProcJieqoCount > 0)
                    {
                        string itemBarcodeStr = data["itemBarcode"].ToString().Trim();
                        var itemBarcodeStrLen = itemBarcodeStr.Length;

                        // The barcode must be longer than the count to keep at least one
                        // character; a length equal to or below it is rejected before Substring
                        // runs.
                        if(itemBarcodeStrLen <= scanProcJieqoCount)
                        {
                            retObj.success = false;
                            retObj.message = "子码长度必须大于截取位数。";
                            return retObj;
                        }

                        // The shortened barcode is written back into data, so both the local read
                        // below and the dictionary built by CreateQueryParamDic see the shortened
                        // value.
                        data["itemBarcode"] = itemBarcodeStr.Substring(0, itemBarcodeStrLen - scanProcJieqoCount);
                    }
                }
                string itemBarcode = data["itemBarcode"].ToObject<string>().Trim();
                decimal? qty=data["qty"].ToObject<decimal?>();
                string branchNo = data["branchNo"].ToObject<string>();
                string gridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPatternEnum;
                // Enum.TryParse accepts a GridPattern member name or a numeric string. Anything
                // else ends the request with an invalid-gridPattern message.
                if (!Enum.TryParse(gridPattern, out gridPatternEnum))
                {
                    retObj.success = false;
                    retObj.message = string.Format("gridPattern类型无效！");
                    return retObj;
                }

                YPDetailDTO item;
                string msg = "";
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);
                // The service returns a status code and fills item and msg. 1 means an item was
                // found and is converted for the grid, 0 means failure with msg. Any other value
                // returns success without data.
                var ret = YPAS.GetScanDetail(branchNo, itemBarcode, qty, queryParam, CurrentOperId, CurrentBranchNo, out item, out msg);
                if (ret == 1)
                {
                    retObj.data = ConvertScanItemForGridPattern(item, gridPattern);
                }
                if (ret == 0)
                {
                    retObj.success = false;
                    retObj.message = msg;
                    return retObj;
                }
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// Parses gridPattern again because it receives the string, and throws ArgumentException on
        /// an invalid value. The ScanInsert endpoint has already checked the same string, so the
        /// throw only affects other callers.
        /// </summary>
        protected virtual YPDetailDTO ConvertScanItemForGridPattern(YPDetailDTO item,string gridPattern)
        {
            if(!Enum.TryParse(gridPattern, out GridPattern gridPatternEnum))
            {
                throw new System.ArgumentException("gridPattern类型无效！");
            }
            // Dispatches to one per-pattern hook for each of the three named patterns. Any other
            // enum value, such as a numeric string that TryParse accepted, yields null.
            switch (gridPatternEnum)
            {
                case GridPattern.详细模式:
                    return ScanItemToDetailPattern(item);
                case GridPattern.横向模式:
                    return ScanItemToHorizontalPattern(item);
                case GridPattern.标准模式:
                    return ScanItemToStandardPattern(item);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 将扫描返回的货品转换为明细模式
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual YPDetailDTO ScanItemToDetailPattern(YPDetailDTO item)
        {
            // Returns the scanned item unchanged; subclasses override this to reshape it for
            // detail mode.
            return item;
        }

        /// <summary>
        /// 将扫描返回的货品转换为横向模式
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual YPDetailDTO ScanItemToHorizontalPattern(YPDetailDTO item)
        {
            // Returns the scanned item unchanged; subclasses override this to reshape it for
            // horizontal mode.
            return item;
        }

        /// <summary>
        /// 将扫描返回的货品转换为标准模式
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual YPDetailDTO ScanItemToStandardPattern(YPDetailDTO item)
        {
            // Returns the scanned item unchanged; subclasses override this to reshape it for
            // standard mode.
            return item;
        }
        #endregion

        #region 盘点预约单表头增改查: 加载子码库存列表
        /// <summary>
        /// 加载子码库存列表
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        /// branchNo:仓店编码,
        /// itemNo:款号,
        /// rows:每页行数，
        /// page:当前页}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<t_im_barcode_stock> LoadBarcodeStock([FromBody]JObject data)
        {
            // Requires rows, page, itemNo and branchNo. itemNo is only checked for presence here;
            // branchNo is passed explicitly, and the rest reaches the service through the
            // parameter dictionary.
            GridResponseDTO<t_im_barcode_stock> retObj = new GridResponseDTO<t_im_barcode_stock>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["rows"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "rows");
                    return retObj;
                }
                if (data["page"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "page");
                    return retObj;
                }
                if (data["itemNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "itemNo");
                    return retObj;
                }
                if (data["branchNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "branchNo");
                    return retObj;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string branchNo = data["branchNo"].ToObject<string>();
 
                int total = 0;
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);               
                // The service returns an enumerable, which is materialized once so the count and
                // the AddRange below work on the same rows.
                var emList = YPAS.LoadBarcodeStock(branchNo, queryParam, page, rows, out total);

                List<t_im_barcode_stock> list = emList.ToList();
                if (loadAll)
                {
                    // loadAll replaces the service total with the number of rows actually
                    // returned, as in the other list endpoints.
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    retObj.rows.AddRange(list);
                    retObj.total = total;
                }
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }
        #endregion
 

        #region 盘点预约单表头增改查: 加载研配款式的相关流程
        /// <summary>
        /// 获取相关货品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GetItemsResponseDTO<YPItemDTO> GetItems([FromBody]JObject data)
        {
            // Distinguishes three outcomes for the front end: a single matched item, a result code
            // in itemCount, and a message when that code is 0.
            var retObj = new GetItemsResponseDTO<YPItemDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["branchNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "branchNo");
                    return retObj;
                }
                string message = "";
                List<YPItemDTO> items = new List<YPItemDTO>();
                string branchNo = data["branchNo"].ToObject<string>();
                Dictionary<string, object> queryParam = CreateQueryParamDic(data);
                // The service's return value is a result code, not a list length, and it is copied
                // unchanged into itemCount below. The matching items come back through the out
                // list.
                int resultFlag = YPAS.GetItems(branchNo, queryParam, CurrentOperId, CurrentBranchNo, out items, ref message);

                // Counts items that differ in item_no or item_barcode according to
                // DetaDistTItemDTO; a null list counts as 0. Three rows where two share both
                // item_no and item_barcode count as 2.
                int itemC = items == null ?0: items.Distinct(new DetaDistTItemDTO()).Count();

                // Only exactly one distinct item fills retObj.item, and it is the first raw row.
                // When duplicates collapsed to one, any of them would carry the same item_no and
                // barcode.
                if (itemC == 1)
                {
                    retObj.item = items[0];
                }
                if (resultFlag == 0)
                {
                    retObj.message = message;
                }

                retObj.itemCount = resultFlag;
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// 获取研配款式选中的货品的参考回传信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<ReferenceInfoDTO> LoadReferenceInfo([FromBody]JObject data)
        {
            var retObj = new QueryOneResponseDTO<ReferenceInfoDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["branchNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "branchNo");
                    return retObj;
                }
                if (data["itemNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "itemNo");
                    return retObj;
                }
                var itemNo = data["itemNo"].ToObject<string>();
                var clientBranchNo = data["branchNo"].ToObject<string>();
                // An empty or null itemNo returns a reference DTO with empty strings and zero
                // stock and prices, without calling the service.
                if (String.IsNullOrEmpty(itemNo))
                {
                    retObj.data = new ReferenceInfoDTO()
                    {
                        item_no = "",
                        item_name = "",
                        item_subno = "",
                        main_supcust = "",
                        stock_qty = 0,
                        other_stock = 0,
                        sale_price = 0,
                        price = 0
                    }; 
                    retObj.success = true;
                    return retObj;
                }
                else
                {
                    Dictionary<string, object> queryParam = CreateQueryParamDic(data);
                    // The service loads the reference values for the item and the client's branch.
                    // The price-rights hook then gets a chance to blank out prices before the DTO
                    // is returned.
                    ReferenceInfoDTO rif = YPAS.LoadReferenceInfo(itemNo, clientBranchNo, queryParam);
                    PriceRightsFilter(rif);

                    retObj.data = rif;
                    retObj.success = true;
                    return retObj;
                }
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// 查看价格的权限过滤
        /// 比如分店不允许看进货价，则将进货价设置为0，可以在子类重写该方法
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void PriceRightsFilter(ReferenceInfoDTO obj)
        {
            //默认不过滤
        }

        #endregion

        #region 导出
        /// <summary>
        /// 导出当前子码数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportItemNo([FromBody]JObject data)
        {
            // Exports one row per barcode detail of the sheet with two columns, barcode and
            // quantity, renamed to Chinese headers. The file is written under ~/ExportFiles and
            // the response carries its path relative to the site.
            var sheetNo = data["sheetNo"].ToString();
            string fileServerFullName = string.Empty;
            var retObj = new ExportResponseDTO();

            var barcodeInfoDTO = this.YPAS.GetBarcodeDetailBySheetNo(sheetNo);
            if (barcodeInfoDTO.Count == 0)
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }

            // Projects each barcode detail to the export shape, copying qty into real_qty. The
            // names set here are what the rename loop below looks for.
            var exItemBarcodeDataList = barcodeInfoDTO.Select(d => new ExportItemBarcodeDTO()
                                            { item_barcode = d.item_barcode, real_qty = d.qty }       
                                        );

            var exItemBarcodeTable = exItemBarcodeDataList.ToDataTable<ExportItemBarcodeDTO>();
            if (exItemBarcodeTable.Rows.Count == 0)
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }

            // Column names are compared in lower case, so the rename works however ToDataTable
            // cases the property names; columns with other names are left as they are.
            for (int i = 0; i < exItemBarcodeTable.Columns.Count; i++)
            {
                if (exItemBarcodeTable.Columns[i].ColumnName.ToLower() == ("item_barcode"))
                {
                    exItemBarcodeTable.Columns[i].ColumnName = "子码";
                }
                else if (exItemBarcodeTable.Columns[i].ColumnName.ToLower() == "real_qty")
                {
                    exItemBarcodeTable.Columns[i].ColumnName = "数量";
                }
            }

            // Maps the virtual folder to a physical path and creates the folder on first use, so
            // the first export of a fresh deployment does not fail on a missing directory.
            string ServerPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(ServerPath))
            {
                System.IO.Directory.CreateDirectory(ServerPath);
            }
            // The name combines the trimmed sheet number with a timestamp to the second, so two
            // exports of the same sheet in the same second produce the same file name.
            string fileName = "预盘单" + sheetNo.Trim() + "_ItemBarcode_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            fileServerFullName = ServerPath + "\\" + fileName + ".xls";
            // Refuses the export with "单号无效" when the sheet number changes the folder the file
            // would land in. A sheet number such as "a\\b" puts the file in a subfolder, so the
            // directory no longer equals ExportFiles.
            if (!IsFileDirectlyInFolder(ServerPath, fileServerFullName))
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "单号无效";
                return retObj;
            }
            // The client gets a forward-slash path relative to the site root, while the file was
            // written to the physical path.
            string fileClientName = "ExportFiles/" + fileName + ".xls";
            if (exItemBarcodeTable.Rows.Count > 0)
            {
                ExcelHelper.GenerateExcel(exItemBarcodeTable, fileServerFullName);
                retObj.success = true;
                retObj.filePath = fileClientName;
                retObj.message = string.Empty;
                return retObj;
            }
            else
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }
        }

        /// <summary>
        /// 导出当前明细数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Exports the sheet's details joined with their barcode rows. Both sets must be
            // non-empty; if either is empty the method returns the no-data message before any
            // table is built.
            var sheetNo = data["sheetNo"].ToString();
            string fileServerFullName = string.Empty;
            var retObj = new ExportResponseDTO();

            var detailsDTO = this.YPAS.GetDetailBySheetNo(sheetNo);
            var barcodeInfoDTO = this.YPAS.GetBarcodeDetailBySheetNo(sheetNo.Trim());
            if (detailsDTO.Count == 0 || barcodeInfoDTO.Count==0)
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }

            DataTable detailTable = new DataTable();

            // The service combines the two lists into one table and then updates that table in
            // place. Merging into an empty DataTable copies both its columns and its rows into
            // detailTable.
            DataTable exDetailTable = this.YPAS.MergeBarcodeDetailTable(detailsDTO, barcodeInfoDTO); ;
            this.YPAS.RefreshBarcodeDetailTable(exDetailTable);
            detailTable.Merge(exDetailTable);

            if (detailTable.Rows.Count == 0)
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }

            // Renames known columns to Chinese headers by case-insensitive name; columns the loop
            // does not list keep their original names in the file.
            for (int i = 0; i < detailTable.Columns.Count; i++)
            {
                if (detailTable.Columns[i].ColumnName.ToLower() == "item_no")
                {
                    detailTable.Columns[i].ColumnName = "款号";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "c_qty")
                {
                    detailTable.Columns[i].ColumnName = "初盘数量";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "f_qty")
                {
                    detailTable.Columns[i].ColumnName = "复盘数量";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "m_qty")
                {
                    detailTable.Columns[i].ColumnName = "抽盘数量";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "flow_id")
                {
                    detailTable.Columns[i].ColumnName = "序号";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "row_id")
                {
                    detailTable.Columns[i].ColumnName = "行号";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "sheet_no")
                {
                    detailTable.Columns[i].ColumnName = "单号";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "item_barcode")
                {
                    detailTable.Columns[i].ColumnName = "子码";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "color_id")
                {
                    detailTable.Columns[i].ColumnName = "花色编码";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "color_name")
                {
                    detailTable.Columns[i].ColumnName = "花色名称";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "size_id")
                {
                    detailTable.Columns[i].ColumnName = "尺码编码";
                }
                else if (detailTable.Columns[i].ColumnName.ToLower() == "size_name")
                {
                    detailTable.Columns[i].ColumnName = "尺码名称";
                }
            }

            // flow_id and row_id are renamed first and then removed by their new names. The check
            // for the new name means a table without those columns passes through unchanged.
            if (detailTable.Columns.Contains("序号"))
            {
                detailTable.Columns.Remove("序号");
            }
            if (detailTable.Columns.Contains("行号"))
            {
                detailTable.Columns.Remove("行号");
            }

            string ServerPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(ServerPath))
            {
                System.IO.Directory.CreateDirectory(ServerPath);
            }
            string fileName = "预盘单" + sheetNo.Trim() + "_ItemDetail_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            fileServerFullName = ServerPath + "\\" + fileName + ".xls";
            if (!IsFileDirectlyInFolder(ServerPath, fileServerFullName))
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "单号无效";
                return retObj;
            }
            string fileClientName = "ExportFiles/" + fileName + ".xls";
            if (detailTable.Rows.Count > 0)
            {
                ExcelHelper.GenerateExcel(detailTable, fileServerFullName);
                retObj.success = true;
                retObj.filePath = fileClientName;
                retObj.message = string.Empty;
                return retObj;
            }
            else
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }
        }

        /// <summary>
        /// 根据账面表信息进行导出操作
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual ExportResponseDTO ExportSheet([FromBody]JObject data)
        {
            // Exports the sheet header plus its details laid out by the saved grid column settings
            // named by flag. Values are formatted with the service's quantity, amount, price, rate
            // and date patterns.
            var sheetNo = data["sheetNo"].ToString();
            var flag = data["flag"].ToObject<string>();
            string fileServerFullName = string.Empty;
            var retObj = new ExportResponseDTO();

            // ToString on a JSON null yields an empty string, so a sheetNo sent as null is caught
            // by this check, as is an empty one.
            if (string.IsNullOrEmpty(sheetNo))
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = string.Format(Message.ArgNull, "sheetNo");
                return retObj;
            }
            if (string.IsNullOrEmpty(flag))
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = string.Format(Message.ArgNull, "flag");
                return retObj;
            }
            var headDTO = this.YPAS.GetMasterDTOBySheetNo(sheetNo.Trim());
            List<YPDetailDTO> detailDTO = this.YPAS.GetDetailDTOBySheetNo(sheetNo.Trim());
            // Appends the footer rows (totals) from the sheet service to the detail list, so they
            // are exported as the last rows of the detail table.
            if (detailDTO != null && detailDTO.Count > 0)
            {
                var footDto = this._sheetAS.GetFooterDTO(detailDTO);
                detailDTO = detailDTO.Concat(footDto).ToList();
            }

            DataTable masterTable = headDTO.ToDataTable();
            if (masterTable.Rows.Count == 0)
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到单据头数据";
                return retObj;
            }

            // Copies every header column of the first master row into a name-to-text dictionary,
            // which is handed to the Excel writer together with the detail table.
            Dictionary<string, string> param = new Dictionary<string, string>();
            foreach (DataColumn col in masterTable.Columns)
            {
                param.Add(col.ColumnName, masterTable.Rows[0][col.ColumnName].ToString());
            }

            DataTable detailTable = detailDTO.ToDataTable();
            if (detailTable.Rows.Count == 0)
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到单据明细数据";
                return retObj;
            }

            string ServerPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(ServerPath))
            {
                System.IO.Directory.CreateDirectory(ServerPath);
            }
            string fileName = sheetNo.Trim() + "_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            fileServerFullName = ServerPath + "\\" + fileName + ".xls";
            if (!IsFileDirectlyInFolder(ServerPath, fileServerFullName))
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "单号无效";
                return retObj;
            }
            string fileClientName = "ExportFiles/" + fileName + ".xls";

            if (masterTable.Rows.Count > 0 && detailTable.Rows.Count > 0)
            {
                var gridCommonAppService = new GridCommonAppService();
                // Column settings are looked up by flag and the current operator. Without any
                // settings there is no layout to build, so the export stops with a message.
                List<GridColumnDTO> list = gridCommonAppService.LoadGridColumns(flag, CurrentOperId);

                if (list == null || list.Count <= 0)
                {
                    retObj.success = false;
                    retObj.filePath = string.Empty;
                    retObj.message = "没有查询到单据列设置的数据";
                    return retObj;
                }
                DataTable colWithBuildData = new DataTable(); //已经按照correport表的grid_columns修改了列名的表的列，但是没有修改行的数据
                //根据GridColumnDTO构建DataTable的列
                foreach (GridColumnDTO gC in list)
                {
                    // Each grid column's field becomes a column of the new table.
                    // DataColumnCollection.Add throws a duplicate-name exception if two settings
                    // share the same field.
                    DataColumn col = new DataColumn(gC.field);
                    // Takes the formatter of the first setting with this field. The four numeric
                    // formatters make the column decimal and every other column stays string.
                    var fmt = ((IEnumerable<string>)list.Where(c => c.field == col.ColumnName).Select(c => c.formatter)).FirstOrDefault();
                    switch (fmt)
                    {
                        case "qty":
                        case "amount":
                        case "price":
                        case "rate":
                            col.DataType = Type.GetType("System.Decimal");
                            break;
                    }
                    colWithBuildData.Columns.Add(col);
                }
                //对数据表记录进行Format
                for (int i = 0; i < detailTable.Rows.Count; i++)
                {
                    DataRow newRow = colWithBuildData.NewRow();
                    //因为要format行数据，所以colWithBuildData需要循环
                    foreach (DataColumn col in colWithBuildData.Columns)
                    {
                        var fmt = ((IEnumerable<string>)list.Where(c => c.field == col.ColumnName).Select(c => c.formatter)).FirstOrDefault();
                        if (fmt != null && !string.IsNullOrEmpty(fmt))
                        {
                            object returnColVal = "";
                            // Formats the raw value to text with the configured pattern; DBNull
                            // becomes an empty string.
                            GetConvertToFmtInfo(fmt, detailTable.Rows[i][col.ColumnName], out returnColVal);

                            // Numeric columns parse the formatted text back to a double, so the
                            // rounding of the pattern is kept in the stored number. With a pattern
                            // "0.00", 3.456 becomes "3.46" and then 3.46. Text that does not
                            // parse, including the empty string from DBNull, becomes 0.
                            switch (fmt)
                            {
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    var newVal = 0.0;
                                    if (returnColVal != null)
                                    {
                                        Double.TryParse(returnColVal.ToString(), out newVal);
                                        returnColVal = newVal;
                                    }
                                    break;
                            }

                            newRow[col.ColumnName] = returnColVal;
                        }
                        else
                        {
                            // Columns without a formatter copy the raw detail value unchanged.
                            newRow[col.ColumnName] = detailTable.Rows[i][col.ColumnName];
                        }
                    }
                    if (newRow != null)
                    {
                        colWithBuildData.Rows.Add(newRow);//格式化的表增加行
                    }
                }

                List<ExcelColumn> excelControlList = new List<ExcelColumn>();
                //为EXCEL列设定必须要控制的属性
                foreach (GridColumnDTO gC in list)
                {
                    //对colWithBuildData的表头 colWithBuildData原有的列名即为单据字表的字段名
                    colWithBuildData.Columns[gC.field].ColumnName = gC.title;//修改字表的字段名
                    // The Excel writer gets each column's title, field, formatter and order index
                    // alongside the renamed table.
                    ExcelColumn ec = new ExcelColumn();
                    ec.title = gC.title;                              //字段名
                    ec.field = gC.field;
                    ec.formatter = gC.formatter;
                    ec.orderIndex = gC.orderIndex;
                    excelControlList.Add(ec);
                }

                //根据fmt来决定EXCEL列实际的显示格式（日期是yyyy-MM-dd，价格可以保留4位小数等）
                var excelColStyleDic = CreateExcelColumnStyleDic();

                //将表数据生成EXCEL
                ExcelHelper.GenerateExcel(param, colWithBuildData, excelControlList, excelColStyleDic, fileServerFullName);
                retObj.success = true;
                retObj.filePath = fileClientName;
                retObj.message = string.Empty;
                return retObj;
            }
            else
            {
                retObj.success = false;
                retObj.filePath = string.Empty;
                retObj.message = "没有查询到任何数据";
                return retObj;
            }
        }

        /// <summary>
        /// 判断文件是否直接位于指定目录下
        /// </summary>
        private static bool IsFileDirectlyInFolder(string folder, string filePath)
        {
            // Resolves both paths to absolute form and strips trailing separators from the folder,
            // so "X\\ExportFiles\\" and "X\\ExportFiles" compare equal. The file's parent
            // directory is then compared with the folder ignoring case.
            string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fileDir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            // True only when the file sits directly in the folder. A file in a subfolder, or one
            // that resolves elsewhere through "..", gives a different parent directory and returns
            // false.
            return string.Equals(folderFull, fileDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 获取列样式类型，比如日期，数字类型的元数据
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="colVal"></param>
        /// <param name="returnColVal"></param>
        public void GetConvertToFmtInfo(string fmt, object colVal, out object returnColVal)
        {
            string pattern = "";
            returnColVal = "";
            switch (fmt)
            {
                case "qty":
                    pattern = this._sheetAS.QtyFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(pattern);
                    break;
                case "amount":
                    pattern = this._sheetAS.AmountFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(pattern);
                    break;
                case "price":
                    pattern = this._sheetAS.PriceFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(pattern);
                    break;
                case "date":
                case "outOfDate":
                    pattern = this._sheetAS.DateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDateTime(colVal).ToString(pattern);
                    break;
                case "rate":
                    pattern = this._sheetAS.RateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(pattern);
                    break;
                default:
                    returnColVal = colVal;
                    break;
            }
        }

        /// <summary>
        /// 创建excel列样式信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Keys match GridColumnDTO formatter names. Six of the nine patterns come from the
            // sheet service settings, while datetime, percent and dateNotBySetting use fixed
            // patterns.
            return new Dictionary<string, string>()
            { 
                {"date" ,this._sheetAS.DateFormat },
                {"datetime" ,"yyyy-MM-dd HH:mm:ss" },
                {"outOfDate",this._sheetAS.DateFormat },
                {"qty" ,this._sheetAS.QtyFormat},
                {"amount" ,this._sheetAS.AmountFormat },
                {"price",this._sheetAS.PriceFormat},
                {"rate",this._sheetAS.RateFormat },
                {"percent","0.00%" },
                {"dateNotBySetting", "yyyy-MM-dd"}
            };
        }

        #endregion

        #region 导入
        /// <summary>
        /// 导入数据的新方法，根据导入模板的类型判断是否需要进行分组操作
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        /// fileServerFullName:上传路径,
        /// columnMap:字段映射,
        /// hasColumnHeader:是否有列头,
        /// branchNoParam:仓店编码参数名, -》如果传了则取仓店编码参数，如果没有则表示单据是仓库单，取CurrentBranchNo}
        /// master：新建的一个用于导入数据的单据表头
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public SaveResponseDTO<YPMasterDTO> ImportDataNew([FromBody]JObject data)
        {
            // Imports a mapped file straight into a sheet and saves it. Rows are merged by item_no
            // into the submitted details, and one barcode row is recorded for every accepted file
            // row.
            var retObj = new SaveResponseDTO<YPMasterDTO>();
            if (data == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "data");
                return retObj;
            }
            if (data["fileServerPath"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "fileServerPath");
                return retObj;
            }
            if (data["columnMaps"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "columnMap");
                return retObj;
            }
            if (data["hasColumnHeader"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "hasColumnHeader");
                return retObj;
            }

            if (data["master"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "master");
                return retObj;
            }
            //因为导入的时候可以继续编辑单据，对单据中已存在的货号要进行累加
            string fileServerRootPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            string fileServerPath = data["fileServerPath"].ToObject<string>();
            List<ImportColumnMap> columnMaps = data["columnMaps"].ToObject<List<ImportColumnMap>>();
            bool hasColumnHeader = data["hasColumnHeader"].ToObject<bool>();
            // The optional detail, barcode and change lists default to empty lists rather than
            // null, because rows are appended to them below and all of them go to SaveSheet.
            YPMasterDTO master= data["master"].ToObject<YPMasterDTO>();
            var detDTOs = data["details"] != null ? data["details"].ToObject<List<YPDetailDTO>>() : new List<YPDetailDTO>();
            var detBarcodeDTOs = data["barcodeDetails"] != null ? data["barcodeDetails"].ToObject<List<YPBarcodeQtyDTO>>() : new List<YPBarcodeQtyDTO>();
            var insertedDetails = data["insertedDetails"] != null ? data["insertedDetails"].ToObject<List<YPDetailDTO>>() : new List<YPDetailDTO>();
            var deletedDetails = data["deletedDetails"] != null ? data["deletedDetails"].ToObject<List<YPDetailDTO>>() : new List<YPDetailDTO>();
            var updatedDetails = data["updatedDetails"] != null ? data["updatedDetails"].ToObject<List<YPDetailDTO>>() : new List<YPDetailDTO>();

            Dictionary<string, object> queryParam = CreateQueryParamDic(data);
            // The branch is chosen in three steps: the current branch by default, then
            // data["branchNo"] if present, and finally the parameter named by branchNoParam, which
            // wins when it is non-empty.
            string branchNo = data["branchNo"] != null ? data["branchNo"].ToObject<string>() : CurrentBranchNo;
            // The dictionary values are read with ToObject<string>() through dynamic binding, so
            // this works only when CreateQueryParamDic stores JToken values. A missing key named
            // by branchNoParam throws KeyNotFoundException.
            dynamic branchNoparam = (queryParam.ContainsKey("branchNoParam")) ? ((dynamic)queryParam["branchNoParam"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(branchNoparam))
            {
                branchNo = queryParam[branchNoparam].ToObject<string>();
            }

            string errormsg = string.Empty;//负责记录过程中导入数据的错误信息
            string resultMsg = string.Empty;

            List<InvalidItemDTO> failList = new List<InvalidItemDTO>();//负责记录过程中导入数据的不存在数据

            //1.加载导入的标准化后的数据列表
            var impDTOList = YPAS.GetImportDataNew(fileServerPath, hasColumnHeader, columnMaps, branchNo, queryParam, CurrentOperId, CurrentBranchNo, out failList, out resultMsg,fileServerRootPath, out errormsg);

            List<string> lstRepeatItemNo = new List<string>();
            // When nothing valid was read, nothing is saved. The message is set here and may be
            // replaced by the failList branch below.
            if (impDTOList == null || impDTOList.Count == 0)
            {
                retObj.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");                
                if (!string.IsNullOrWhiteSpace(resultMsg))
                {
                    retObj.message += resultMsg;
                }
            }
            else
            {
                //明细表主记录为款号，即lstItem这种结构：
                //{item_no:款号1,item_barcode:子码1, color_id:花色1, size_id:尺码1, c_qty:2,f_qty:null,m_qty:null}
                //{item_no:款号1,item_barcode:子码2, color_id:花色1, size_id:尺码2, c_qty:4,f_qty:null,m_qty:null}
                //{item_no:款号1,item_barcode:子码3, color_id:花色1, size_id:尺码3, c_qty:9,f_qty:null,m_qty:null}
                if (string.IsNullOrEmpty(master.sheet_no))
                {
                    // For a new sheet (empty sheet_no), an imported item already in the details
                    // adds its three quantities to that row. Otherwise the imported row object
                    // itself is appended, so later rows of the same item accumulate onto it. For
                    // example, A with c_qty 2 then A with c_qty 4 leaves one A row with 6.
                    impDTOList.ForEach(r =>
                    {
                        var t = detDTOs.Find(d => d.item_no == r.item_no);
                        if (t == null)
                        {
                            detDTOs.Add(r);
                        }
                        else
                        {
                            //累积数量
                            t.c_qty += r.c_qty;
                            t.f_qty += r.f_qty;
                            t.m_qty += r.m_qty;
                        }
                        // Each imported row also adds one barcode row with its own three
                        // quantities. Those values are read in the same pass, before a later row
                        // of the same item adds to the detail row.
                        detBarcodeDTOs.Add(new YPBarcodeQtyDTO()
                        {
                            item_barcode = r.item_barcode,
                            item_no = r.item_no,
                            qty = r.c_qty,
                            qty2 = r.f_qty,
                            qty3 = r.m_qty,
                        });
                    });
                }
                else
                {
                    // For a saved sheet, items already in the details are skipped completely, with
                    // no quantity change and no barcode row, and counted as repeats. New items are
                    // collected in a temporary list and appended afterwards.
                    List<YPDetailDTO> tempList = new List<YPDetailDTO>();
                    impDTOList.ForEach(r =>
                    {
                        //判断从文件导入的记录在已保存的子表中是否存在
                        var t = detDTOs.Find(d => d.item_no == r.item_no);
                        if (t != null)
                        {
                            // Repeats are counted per imported row, not per item, so two file rows
                            // for one existing item add 2 to the repeat count used in the final
                            // message.
                            lstRepeatItemNo.Add(r.item_no);
                            return;
                        }

                        //新建一个临时列表，如果导入的款号在临时列表中存在，则在该记录上累加数量，如果不存在，则放入临时列表
                        var t2 = tempList.Find(p => p.item_no == r.item_no);
                        if (t2 != null)
                        {
                            t2.c_qty += r.c_qty;
                            t2.f_qty += r.f_qty;
                            t2.m_qty += r.m_qty;
                        }
                        else
                        {
                            tempList.Add(r);
                        }

                        detBarcodeDTOs.Add(new YPBarcodeQtyDTO()
                        {
                            item_barcode = r.item_barcode,
                            item_no = r.item_no,
                            qty = r.c_qty,
                            qty2 = r.f_qty,
                            qty3 = r.m_qty,
                        });
                    });

                    tempList.ForEach(m =>
                    {
                        detDTOs.Add(m);
                    });
                }

                string msg = string.Empty;//记录错误信息
                // Saves the header, merged details, change lists and barcode rows in one call with
                // the current operator and branch; the last argument is null. A null result means
                // failure, with the reason in msg.
                master = YPAS.SaveSheet(master, detDTOs, insertedDetails,deletedDetails, updatedDetails, detBarcodeDTOs, CurrentOperId
                   , CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg, null);
                retObj.master = master;
                if (master == null)
                {
                    retObj.success = false;
                    retObj.message = msg;
                    return retObj;
                }                
            }

            //4.错误的导入数据的记录信息处理
            if (failList.Count > 0)
            {
                if(impDTOList.Count == 0)
                {
                    retObj.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");
                    if (!string.IsNullOrWhiteSpace(resultMsg))
                    {
                        retObj.message += resultMsg;
                    }
                }
                else
                {
                    // With rejected rows the message reports accepted and rejected counts. The
                    // service's resultMsg follows, then errormsg after a "|" separator.
                    retObj.message = string.Format("成功导入{0}个记录，{1}个记录无效或异常！", impDTOList.Count, failList.Count);
                    if (!string.IsNullOrWhiteSpace(resultMsg))
                    {
                        retObj.message += resultMsg;
                    }
                    retObj.message += "|" + errormsg;
                }  
            }
            else
            {
                string repeatInfoStr = string.Format("，{0}个记录已存在，没有导入", lstRepeatItemNo.Count);
                if (lstRepeatItemNo.Count == 0)
                {
                    repeatInfoStr = "";
                }

                // Without rejected rows, the count excludes skipped repeats. For example, 10
                // imported rows with 3 repeats report 7, followed by ", 3个记录已存在，没有导入".
                retObj.message = string.Format("成功导入{0}个记录{1}！", impDTOList.Count- lstRepeatItemNo.Count, repeatInfoStr);
                if (!string.IsNullOrWhiteSpace(resultMsg))
                {
                    retObj.message += resultMsg;
                }
            }

            return retObj;
        }

        /// <summary>
        /// 匹配款号(多线程到文件服务器上传文件)：预盘单导入新增方式
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> ImportItemNo()
        {
            // The response body is always text declared as text/html: JSON for upload results and
            // import outcomes, but plain text when branchNo is missing. Errors are reported inside
            // the body rather than through the HTTP status.
            HttpResponseMessage retObj = Request.CreateResponse();
            ImportResponseDTO<YPDetailDTO> responseDTO = new ImportResponseDTO<YPDetailDTO>();
            // The parameters come from the multipart form fields, not from a JSON body, because
            // this request carries the uploaded file.
            var queryParam = CreateUploadParamsDic();
            if (!queryParam.ContainsKey("branchNo"))
            {
                retObj.Content = new StringContent("参数【branchNo】缺失！", System.Text.Encoding.UTF8, "text/html");
                return retObj;
            }

            var root = HttpContext.Current.Server.MapPath("~/ExportFiles");
            //获取上传的Excle文件，Excle文件保存在文件服务器后获得服务器地址filepath
            //服务器地址与导入深层参数一起保存到后台打开Excle
            //保存时获取一个需要保存的excle文件
            UploadResult uploadResult = await Upload();
            if (!uploadResult.success)
            {
                string json = JObject.FromObject(uploadResult).ToString();
                retObj.Content = new StringContent(json, System.Text.Encoding.UTF8, "text/html");
                return retObj;
            }
            string fileServerPath = uploadResult.fileServerPath;
            string fileExtension = uploadResult.fileExtension;
            try
            {
                string branchNo = (string)queryParam["branchNo"];
                int total = 0;
                string responseMessage = string.Empty;
                bool getBox = false;
                string dedifferMessage = string.Empty;
                // The service parses the file for the branch and returns the matched detail rows.
                // total is the number of rows it read, used below to work out how many were
                // rejected.
                var details = YPAS.GetImportNo(fileServerPath, fileExtension, branchNo,queryParam, CurrentOperId,CurrentBranchNo, out total);
                int rowCount = 0;
                if (details != null && details.Count > 0)
                {
                        rowCount = details.Count;
                        responseDTO.details.AddRange(details);
                        if (getBox)
                        {
                        total = total-1;//出现扫描到箱時導入錯誤增加1
                        }
                        // Rejected rows are total minus matched rows. With total 10 and 8 matches
                        // the message reads "成功导入8个记录,2个记录无效,没有导入！". When there are rejections,
                        // "|" and responseMessage are appended.
                        if (total-rowCount==0)
                        {
                            responseDTO.message = "成功导入" + rowCount + "个记录,"+(total-rowCount)+"个记录无效,没有导入！";
                            if (!String.IsNullOrWhiteSpace(dedifferMessage))
                            {
                                responseDTO.message += dedifferMessage;
                            }
                        }
                        else
                        {
                            responseDTO.message = "成功导入" + rowCount + "个记录,"+(total-rowCount)+"个记录无效,没有导入！";
                            if (!String.IsNullOrWhiteSpace(dedifferMessage))
                            {
                                responseDTO.message += dedifferMessage;
                            }
                            responseDTO.message += "|" + responseMessage;
                        }
                }
                else
                {
                    responseDTO.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                    if (!String.IsNullOrWhiteSpace(dedifferMessage))
                    {
                        responseDTO.message += dedifferMessage;
                    }
                }
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
            }
            string retStr = JObject.FromObject(responseDTO).ToString();
            retObj.Content = new StringContent(retStr, System.Text.Encoding.UTF8, "text/html");
            return retObj;
        }

        /// <summary>
        /// 上传Excel(多线程到文件服务器上传文件)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> UploadFile()
        {
            // First step of the two-step import: it stores the file and returns its column names,
            // path and extension. A later ImportData or ImportDataNew request can send these back
            // with a column mapping.
            HttpResponseMessage retObj = Request.CreateResponse();
            UploadFileResponseDTO responseDTO = new UploadFileResponseDTO();
            var queryParam = CreateUploadParamsDic();
            if (!queryParam.ContainsKey("hasColumnHeader"))
            {
                retObj.Content = new StringContent("参数【hasColumnHeader】缺失！", System.Text.Encoding.UTF8, "text/html");
                return retObj;
            }
            UploadResult uploadResult = await Upload();
            if (!uploadResult.success)
            {
                string json = JObject.FromObject(uploadResult).ToString();
                retObj.Content = new StringContent(json, System.Text.Encoding.UTF8, "text/html");
                return retObj;
            }
            string fileServerPath = uploadResult.fileServerPath;
            string fileExtension = uploadResult.fileExtension;
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other form
                // value throws FormatException, which becomes the response message.
                var hasColumnHeader = Convert.ToBoolean(queryParam["hasColumnHeader"]);
                // hasColumnHeader tells the service whether the first row holds names or data; the
                // names it returns are what the client maps in the next step.
                List<string> columns = this.YPAS.GetImportColumns(fileServerPath, fileExtension, hasColumnHeader);
                if (columns != null && columns.Count > 0)
                {
                    responseDTO.columns.AddRange(columns);
                }
                responseDTO.fileServerPath = fileServerPath;
                responseDTO.fileExtension = fileExtension;
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
            }
            string retStr = JObject.FromObject(responseDTO).ToString();
            retObj.Content = new StringContent(retStr, System.Text.Encoding.UTF8, "text/html");
            return retObj;
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        /// fileServerFullName:上传路径,
        /// columnMap:字段映射,
        /// hasColumnHeader:是否有列头,
        /// branchNoParam:仓店编码参数名, -》如果传了则取仓店编码参数，如果没有则表示单据是仓库单，取CurrentBranchNo}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public virtual ImportResponseDTO<YPDetailDTO> ImportData([FromBody]JObject data)
        {
            // Parses a mapped file into detail rows and returns them without saving. The client
            // merges them into its own grid.
            var retObj = new ImportResponseDTO<YPDetailDTO>();
            if (data == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "data");
                return retObj;
            }
            if (data["fileServerPath"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "fileServerPath");
                return retObj;
            }
            if (data["columnMaps"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "columnMap");
                return retObj;
            }
            if (data["hasColumnHeader"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "hasColumnHeader");
                return retObj;
            }
            if (data["branchNo"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "branchNo");
                return retObj;
            }
            string fileServerFullName = data["fileServerPath"].ToObject<string>();
            List<ImportColumnMap> columnMaps = data["columnMaps"].ToObject<List<ImportColumnMap>>();
            bool hasColumnHeader = data["hasColumnHeader"].ToObject<bool>();
            string branchNo = data["branchNo"].ToObject<string>();
            Dictionary<string, object> queryParam = CreateQueryParamDic(data);
            List<string> failList = null;
            string resultMsg = string.Empty;
            // Rejected rows come back through failList and a summary through resultMsg, and both
            // feed the message built below.
            List<YPDetailDTO> details = YPAS.GetImportData(fileServerFullName, hasColumnHeader, columnMaps, branchNo, queryParam, CurrentOperId, CurrentBranchNo, out failList, out resultMsg);
            if (details == null || details.Count==0)
            {
                retObj.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！!");
            }
            else {
                retObj.details.AddRange(details);
            }
            // Rejected rows change the message: when nothing was accepted the "all invalid" text
            // gets resultMsg appended, otherwise it reports accepted and rejected counts.
            if (failList.Count > 0)
            {
                if (details.Count == 0)
                {
                    retObj.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！!");
                    if (!String.IsNullOrWhiteSpace(resultMsg))
                    {
                        retObj.message += resultMsg;
                    }
                }
                else
                {
                    retObj.message = string.Format("成功导入{0}个记录，{1}个记录无效，没有导入！", details.Count, failList.Count);
                    if(!String.IsNullOrWhiteSpace(resultMsg))
                    {
                        retObj.message += resultMsg;
                    }
                }    
            }
            return retObj;
        }

        /// <summary>
        /// 创建Upload传参数的多线程的带参数字典
        /// </summary>
        /// <returns></returns>
        protected virtual Dictionary<string, object> CreateUploadParamsDic()
        {
            var ret = new Dictionary<string, object>();
            // Reads the underlying ASP.NET form collection through the "MS_HttpContext" request
            // property, which exists when Web API is hosted on System.Web.
            NameValueCollection nvc = ((HttpContextBase)this.Request.Properties["MS_HttpContext"]).Request.Form;
            foreach (var srcKey in nvc.Keys)
            {
                var srcValues = nvc.GetValues(srcKey.ToString());
                // Only the first value of a repeated form field is kept, and a field with no
                // values maps to null.
                ret.Add(srcKey.ToString(), srcValues.Any() ? srcValues[0] : null);
            }

            return ret;
        }
        #endregion

        #region 选择仓库开窗
        /// <summary>
        /// 加载仓库列表
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        /// rows:每页行数，
        /// page:当前页，
        /// query:过滤条件}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            // Requires rows, page, tradeType, filterTradeType and clsNo, while query is optional.
            // The missing-filterTradeType message names "tradeType".
            GridResponseDTO<BranchDTO> retObj = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["rows"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "rows");
                    return retObj;
                }
                if (data["page"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "page");
                    return retObj;
                }
                if (data["tradeType"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "tradeType");
                    return retObj;
                }
                if (data["filterTradeType"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "tradeType");
                    return retObj;
                }
                if (data["clsNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "clsNo");
                    return retObj;
                }                
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                CommonAppService cas = new CommonAppService();
                var curBranchTradeType = this.CurrentBranchTradeType;

                int total;
                // The common service does the paged search using the current branch, trade type,
                // area login, class and trade-type filters, and the operator; the last three
                // arguments are the constants "0", "0" and "".
                var branchList = cas.QueryBranches
                    (CurrentBranchNo, curBranchTradeType, this.IsAreaLogin,this.CurrentAreaNo,clsNo,tradeType,filterTradeType, query,page, rows, out total,
                    CurrentOperId, "0", "0", "");

                // For a non-area login the list is cut to ids that start with the current branch
                // number. The only exception is when the isPDorZCbyHead setting is "1" and the
                // current branch is "0000".
                if(!this.IsAreaLogin)
                {

                    var _sysSettingService = new SysSettingService();
                    bool pdOrZcIsHeadIssueImgVal = _sysSettingService.GetSystemValByVarId("isPDorZCbyHead", "0") == "1";
                    if (!pdOrZcIsHeadIssueImgVal || CurrentBranchNo != "0000")
                    {
                        //条码管理中不处理权限
                        branchList = branchList.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList(); //不是盘点/账面调整的总部账号
                    }
                }

                
                // Filtering happens after paging, so without loadAll total still holds the
                // service's count even when rows were removed from this page.
                if (loadAll)
                {
                    total = branchList.Count;
                }
                if (branchList != null && branchList.Count > 0)
                {
                    retObj.rows.AddRange(branchList);
                }
                retObj.total = total;
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// 根据仓库编码加载仓库实例
        /// </summary>
        /// <param name="data">查询参数。
        /// data应该包括：{
        /// id:查询ID}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            // Looks up one branch by id under the same trade-type and class filters as
            // QueryBranches. A blank id after trimming is rejected before the service is called.
            QueryOneResponseDTO<BranchDTO> retObj = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["id"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "id");
                    return retObj;
                }
                if (data["tradeType"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "tradeType");
                    return retObj;
                }
                if (data["filterTradeType"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "filterTradeType");
                    return retObj;
                }
                if (data["clsNo"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "clsNo");
                    return retObj;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    retObj.success = false;
                    retObj.message = string.Format("请输入仓库编码！", id);
                    return retObj;
                }

                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                CommonAppService cas = new CommonAppService();
                var curBranchTradeType = this.CurrentBranchTradeType;
                var branchList = cas.QueryBranchById(id, curBranchTradeType, tradeType,filterTradeType, clsNo, 
                    CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId,
                    "0", "0", "");

                // Unlike QueryBranches, there is no system-setting exception here: every non-area
                // login keeps only ids starting with the current branch number.
                if(!this.IsAreaLogin)
                {
                    branchList = branchList.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                }

                if (branchList != null && branchList.Count > 0)
                {
                    // More than one match returns no data but reports the count, so the caller can
                    // tell an ambiguous id from a missing one, which gets count 0 and a not-found
                    // message.
                    if (branchList.Count > 1)
                    {
                        //应该不会走到这里
                        retObj.data = null;
                        retObj.count = branchList.Count;
                    }
                    else
                    {
                        retObj.data = branchList[0];
                        retObj.count = branchList.Count;
                    }
                    
                }
                else
                {
                    retObj.data = null;
                    retObj.count = 0;
                    retObj.message = string.Format("仓库【{0}】不存在！", id);
                }
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }
        #endregion

        #region 重写保存
        /// <summary>
        /// 保存预盘单(表头和表体)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override SaveResponseDTO<YPMasterDTO> SaveSheet(JObject data)
        {
            // Requires master, details and barcodeDetails. The inserted, deleted and updated lists
            // are optional and stay null when absent.
            var retObj = new SaveResponseDTO<YPMasterDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["master"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "master");
                    return retObj;
                }
                if (data["details"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "details");
                    return retObj;
                }
                if (data["barcodeDetails"] == null)
                {
                    retObj.success = false;
                    retObj.message = "商品子码数据异常，请确认";
                    return retObj;
                }

                YPMasterDTO master = data["master"].ToObject<YPMasterDTO>();
                var detDTOs = data["details"].ToObject<List<YPDetailDTO>>();
                var insertedDetails = data["insertedDetails"] != null ? data["insertedDetails"].ToObject<List<YPDetailDTO>>() : null;
                var deletedDetails = data["deletedDetails"] != null ? data["deletedDetails"].ToObject<List<YPDetailDTO>>() : null;
                var updatedDetails = data["updatedDetails"] != null ? data["updatedDetails"].ToObject<List<YPDetailDTO>>() : null;
                var detBarcodeDTOs =data["barcodeDetails"] != null ? data["barcodeDetails"].ToObject<List<YPBarcodeQtyDTO>>() : null;
                var msg = "";

                // Each list is collapsed to one row per item_no before saving, so duplicate rows
                // from the grid reach the service as one row with summed quantities.
                detDTOs = MergeDetailDTO(detDTOs);
                insertedDetails = insertedDetails == null ? null: MergeDetailDTO(insertedDetails);
                deletedDetails = deletedDetails == null ? null : MergeDetailDTO(deletedDetails);
                updatedDetails = updatedDetails == null ? null: MergeDetailDTO(updatedDetails);
                
                var msDTO = YPAS.SaveSheet(master, detDTOs, insertedDetails, deletedDetails, updatedDetails, detBarcodeDTOs
                    ,CurrentOperId ,CurrentOperName, CurrentBranchNo ,CurrentBranchName, ref msg);
                if (msDTO == null)
                {
                    retObj.success = false;
                    retObj.message = msg;
                    return retObj;
                }
                // The service message is returned on success too, so the caller can show warnings
                // alongside the saved header.
                retObj.master = msDTO;
                retObj.message = msg;
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        ///合并明细的相同主键的数据，参与保存
        /// </summary>
        /// <param name="detDTO"></param>
        /// <returns></returns>
        protected virtual List<YPDetailDTO> MergeDetailDTO(List<YPDetailDTO> detDTO)
        {
            // Groups rows by item_no and keeps one row per group. The group's first row, passed
            // through SIConverter.Clone, supplies the other fields, and c_qty, f_qty and m_qty are
            // summed over the group. For example, [A c2, A c3, B c1] becomes [A c5, B c1].
            List<YPDetailDTO> retList = new List<YPDetailDTO>();

            var allDetailList = (from t in detDTO
                                   group t by new { t.item_no } into e
                                   select e.ToList()).ToList();

            foreach (var eachDetailList in allDetailList)
            {
                var mergedDetal = SIConverter.Clone(eachDetailList[0]);
                mergedDetal.c_qty = eachDetailList.Sum(t => t.c_qty);
                mergedDetal.f_qty = eachDetailList.Sum(t => t.f_qty);
                mergedDetal.m_qty = eachDetailList.Sum(t => t.m_qty);
                retList.Add(mergedDetal);
            }

            // An empty result only happens for an empty input, in which case the input list itself
            // is returned.
            if(retList.Count<=0)
            {
                retList = detDTO;
            }

            return retList;
        }


        #endregion

        #region 下面两个方法用在兼容格子模式的预盘单选择进行预盘货品上（开窗上）
        /// <summary>
        /// 查询款号对应的颜色数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<ColorBarcodeDTO> QueryColorBarcodeWithItemNo([FromBody]JObject data)
        {
            // Requires rows, page and item_no; query is optional. It returns the colour rows for
            // the item with the standard loadAll paging rule.
            GridResponseDTO<ColorBarcodeDTO> retObj = new GridResponseDTO<ColorBarcodeDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["rows"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "rows");
                    return retObj;
                }
                if (data["page"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "page");
                    return retObj;
                }
                if (data["item_no"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "item_no");
                    return retObj;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();              
                string itemNo = data["item_no"].ToObject<string>();
                int total;
                var colorlist = YPAS.QueryColorBarcodeWithItemNo(query, itemNo, page, rows, out total);
                if (loadAll)
                {
                    total = colorlist.Count;
                }
                if (colorlist != null && colorlist.Count>0)
                {
                    retObj.rows.AddRange(colorlist);
                }
                retObj.total = total;
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }

        /// <summary>
        /// 查询款号对应的尺码数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<SizeBarcodeDTO> QuerySizeBarcodeWithItemNo([FromBody]JObject data)
        {
            // Same contract as the colour query, but returns the size rows for the item.
            GridResponseDTO<SizeBarcodeDTO> retObj = new GridResponseDTO<SizeBarcodeDTO>();
            try
            {
                if (data == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "data");
                    return retObj;
                }
                if (data["rows"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "rows");
                    return retObj;
                }
                if (data["page"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "page");
                    return retObj;
                }
                if (data["item_no"] == null)
                {
                    retObj.success = false;
                    retObj.message = string.Format(Message.ArgNull, "item_no");
                    return retObj;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();   
                string itemNo = data["item_no"].ToObject<string>();
                int total;
               var sizelist = YPAS.QuerySizeBarcodeWithItemNo(query, itemNo, page, rows, out total);
                if (loadAll)
                {
                    total = sizelist.Count;
                }
                if (sizelist != null && sizelist.Count>0)
                {
                    retObj.rows.AddRange(sizelist);
                }
                retObj.total = total;
                return retObj;
            }
            catch (Exception e)
            {
                retObj.success = false;
                retObj.message = e.Message;
                return retObj;
            }
        }
        #endregion

        /// <summary>
        /// 按款号和子码判断货品是否相同
        /// </summary>
        public class DetaDistTItemDTO : IEqualityComparer<YPItemDTO>
        {
            /// <summary>
            /// Two items are equal when both item_no and item_barcode match; other fields, such as
            /// quantities, are ignored.
            /// </summary>
            public bool Equals(YPItemDTO x, YPItemDTO y)
            {
                return x.item_no == y.item_no && x.item_barcode == y.item_barcode;
            }

            /// <summary>
            /// The hash is taken from obj.ToString(). Distinct only calls Equals for items whose
            /// hashes match, so the result depends on what ToString returns for YPItemDTO.
            /// </summary>
            public int GetHashCode(YPItemDTO obj)
            {
                return obj.ToString().GetHashCode();
            }
        }
    }
}
