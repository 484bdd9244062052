/*
 * Serves the Web API actions for purchase-return sheets. It adds return-specific filtering,
 * sorting, client settings and export shaping to the generic purchase controller it derives from.
 * List requests pass from the JSON body through CreateWhereExpression and CreateOrderByExpression
 * into the sheet service. Each action that catches exceptions turns them into a response with
 * success false and the exception text as its message. One RTAppService is handed to the base
 * constructor and read back through RTAS. A POSetting instance supplies values both to the client
 * sheet settings and to the sheet-number lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Net.Http.Formatting;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// Binds the generic purchase controller to the return DTO types and to the t_pm_sheet_master
    /// and t_pm_sheet_detail tables, so the base query, detail and export logic works on return
    /// data.
    /// </summary>
    public class RTController : PurchaseBusinessController<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 采购进货退货业务AppService
        /// </summary>
        protected RTAppService RTAS
        {
            get
            {
                // The cast holds because the constructor always passes an RTAppService to the
                // base, so BaseAS is that same instance.
                return (RTAppService)BaseAS;
            }
        }

        /// <summary>
        /// 采购进货设置
        /// </summary>
        private IPOSetting _poSet;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RTController()
            : base(new RTAppService())
        {
            // Created once per controller, so every setting lookup in this request reads through
            // the same POSetting object.
            _poSet = new POSetting();
        }

        /// <summary>
        /// 创建查询排序表达式
        /// </summary>
        /// <param name="data">requestData.data内容</param>
        /// <returns>查询排序条件</returns>
        protected override Expression<Func<RTOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when sort is missing, empty or not one of the listed field names, which
            // leaves ordering to the service.
            Expression<Func<RTOrderDTO, object>> orderBy = null;
            string sort = data["sort"] == null ? "" : data["sort"].ToObject<string>();
            string order = data["order"] == null ? "" : data["order"].ToObject<string>();
            // The comparison is case-sensitive, so only the exact text "asc" sorts ascending;
            // "ASC", "desc" or a missing order all give descending.
            asc = order == "asc";
            if (string.IsNullOrEmpty(sort) == false)
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = (e => e.sheet_no);
                        break;
                    case "approved":
                        // The value-type fields (approved, oper_date, sheet_amt) are wrapped in an
                        // anonymous object rather than returned directly as object, which would
                        // need a boxing conversion inside the expression; the string fields need
                        // no wrapping.
                        orderBy = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        orderBy = (e => e.branch_name);
                        break;
                    case "sup_name":
                        orderBy = (e => e.sup_name);
                        break;
                    case "oper_date":
                        orderBy = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { sheet_amt = e.sheet_amt };
                        break;
                }
            }
            return orderBy;
        }

        /// <summary>
        /// 创建查询条件表达式
        /// </summary>
        /// <param name="data">requestData.data内容</param>
        /// <returns>查询条件</returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base conditions and appends return-only filters, so every result is
            // also restricted by whatever the base adds.
            List<Expression<Func<t_pm_sheet_master, bool>>> lbWhereSet = base.CreateWhereExpression(data);
            /***** 添加单据表的特有过滤条件 begin *****/
            //退货单大类
            lbWhereSet.Add(m => m.trans_no == "RT");
            //Business extended Fields
            if (data["orderStatus"] != null)
            {
                // orderStatus is a comma-separated string, for example "0,2" becomes ["0","2"];
                // the parts are not trimmed, so "0, 2" would match " 2" rather than "2".
                var arrOS = data["orderStatus"].ToObject<string>();
                if (!string.IsNullOrEmpty(arrOS))
                {
                    var lstOS = arrOS.Split(',');
                    lbWhereSet.Add(e => lstOS.Contains(e.order_status));
                }
                else
                {
                    // A present but empty orderStatus adds an always-false condition, so the query
                    // returns no rows instead of ignoring the filter.
                    lbWhereSet.Add(e => false);
                }
            }
            if (data["supplyNo"] != null)
            {
                var supplyNo = data["supplyNo"].ToObject<string>();
                // An empty supplyNo or branchNo adds no condition, unlike an empty orderStatus.
                if (!string.IsNullOrEmpty(supplyNo))
                    lbWhereSet.Add(m => m.supcust_no == supplyNo);
            }
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                    lbWhereSet.Add(m => m.branch_no == branchNo);
            }
            // The franchise-store condition is added unconditionally; the supplier list from
            // SupermarketWhereExpression only restricts supcust_no when it holds at least one
            // entry.
            lbWhereSet.Add(JiaMengWhereExpression());
            var suppplierNo = SupermarketWhereExpression();
            if (suppplierNo != null && suppplierNo.Count > 0)
            {
                lbWhereSet.Add(p => suppplierNo.Contains(p.supcust_no));
            }
            /***** 添加单据表的特有过滤条件 end *****/
            return lbWhereSet;
        }

        /// <summary>
        /// 按指定条件查询订单列表
        /// </summary>
        /// <param name="data">
        /// data对象实例内容：{
        ///                    loadAll：true/false,//是否加载全部数据
        ///                    rows:10, //页容量
        ///                    page:1, //当前索引
        ///                    sort:"fieldName",//排序字段
        ///                    order:"desc",//排序类型，asc正序，desc反序
        ///                    where:[{field:"orderTypes,orderStatus"},value:""],//查询条件
        ///                 }
        /// </param>
        /// <returns>当前业务订单dto集合</returns>
        [MultiCheckActionFilter]
        [HttpPost]
        public override GridResponseDTO<RTOrderDTO> QueryOrders(JObject data)
        {
            var responseDTO = new GridResponseDTO<RTOrderDTO>();
            try
            {
                // rows and page must be present even when loadAll is true, because these checks
                // run before loadAll is read.
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                if (data["rows"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "rows");
                    return responseDTO;
                }
                if (data["page"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "page");
                    return responseDTO;
                }
                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                //数据总数
                int dataCount;
                // With loadAll true, both paging values become null so the service is asked for
                // every matching row.
                pageSize = loadAll ? null : pageSize;
                pageIndex = loadAll ? null : pageIndex;
                //构造查询条件
                var lbWhereSet = CreateWhereExpression(data);
                //排序
                bool asc;
                var orderBy = CreateOrderByExpression(data, out asc);
                var lstOrders = _sheetAS.GetOrdersByWhere(lbWhereSet, "", pageIndex, pageSize, orderBy, asc, out dataCount);
                // When nothing is paged, the total reported to the grid is the number of rows
                // actually returned rather than the service's count.
                if (loadAll) dataCount = lstOrders.Count; //不分页时
                if (lstOrders != null && lstOrders.Count > 0)
                {
                    responseDTO.rows.AddRange(lstOrders);
                }
                responseDTO.total = dataCount;
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
            }
            return responseDTO;
        }

        /// <summary>
        /// 查询单据主表信息
        /// </summary>
        /// <param name="data">{sheetNo:"单据号"}</param>
        /// <returns>DTO实例值</returns>
        [HttpPost]
        public override QueryMasterResponseDTO<RTMasterDTO> QueryMaster(JObject data)
        {
            var responseDTO = new QueryMasterResponseDTO<RTMasterDTO>();
            try
            {
                //参数检查
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                if (data["sheetNo"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "sheetNo");
                    return responseDTO;
                }
                string sheet_no = data["sheetNo"].ToObject<string>();

                // The sheet number is passed as sent, with no trimming; a null result from the
                // service is returned as the master value.
                var shmdto = _sheetAS.GetMaster(sheet_no);
                responseDTO.master = shmdto;
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
            }
            return responseDTO;
        }

        /// <summary>
        /// 补充实例明细项的生效价格和成本等
        /// </summary>
        /// <param name="branchNo">门店</param>
        /// <param name="curOperId">操作员id</param>
        /// <param name="curBranchNo">当前登录门店编号</param>
        /// <param name="queryParams">action参数</param>
        /// <param name="itemNos">商品行中的商品代码</param>
        /// <returns>补充后的单据明细行集合</returns>
        protected override List<RTDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            var retDTO = new List<RTDetailDTO>();
            // One detail row is created per item number in input order, so a repeated item number
            // yields a repeated row.
            itemNos.ForEach(p => retDTO.Add(new RTDetailDTO() { item_no = p }));

            //补充生效价格和成本等
            RTAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        /// <summary>
        /// 创建子单据sheet_setting对象
        /// </summary>
        /// <param name="setting">系统设置</param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings are added first; JObject.Add throws if a property name already
            // exists, so the names added here must differ from those the base adds.
            base.BuildSubOrderSystemSetting(setting);

            setting.Add(new JProperty("payValidDay", _poSet.PayValidDay()));
            setting.Add(new JProperty("useMainSupply", _poSet.UseMainSupply()));
            setting.Add(new JProperty("returnBySheet", _poSet.ReturnBySheet()));
            setting.Add(new JProperty("promptReturnPriceLowerCost", _poSet.PromptReturnPriceLowerCost()));  //退货良品低于成本价时是否给出提示 0：否 1：是
            setting.Add(new JProperty("branchInOutByCenter", _poSet.BranchInOutByCenter()));   //门店进货单退货单是否启用中心停用控制数据 0：否 1：是
            setting.Add(new JProperty("ignoreItemBatch", _poSet.IgnoreItemBatch())); //是否忽略商品过期控制
            setting.Add(new JProperty("purtaxinput", _poSet.PurTaxInput())); //从供货商索取含税价 0：否 1：是

            //是否强制加盟店核价  1：是  0：否
            var dto = RTAS.GetBranchInfo(CurrentBranchNo);
            // Stays false when no branch record is found; otherwise it is true for trade_type "1"
            // or for any branch_header other than "0000".
            bool forceJionExa = false;
            if (dto != null)
            {
                forceJionExa = dto.trade_type == "1" || dto.branch_header != "0000";
            }
            setting.Add(new JProperty("isBranchLeague", forceJionExa));

            //判断单据是否开启审核授权 true:开启；false:未开启
            var asGrant = new AuditBaseSetAppService();
            setting.Add(new JProperty("isOpenAuditGrant", asGrant.GetAuGrantBySheetId("RT")));

            var setService = new SysSettingService();
            // The flag is true only when the returned setting text is exactly "1".
            bool getItemsFirstBySupply = setService.GetSystemValByVarId("get_items_first_bySupply", "1") == "1";
            setting.Add(new JProperty("getItemsFirstBySupply", getItemsFirstBySupply)); //是否已同配送为准

        }

        /// <summary>
        /// 导出单据记录
        /// </summary>
        /// <param name="data">
        /// data{
        ///              sheetNo: "SheetNo",//单据号
        ///              gridFlag:"",//导出表头生成规则
        ///     }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // A missing gridFlag is filled in on the request object itself before it reaches the
            // base, so the base always sees the "RTGrid" header rule for return sheets unless the
            // caller chose another.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "RTGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 根据目标单据过滤导出列
        /// </summary>
        /// <param name="data">请求参数</param>
        /// <param name="sheetNo">单据号</param>
        /// <param name="dt">导出的DataTable</param>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            // The package_ratio column is dropped before the base filter runs, and only when it
            // exists, since DataColumnCollection.Remove throws for a missing name.
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            base.FilterExportCols(data, sheetNo, dt);
        }

        /// <summary>
        /// 重建导出表：补充品名、数量和价格取整、更改价格列名
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override DataTable RebuildTable(DataTable table)
        {
            // Only when the export lacks item_name is the column added and filled from
            // t_bd_item_info; an existing item_name column is left untouched.
            if (!table.Columns.Contains("item_name"))
            {
                table.Columns.Add(new DataColumn()
                {
                    Caption = "品名",
                    ColumnName = "item_name",
                    DefaultValue = ""
                });
                // Placing the column at ordinal 1 puts the name directly after the first column of
                // the export.
                table.Columns["item_name"].SetOrdinal(1);//设置列的位置
                var db = new Infrastructure.Repositories.EvmetorRepository();
                // Caches names by trimmed item number so each distinct item is looked up in the
                // database once, however many rows repeat it; an item with no record gets an empty
                // name.
                Dictionary<string, string> dics = new Dictionary<string, string>();//记录商品号-具体名称
                foreach (DataRow row in table.Rows)
                {
                    string item_no = row["item_no"].ToString().Trim();
                    if (!dics.ContainsKey(item_no))
                    {
                        var item = db.t_bd_item_info.Where(m => m.item_no == item_no).Select(m => m.item_name);
                        string item_name = (item.FirstOrDefault() ?? "").Trim();
                        dics.Add(item_no, item_name);
                        row["item_name"] = item_name;
                    }
                    else
                    {
                        row["item_name"] = dics[item_no].Trim();
                    }
                }
            }

            // Rounding runs before the rename below because it looks the column up as valid_price.
            foreach (DataRow row in table.Rows)
            {
                if (table.Columns.Contains("real_qty"))
                {
                    // Math.Round on a decimal defaults to banker's rounding, so 2.5 becomes 2 and
                    // 3.5 becomes 4; a DBNull cell converts to an empty string, which
                    // decimal.Parse rejects with a FormatException.
                    row["real_qty"] = Math.Round(decimal.Parse(row["real_qty"].ToString()), 0);
                }
                if (table.Columns.Contains("valid_price"))
                {
                    // Two-place banker's rounding turns 1.005 into 1.00 and 1.015 into 1.02.
                    row["valid_price"] = Math.Round(decimal.Parse(row["valid_price"].ToString()), 2);
                }
            }

            //更改列名
            if (table.Columns.Contains("valid_price"))
            {
                // Renaming the column changes the header key the export shows from valid_price to
                // price.
                table.Columns["valid_price"].ColumnName = "price";
            }
            return table;
        }

        /// <summary>
        /// 根据参数获取明细值，在批量明细增行时使用（主要是价格信息、包装信息等）
        /// </summary>
        /// <param name="data">
        /// data{
        ///     sheetNo: "SheetNo",//加载单据,默认""
        ///     gridPattern:"RUQ",//明细模式
        ///     voucherNo:"" //临时单据号
        ///     barcodes:[] //商品条码
        ///     details:[{item_no:'0001'},{item_no:'0002'}]
        /// }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public override QueryListResponseDTO<RTDetailDTO> ImportVoucherOrderDetails(JObject data)
        {
            var responseDTO = new QueryListResponseDTO<RTDetailDTO>();
            try
            {
                //参数检查
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                // voucherNo and gridPattern only have to be present here; their values are checked
                // by the base method, if at all.
                if (data["voucherNo"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "voucherNo");
                    return responseDTO;
                }
                if (data["gridPattern"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "gridPattern");
                    return responseDTO;
                }
                // The base result replaces the local response object entirely, so only its own
                // success flag and message are returned.
                responseDTO = base.ImportVoucherOrderDetails(data); //包装信息
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
            }
            return responseDTO;
        }

        /// <summary>
        /// 填充明细数据
        /// </summary>
        /// <param name="item"></param>
        protected override void ResumDetailDTO(ref RTDetailDTO item)
        {
            // The base fills the detail first, so the sale_price, real_qty and sub_amt used below
            // are already set.
            base.ResumDetailDTO(ref item);
            // A null price or quantity counts as 0, so sale_total is never null; for example, a
            // price of 5 and a quantity of 10 give 50.
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            //平均扣率 = [(售价额-进价合计)/售价额]
            //注：零售价为0，平均扣率为0
            item.avg_rate = (item.sale_total == 0 && item.sale_total != null) ? 0 : (item.sale_total - (item.sub_amt ?? 0)) / (item.sale_total);
        }

        /// <summary>
        /// 查询指定实例的供应商信息
        /// </summary>
        /// <param name="data">
        /// data:{
        ///         supcust_no:"对应供应商编号值" //供应商编号，必须项
        ///     }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupply([FromBody]JObject data)
        {
            var responseDTO = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                if (data["supcust_no"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "supcust_no");
                    return responseDTO;
                }
                // A new SupplyService is created per call, and the supplier is looked up by the
                // number exactly as sent.
                ISupplyService service = new SupplyService();
                string supcust_no = data["supcust_no"].ToObject<string>();
                responseDTO.data = service.GetSupply(supcust_no);
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
                // On failure, data is cleared so the client never receives a partly loaded
                // supplier.
                responseDTO.data = null;
            }
            return responseDTO;
        }

        /// <summary>
        /// 查询单据编号
        /// </summary>
        /// <param name="data">
        /// data对象实例内容：{
        ///                    rows:10, //页容量
        ///                    page:1, //当前索引
        ///                    sort:"fieldName",//排序字段
        ///                    query:"",//查询的值
        ///                    order:"desc",//排序类型，asc正序，desc反序
        ///                 }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            var responseDTO = new GridResponseDTO<object>();
            try
            {
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                if (data["rows"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "rows");
                    return responseDTO;
                }
                if (data["page"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "page");
                    return responseDTO;
                }
                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();
                // Unlike QueryOrders, sort and order default to sheet_no and desc, so a request
                // without them lists the newest sheet numbers first.
                string sort = data["sort"] == null ? "sheet_no" : data["sort"].ToObject<string>();
                string order = data["order"] == null ? "desc" : data["order"].ToObject<string>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are stripped from the search text, so "RT-0001" searches for "RT0001"
                // within sheet numbers.
                query = query.Replace("-", "");

                int count = 0;
                //构造查询条件
                List<Expression<Func<t_pm_sheet_master, bool>>> lbWhereSet = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                // The branch-grant condition is always applied; the text filter is added only when
                // the search is non-empty.
                lbWhereSet.Add(CreateGrantBranchForVoucher());
                if (!string.IsNullOrEmpty(query))
                {
                    lbWhereSet.Add(t => t.sheet_no.Contains(query));
                }
                // When center control is off and the current branch is "0000" without an area
                // login, sheets are limited to branch numbers starting with the current branch
                // number, read from the controller when the query runs.
                if (_poSet.BranchInOutByCenter() == false && this.CurrentBranchNo == "0000" && !this.IsAreaLogin)
                {
                    lbWhereSet.Add(t => t.branch_no.Trim().StartsWith(this.CurrentBranchNo.Trim()));//对总部信息特殊化
                }
                //门店权限过滤
                EvmetorRepository db = new EvmetorRepository();
                // Operators other than "1001" are limited to a computed list of branches; for
                // "1001" this branch filter is skipped entirely.
                if (CurrentOperId != "1001")
                {
                    var branchInfo = RTAS.GetBranchInfo(CurrentBranchNo);
                    bool forceJionExa = false;
                    List<string> lstBranchs = new List<string>();
                    if (branchInfo != null)
                    {
                        // Uses the same franchise rule as BuildSubOrderSystemSetting: trade_type
                        // "1" or a branch_header other than "0000".
                        forceJionExa = branchInfo.trade_type == "1" || branchInfo.branch_header != "0000";
                        var branchQuery = db.t_bd_branch_info.AsQueryable();
                        List<string> branchs = new List<string>();
                        if (forceJionExa)
                        {
                            // In the franchise case, the list holds the current branch and every
                            // branch whose own number or header starts with the current branch
                            // number.
                            branchs = branchQuery.Where(x => x.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()) || x.branch_header.Trim().StartsWith(CurrentBranchNo.Trim())).Select(x => x.branch_no).ToList();
                        }
                        else if (IsAreaLogin)
                        {
                            // For an area login, the list holds branches in the current area's
                            // class whose header is "0000".
                            branchs = branchQuery.Where(x => x.branch_clsno.Trim().StartsWith(CurrentAreaNo) && x.branch_header == "0000").Select(x => x.branch_no).ToList();
                        }
                        else
                        {
                            // Otherwise, the list holds every branch whose header is "0000" and
                            // whose trade_type is not "1".
                            branchs = branchQuery.Where(x => x.branch_header == "0000" && x.trade_type != "1").Select(x => x.branch_no).ToList();
                        }
                        // DefaultIfEmpty turns an empty result into a single empty string, so the
                        // list always has one entry.
                        lstBranchs = branchs != null ? branchs.DefaultIfEmpty("").ToList() : new List<string>();
                    }
                    // If no branch record was found, lstBranchs stays empty and this condition
                    // matches nothing, so the operator sees no sheets.
                    lbWhereSet.Add(t => lstBranchs.Contains(t.branch_no));
                }
                //调出临时单据号
                var sheetNos = db.t_pm_sheet_master.Where(m => (m.trans_no == "RO" || m.trans_no == "RT") && m.approve_flag == "0").Select(m => m.voucher_no).ToList();
                lbWhereSet.Add(t => !sheetNos.Contains(t.sheet_no)); //只显示永久单据号,但是显示已审核的记录
                bool asc = order == "asc";
                // Paging values are passed as sent, since this lookup has no loadAll option.
                var lstOrders = RTAS.QuerySheetNoList("PI", CurrentBranchTradeType, lbWhereSet, sort, asc, pageIndex, pageSize, out count, false);
                if (lstOrders != null && lstOrders.Count > 0)
                {
                    responseDTO.rows.AddRange(lstOrders);
                }
                responseDTO.total = count;
            }
            catch (Exception e)
            {
                responseDTO.success = false;
                responseDTO.message = e.Message;
            }
            return responseDTO;
        }
    }
}
