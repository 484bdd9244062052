/*
 * Web API controller for sheets whose trans_no is "DY", built on a generic sheet controller and
 * handing most data work to the DYAppService held by the base. Query and export requests flow
 * through its overrides: the where and order-by builders narrow and sort sheet lists, the settings
 * builder adds DY flags for the client, and the export hooks rename or drop DataTable columns
 * using grid column definitions. QueryStock, ScanInsert and QueryBranches take raw JSON and check
 * the required keys first. They report any failure through success and message on the response
 * rather than by throwing. Several paths depend on the shared login context (CurrentBranchNo,
 * CurrentOperId, IsAreaLogin) supplied by the base.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class DYController : BaseFSBusinessController<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 变量及属性
        /// <summary>
        /// Purchase-order setting object, created once per controller instance in the constructor.
        /// </summary>
        private IPOSetting _poSet;
        /// <summary>
        /// 重写父类AppService
        /// </summary>
        protected DYAppService DYAS
        {
            // The cast relies on BaseAS being the DYAppService passed to the base constructor; any
            // other instance would throw InvalidCastException whenever DYAS is read.
            get { return (DYAppService)BaseAS; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public DYController()
            : base(new DYAppService())
        {
            _poSet = new POSetting();
        }
        #endregion

        #region 接口实现
        /// <summary>
        /// 根据单号查询单据详情
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <returns></returns>
        public override List<DYDetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            // Approval detail lookup is passed straight to the app service with no extra
            // filtering.
            return DYAS.GetDetailDTOBySheetNo(sheetNo);
        }
        /// <summary>
        ///完善批发业务单明细进价信息 
        /// </summary>
        /// <param name="branchNo">供应商编码（如果curbranch是门店，则需要branchNo必须为供应商）</param>
        /// <param name="curOperId">当前用户ID</param>
        /// <param name="curBranchNo">当前用户所属机构</param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos">商品列表</param>
        /// <returns></returns>
        protected override List<DYDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // One placeholder detail is built per item number so CompletePriceInfo can fill prices
            // in place; the result keeps the order and count of itemNos, including duplicates.
            List<DYDetailDTO> retDTO = new List<DYDetailDTO>();
            //通过物料查询进价
            itemNos.ForEach(p => retDTO.Add(new DYDetailDTO { item_no = p }));
            // For area logins, pricing uses queryParams["branchNo"] instead of the user's own
            // branch; a missing key throws KeyNotFoundException, and a value that can't convert to
            // string fails at runtime through the dynamic assignment.
            if (IsAreaLogin)
            {
                dynamic obj = queryParams["branchNo"];
                curBranchNo = obj;
            }
            // The items in retDTO are filled in by the app service; the same list is then
            // returned.
            DYAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }
        #endregion

        #region 查询
        /// <summary>
        /// 创建查询单据表达式
        /// </summary>
        /// <param name="data">单据条件JSON</param>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base filters and only appends, so every condition here is ANDed with
            // them.
            var whereExpList = base.CreateWhereExpression(data);
            // Limits results to DY sheets whatever the other input is.
            whereExpList.Add(m => m.trans_no == "DY");
            #region 特殊条件
            if (data["resourceFrom"] != null)
            {
                string resourceFrom = data["resourceFrom"].ToObject<string>();
                // The prefix filter applies only when resourceFrom is "news" and the current
                // operator and branch match the literal values tested here.
                if (!string.IsNullOrEmpty(resourceFrom) && resourceFrom == "news" && CurrentOperId != "1001" && CurrentBranchNo == "0000")
                {
                    // Matches sheets whose source or destination branch starts with the current
                    // branch number.
                    whereExpList.Add(m => m.branch_no.StartsWith(CurrentBranchNo) || m.d_branch_no.StartsWith(CurrentBranchNo));
                }
            }

            //门店
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    // A trimmed code longer than four characters is matched exactly; four
                    // characters or fewer is compared with the first four characters of branch_no,
                    // so "0012" matches "001203" and "001299".
                    if (branchNo.Trim().Length > 4)
                    {
                        whereExpList.Add(m => m.branch_no == branchNo.Trim());
                    }
                    else
                    {
                        whereExpList.Add(m => m.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
            }
            //订单分类
            if (data["orderStatus"] != null)
            {
                // Upper-cased so "all", "All" and "ALL" all mean no status filter; any other value
                // must equal order_status after upper-casing.
                string orderStatus = data["orderStatus"].ToObject<string>().ToUpper();
                if (!string.IsNullOrEmpty(orderStatus) && orderStatus != "ALL")
                {
                    whereExpList.Add(m => m.order_status == orderStatus);
                }
            }
            #endregion
            return whereExpList;
        }
        /// <summary>
        /// 创建单据排序表达式
        /// </summary>
        /// <param name="data">单据条件JSON</param>
        /// <param name="asc">是否升序</param>
        /// <returns></returns>
        protected override Expression<Func<DYOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DYOrderDTO, object>> orderBy = null;
            var field = string.Empty;
            if (data["sort"] != null)
            {
                field = data["sort"].ToObject<string>();
            }
            var order = string.Empty;
            if (data["order"] != null)
            {
                order = data["order"].ToObject<string>();
            }
            // Ascending only for the exact lowercase "asc"; "ASC" or a missing order gives
            // descending.
            asc = order == "asc" ? true : false;
            if (!string.IsNullOrEmpty(field))
            {
                // An empty or unrecognised sort field leaves orderBy null, so no sort expression
                // is supplied.
                switch (field)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        // The value-type fields (approved, oper_date, sheet_amt) are wrapped in an
                        // anonymous type; returning them directly as object would add a boxing
                        // Convert node to the expression tree, which the string fields don't need.
                        orderBy = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "sup_name":
                        orderBy = e => e.sup_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { e.sheet_amt };
                        break;
                }
            }
            return orderBy;
        }
        /// <summary>
        /// 系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            // These keys are added after the base settings; JObject.Add throws ArgumentException
            // if the base already added a property with the same name.
            setting.Add(new JProperty("curStockDisplay", DYAS.CurStockDisplay));
            setting.Add(new JProperty("targetStockDisplay", DYAS.TargetStockDisplay));
            setting.Add(new JProperty("changeSheetPrice", DYAS.ChangeSheetPrice));
            setting.Add(new JProperty("queryDayRange", DYAS.QueryDayRange));
            setting.Add(new JProperty("isAreaLogin", IsAreaLogin));
            setting.Add(new JProperty("DYqty", DYAS.DYqty));
            ISysSettingService sysSettingServ = new SysSettingService();
            // True only when the stored value is exactly "1"; "0" is passed as the default value
            // for the lookup.
            var hbranchForGoods = (sysSettingServ.GetSystemValByVarId("hbranch_for_goods", "0") == "1") ? true : false;
            setting.Add(new JProperty("hbranchForGoods", hbranchForGoods));
        }
        #endregion

        #region 导出
        /// <summary>
        /// Excel导出
        /// </summary>
        /// <param name="data">参数JSON</param>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            if (data["gridFlag"] == null)
            {
                // Defaults the grid flag to "DYGrid" so the base export and FilterExportCols have
                // a grid to load columns from; a caller-supplied flag is kept.
                data.Add("gridFlag", "DYGrid");
            }
            return base.ExportDetail(data);
        }


        /// <summary>
        /// 获取导出Excel表头
        /// </summary>
        /// <param name="dt"></param>
        protected override void GetEportTableTitle(DataTable dt, string standard)
        {
            // Only the vertical and horizontal patterns are renamed; any other pattern leaves dt
            // untouched, and ResetTableColName is skipped too.
            if ((standard == GridPattern.Vertical.ToString()) || (standard == GridPattern.Horizontal.ToString()))
            {
                // Column titles are loaded for grid "DYGrid", type "DY" and the fixed operator id
                // "1001", not the current operator, so every user gets the same header text.
                var dtGridColumn = new GridCommonAppService().LoadGridColumns("DYGrid", "DY", "1001", standard);
                if (dtGridColumn != null && dtGridColumn.Count > 0)
                {
                    //获取各列在表格中的列名
                    foreach (DataColumn col in dt.Columns)
                    {
                        var key = col.ColumnName.Trim();
                        // A column with no matching field, or with a blank title, keeps its
                        // trimmed field name.
                        var title = dtGridColumn.Where(a => a.field == key).Select(a => a.title).FirstOrDefault();
                        col.ColumnName = string.IsNullOrWhiteSpace(title) ? key : title;
                    }
                }

                #region 特有列名
                // "进价" is the name FilterExportCols gives to valid_price; here it becomes the
                // unit-price header, and the spaces are part of that header text.
                if (dt.Columns.Contains("进价"))
                {
                    dt.Columns["进价"].ColumnName = "单   价";
                }
                #endregion

                ResetTableColName(dt);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            if (data["gridFlag"] != null)
            {
                var gridFlag = data["gridFlag"].ToObject<string>();
                // The sheet type is the first two characters of sheetNo; a sheetNo shorter than
                // two characters throws ArgumentOutOfRangeException, which this method does not
                // catch.
                var type = sheetNo.Substring(0, 2);
                var gridCommonAppService = new GridCommonAppService();
                var gridPattern = (data["gridPattern"] == null ? string.Empty : data["gridPattern"].ToObject<string>());
                //通过授权客户端操作员编号获取授权的表格列
                var lstAllowColumns = gridCommonAppService.LoadGridColumns(gridFlag, type, this.CurrentOperId, gridPattern);
                List<string> removeColumns = new List<string>();
                // Renames happen inside the loop, but removals are collected in removeColumns and
                // done afterwards, because removing from dt.Columns while indexing by i would
                // shift the later columns and skip one.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    //"进价"列的字段名称为"valid_price"
                    if (dt.Columns[i].ColumnName.ToLower() == "valid_price")
                    {
                        // valid_price is always kept and renamed, whether or not the allowed list
                        // contains it.
                        dt.Columns[i].ColumnName = "进价";
                    }
                    else
                    {
                        if (lstAllowColumns.Any(p => p.field.ToLower() == "price") && dt.Columns[i].ColumnName.ToLower() == "valid_price")
                        {
                            //缓存列，不能导
                        }
                        else if (lstAllowColumns.Count(t => t.field.ToLower() == dt.Columns[i].ColumnName.ToLower()) == 0)
                        {
                            removeColumns.Add(dt.Columns[i].ColumnName);
                        }
                        else
                        {
                            var titleName = lstAllowColumns.Where(t => t.field.ToLower() == dt.Columns[i].ColumnName.ToLower()).FirstOrDefault();
                            if (titleName != null)
                            {
                                // An allowed column takes its grid title as the new column name.
                                dt.Columns[i].ColumnName = titleName.title;
                            }
                        }
                    }
                }
                foreach (var column in removeColumns)
                {
                    // In horizontal mode the size-group column survives even when it isn't
                    // allowed; the pattern check ignores case, but the column-name check is
                    // ordinal.
                    if (!(string.Equals(gridPattern, "Horizontal", StringComparison.CurrentCultureIgnoreCase) && string.Equals(column, ExcelHelper.name_of_size_group_column)))
                        dt.Columns.Remove(column);
                }
            }
        }
        #endregion
        /// <summary>
        /// 对需要显示描述的列进行格式化(查询主表数据$default,$active查询)
        /// </summary>
        /// <param name="fmt">所需要转化的类型</param>
        /// <param name="colVal">需要转化的值</param>
        /// <returns></returns>
        protected override object GetFormatColInfoForQueryGrid(string fmt, object colVal)
        {
            // Base formatting runs first; only fmt "orderStatus" is replaced, and every other fmt
            // returns what the base produced.
            object colValue = base.GetFormatColInfoForQueryGrid(fmt, colVal);
            switch (fmt)
            {
                case "orderStatus":
                    // Status codes 0 to 3 map to pending, partly shipped, fully shipped and
                    // terminated labels; any other code keeps the base-formatted value.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0": colValue = "待处理"; break;
                        case "1": colValue = "部分发货"; break;
                        case "2": colValue = "全部发货"; break;
                        case "3": colValue = "终止"; break;
                    }
                    break;
            }
            return colValue;
        }
        /// <summary>
        /// 查询库存
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<StockModel> QueryStock([FromBody]JObject data)
        {
            QueryListResponseDTO<StockModel> ret = new QueryListResponseDTO<EVMETOR.ESHOP5.Application.DCM.StockModel>();
            try
            {
                #region 验证
                // The checks run in order and return on the first missing key, so only one missing
                // argument is reported per call.
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["branch"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "branch");
                    return ret;
                }
                if (data["dbranch"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "dbranch");
                    return ret;
                }
                if (data["itemNos"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "itemNos");
                    return ret;
                }

                #endregion
                List<string> lstItemNo = data["itemNos"].ToObject<List<string>>();
                string dBranch = data["dbranch"].ToObject<string>();
                string branch = data["branch"].ToObject<string>();
                // Reads the key "GridPattern" with a capital G, unlike the "gridPattern" key read
                // during export; its value chooses between the barcode, colour-based and plain
                // stock queries.
                string gridPattern = data["GridPattern"].ToObject<string>();
                var defaultBranch = CurrentBranchNo;
                if (gridPattern == GridPattern.Vertical.ToString())//纵排       
                {
                    ret.data = DYAS.QueryBarcodeStock(branch, dBranch, lstItemNo);
                }
                else if (gridPattern == GridPattern.Horizontal.ToString())//横排
                {
                    // Horizontal mode queries by colour list instead of item numbers, so colorList
                    // is required there; itemNos is still required by the checks above.
                    if (data["colorList"] == null)
                    {
                        ret.success = false;
                        ret.message = "横排模式下花色异常";
                        return ret;
                    }
                    List<string> colorlist = data["colorList"].ToObject<List<string>>();
                    ret.data = DYAS.QueryBarcodeHonStock(branch, dBranch, colorlist);
                }
                else
                {
                    ret.data = DYAS.QueryStock(branch, dBranch, lstItemNo);
                }
                ret.success = true;
                return ret;

            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
        /// <summary>
        /// 重置明细DTO后事件
        /// </summary>
        /// <param name="item">明细DTO</param>
        protected override void ResumDetailDTO(ref DYDetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            //计算销售额和售价差
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            // A zero sale_total gives avg_rate 0 instead of dividing by zero.
            item.avg_rate = (item.sale_total == 0 ? 0 : ((item.sale_total - (item.sub_amt ?? 0)) / item.sale_total));
        }
        /// <summary>
        /// 扫描行输入
        /// </summary>
        /// <param name="data">条码DTO</param>
        [HttpPost]
        public override QueryOneResponseDTO<DYDetailDTO> ScanInsert([FromBody]JObject data)
        {
            QueryOneResponseDTO<DYDetailDTO> ret = new QueryOneResponseDTO<DYDetailDTO>();
            try
            {
                #region 验证
                // Checked before base.ScanInsert runs, so a request without a destination branch
                // fails before any insert work happens.
                if (data["dBranchNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "dBranchNo");
                    return ret;
                }
                #endregion
                ret = base.ScanInsert(data);
                // 获取库存
                if (DYAS.CurStockDisplay || DYAS.TargetStockDisplay || DYAS.DYqty)
                {
                    string dBranchNo = data["dBranchNo"].ToObject<string>();
                    if (ret.data != null)
                    {
                        string itemNo = ret.data.item_no;
                        string branchNo = data["branchNo"].ToObject<string>();
                        List<string> lstItemNo = new List<string> { itemNo };
                        // Stock is queried for the single scanned item, and the first returned row
                        // fills the current stock, destination stock and DY quantity fields.
                        List<StockModel> stockModels = DYAS.QueryStock(branchNo, dBranchNo, lstItemNo);
                        ret.data.my_stock = stockModels[0].stock_qty;
                        ret.data.other_stock = stockModels[0].other_stock_qty;
                        ret.data.dyqty= stockModels[0].dyqty;
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 查询调动仓
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var ret = new GridResponseDTO<BranchDTO>();
            try
            {
                #region 验证
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                // All of these keys must be present; the whole request object is then turned into
                // query parameters.
                if (data["rows"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "rows");
                    return ret;
                }
                if (data["page"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "page");
                    return ret;
                }
                if (data["tradeType"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "tradeType");
                    return ret;
                }
                if (data["filterTradeType"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "tradeType");
                    return ret;
                }
                if (data["clsNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "clsNo");
                    return ret;
                }
                if (data["type"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "type");
                    return ret;
                }
                #endregion
                int pageTotal;
                var queryParams = CreateQueryParamDic(data);
                // Login branch, branch header and trade type are added so the app service can
                // scope the branch list to the caller.
                queryParams.Add("loginBranchNo", CurrentBranchNo);
                queryParams.Add("branchHeader", Gvar.BranchHeader);
                queryParams.Add("loginTradeType", Gvar.TradeType);
                string paramType = string.Empty;
                if (data["paramType"] != null)
                    paramType = data["paramType"].ToObject<string>();
                // Area login state and area number are passed separately from queryParams, and
                // both trailing criteria are null.
                var lstData = DYAS.QueryBranches(IsAreaLogin, CurrentAreaNo, queryParams, null, null, out pageTotal);
                if (lstData != null && lstData.Count > 0)
                    ret.rows.AddRange(lstData);
                // The total is the number of rows returned by this call, not the pageTotal output.
                ret.total = ret.rows.Count;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
    }
}
