/*
 * Serves purchase-order (PO) sheets over Web API by overriding hooks of a generic
 * purchase-business controller and adding a few lookup endpoints. CreateWhereExpression and
 * CreateOrderByExpression turn the posted JSON into filter and sort expressions, and both
 * QueryOrders and ExportQuery pass them to the sheet service's GetOrdersByWhere.
 * BuildSubOrderSystemSetting adds PO-specific flags to a settings object. It reads them from the
 * app service, a POSetting instance, the audit service and system variables. The export paths
 * rename or drop DataTable columns before the tables reach the Excel writer. The public endpoints
 * report failures through success and message fields rather than letting exceptions escape.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// The generic arguments fix the master, detail, order, item and barcode DTO types and the two
    /// sheet entity tables this controller works with.
    /// </summary>
    public class POController : PurchaseBusinessController<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Read only by BuildSubOrderSystemSetting, for the purtaxinput flag.
        /// </summary>
        private IPOSetting _poSet;

        public POController()
            : base(new POAppService())
        {
            // Both constructors create their own POSetting, so a caller cannot supply a different
            // one.
            _poSet = new POSetting();
        }

        /// <summary>
        /// This constructor uses the given app service and sets _poSet as the default one does, so
        /// BuildSubOrderSystemSetting can read PurTaxInput.
        /// </summary>
        public POController(POAppService appSrv)
            : base(appSrv)
        {
            _poSet = new POSetting();
        }

        protected POAppService POAS
        {
            get
            {
                // Both constructors pass a POAppService to the base, so this cast expects BaseAS
                // to be that same instance.
                return (POAppService)BaseAS;
            }
        }

        public override List<PODetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            // Approval screens get the detail lines of one sheet, looked up by its sheet number.
            return POAS.GetDetailDTOBySheetNo(sheetNo);
        }
        protected override List<PODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one DTO per item number with only item_no set, so an empty list gives an
            // empty result and repeated numbers give repeated rows.
            List<PODetailDTO> retDTO = new List<PODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new PODetailDTO() { item_no = p }));
            // The list is returned unchanged after this call, so any price data comes from
            // CompletePriceInfo setting it on these same DTO objects.
            POAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }
        /// <summary>
        /// 将数据导出到Excel
        /// </summary>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // A gridFlag sent by the caller is kept; only a missing one defaults to the PO grid.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "POGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 为查询条件构造Lambda表达式
        /// </summary>
        /// <param name="data">查询条件，包括：
        /// 1.单号sheetNo
        /// 2.订单类型transNo，PO采购单,PR采购退货,IA报损报溢
        /// 3.业务日期起操作日期范围开始operDateStart
        /// 4.业务日期止操作日期范围结束operDateFinish
        /// 5.业务状态orderStatus
        /// 6.供应商supplyNo
        /// 7.要货部门branchNo
        /// 8.制单人madeBy
        /// 9.其他单据参考refSheetNo
        /// 10.特殊属性spec_prop(非空时查询sheetMaster的spec_prop=spec_props)
        /// 11.业务属性BusinessAttr(非空时查询sheetMaster的business_attr=BusinessAttr)
        /// </param>
        /// <returns>Lambda表达式</returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the conditions the base builds from the shared fields and appends the
            // PO-specific ones to that list.
            var ret = base.CreateWhereExpression(data);
            // Always restricts results to PO sheets, whatever the request contains.
            ret.Add(m => m.trans_no == "PO");
            if (data["orderStatus"] != null)
            {
                // orderStatus is a comma-separated list. For example, "0,1" matches sheets whose
                // order_status is "0" or "1". Parts are not trimmed, so "0, 1" looks for " 1".
                var strOS = data["orderStatus"].ToObject<string>();
                if (!string.IsNullOrEmpty(strOS))
                {
                    var lstOS = strOS.Split(',');
                    ret.Add(e => lstOS.Contains(e.order_status));
                }
                else
                {
                    // If the key is present but empty, a condition that never holds is added, so
                    // the query returns no rows. If the key is absent, no status filter is
                    // applied.
                    ret.Add(e => false);
                }
            }

            if (data["supplyNo"] != null)
            {
                var supplyNo = data["supplyNo"].ToObject<string>();
                // Unlike orderStatus, an empty supplier number adds no condition at all.
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    ret.Add(m => m.supcust_no == supplyNo);
                }
            }

            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                // An empty branch number is ignored in the same way as an empty supplier number.
                if (!string.IsNullOrEmpty(branchNo))
                {
                    ret.Add(m => m.branch_no == branchNo);
                }
            }
            // This condition is appended on every call, with no check on the request.
            ret.Add(JiaMengWhereExpression());
            IList<String> suppplierNo = SupermarketWhereExpression();
            // A null or empty supplier list leaves suppliers unrestricted; otherwise only sheets
            // whose supcust_no is in the list match.
            if (suppplierNo != null && suppplierNo.Count > 0)
            {
                ret.Add(p => suppplierNo.Contains(p.supcust_no));
            }
            return ret;
        }

        /// <summary>
        /// 重新构建导出数据
        /// </summary>
        public override DataTable RebuildTable(DataTable table)
        {
            if (table.Columns.Contains("valid_price"))
            {
                // The exported column is renamed to "price" before the app service rebuilds the
                // table.
                table.Columns["valid_price"].ColumnName = "price";
            }
            return POAS.RebuildTable(table);
        }
        /// <summary>
        /// 为排序条件构造Lambda表达式
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <param name="asc">升序=True,降序=false,不须排序=true</param>
        /// <returns>Lambda表达式</returns>
        protected override Expression<Func<POOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Null is returned when sort is missing, empty or not one of the six names below.
            Expression<Func<POOrderDTO, object>> orderByExp = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // asc is true only for the exact lowercase text "asc". Any other value, including a
            // missing order key, gives false.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderByExp = (e) => e.sheet_no;
                        break;
                    case "approved":
                        // approved, oper_date and sheet_amt are wrapped in anonymous objects,
                        // while the name and number columns are returned directly.
                        orderByExp = (e) => new { approved = e.approved };
                        break;
                    case "branch_name":
                        orderByExp = (e) => e.branch_name;
                        break;
                    case "sup_name":
                        orderByExp = (e) => e.sup_name;
                        break;
                    case "oper_date":
                        orderByExp = (e) => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderByExp = (e) => new { sheet_amt = e.sheet_amt };
                        break;
                }
            }
            return orderByExp;
        }

        /// <summary>
        /// 生成订单(from BuildSubSheetSystemSetting)
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base adds its keys first. JObject.Add throws when a property name already
            // exists, so the base must not add any of the keys below.
            base.BuildSubOrderSystemSetting(setting);
            //采购订单有效期
            setting.Add(new JProperty("poValidDay", POAS.POValidDay));
            //系统设置：要货量是否采用主供应商供货模式
            setting.Add(new JProperty("useMainSupply", POAS.UseMainSupply));
            //启用‘采购进价大于成本价提示’
            setting.Add(new JProperty("promptInPriceLargerCost", POAS.PromptInPriceLargerCost));
            setting.Add(new JProperty("promptInPriceLargerInfoIn", POAS.PromptInPriceLargerInfoIn));
            //系统设置   auto_calc_price 是否根据零售价自动计算批发价
            setting.Add(new JProperty("autoCalcPrice", POAS.AutoCalcPrice));
            //商品大类是否含税
            setting.Add(new JProperty("purtaxinput", _poSet.PurTaxInput()));
            // A new audit service and a new settings service are created on each call.
            AuditBaseSetAppService auditBaseSetAS = new AuditBaseSetAppService();
            //开启联动权限设置
            setting.Add(new JProperty("isOpenAuditGrant", auditBaseSetAS.GetAuGrantBySheetId("PO")));

            SysSettingService ssv = new SysSettingService();
            //允许要单货添加重复商品
            var repeatItemNo = ssv.GetSystemValByVarId("repeat_item_no", "0") == "1";
            setting.Add(new JProperty("repeatItemNo", repeatItemNo));

            //开启“根据供应商次序建议要货量”
            var getItemsFirstBySupply = ssv.GetSystemValByVarId("get_items_first_bySupply", "1") == "1";
            setting.Add(new JProperty("getItemsFirstBySupply", getItemsFirstBySupply));
        }


        /// <summary>
        /// 打印导出时过滤掉不可见的列
        /// </summary>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            // package_ratio is removed from every export table, whatever the sheet, before the
            // base applies its own column filtering.
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            base.FilterExportCols(data, sheetNo, dt);
        }

        protected override void ResumDetailDTO(ref PODetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            // sale_total is recomputed after the base has done its work, and a null price or
            // quantity counts as 0. For example, price 2.5 and qty 4 give 10, and a null qty gives
            // 0.
            item.sale_total = item.sale_price.GetValueOrDefault(0) * item.real_qty.GetValueOrDefault(0);
        }

        #region 供应商
        /// <summary>
        /// 查询供应商信息
        /// </summary>
        /// <param name="data">查询条件，包括供应商编码supcust_no</param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupply([FromBody]JObject data)
        {
            // Looks up one supplier by supcust_no. Missing input or any exception comes back as
            // success false with a message, and data is cleared on exceptions.
            QueryOneResponseDTO<t_bd_supcust_info> responseDto = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "data");
                    return responseDto;
                }
                if (data["supcust_no"] == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "supcust_no");
                    return responseDto;
                }
                ISupplyService supplyService = new SupplyService();
                var supcust_no = data["supcust_no"].ToObject<string>();
                responseDto.data = supplyService.GetSupply(supcust_no);
                return responseDto;
            }
            catch (Exception ex)
            {
                responseDto.success = false;
                responseDto.message = ex.Message;
                responseDto.data = null;
                return responseDto;
            }
        }
        #endregion

        /// <summary>
        /// Passes one item number through POAS.ItemConvert. On success it returns the converted
        /// number with success true. The null checks run outside the try, but they only build a
        /// response, so they cannot throw.
        /// </summary>
        [HttpPost]
        public JObject ItemConvert([FromBody]JObject data) 
        {
            JObject rtn = new JObject();

            if (data == null)
            {
                rtn.Add(new JProperty("success", false));
                rtn.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rtn;
            }
            if (data["itemNo"] == null)
            {
                rtn.Add(new JProperty("success", false));
                rtn.Add(new JProperty("message", string.Format(Message.ArgNull, "itemNo")));
                return rtn;
            }
            try
            {
                var itemNo = data["itemNo"].ToObject<string>();
                var newItemNo = POAS.ItemConvert(itemNo);
                rtn.Add(new JProperty("itemNo", newItemNo));
                rtn.Add(new JProperty("success", true));
                return rtn;
            }
            catch (Exception ex)
            {
                rtn.Add(new JProperty("success", false));
                rtn.Add(new JProperty("message", ex.Message));
                return rtn;
            }
        }

        /// <summary>
        /// rows and page are required even when loadAll is set; loadAll then replaces both with
        /// null so the service is asked for every matching sheet.
        /// </summary>
        [HttpPost]
        [MultiCheckActionFilter]
        public override GridResponseDTO<POOrderDTO> QueryOrders([FromBody]JObject data)
        {
            GridResponseDTO<POOrderDTO> responseDto = new GridResponseDTO<POOrderDTO>();
            try
            {
                if (data == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "data");
                    return responseDto;
                }
                if (data["rows"] == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "rows");
                    return responseDto;
                }
                if (data["page"] == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "page");
                    return responseDto;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                int recordCount;

                // The same where and orderBy builders as ExportQuery are used, so the grid and its
                // export filter and sort identically.
                var where = CreateWhereExpression(data);
                bool asc;
                var orderBy = CreateOrderByExpression(data, out asc);
                var dtos = _sheetAS.GetOrdersByWhere(where, "", page, rows, orderBy, asc, out recordCount);
                if (loadAll)
                {
                    // For a full load, total is the number of rows actually returned instead of
                    // the service's out count.
                    recordCount = dtos.Count;
                }
                // A null or empty result still returns success with no rows and total set from
                // recordCount.
                if (dtos != null && dtos.Count > 0)
                {
                    responseDto.rows.AddRange(dtos);
                }
                responseDto.total = recordCount;

                return responseDto;
            }
            catch (Exception ex)
            {
                responseDto.success = false;
                responseDto.message = ex.Message;
                return responseDto;
            }
        }
        /// <summary>
        /// 将查询出来的单据主表数据导出到Excel
        /// </summary>
        [HttpPost]
        public override ExportResponseDTO ExportQuery([FromBody]JObject data)
        {
            // Exports the queried master rows to Excel and returns the server file path. It
            // follows the sequence DTOs, DataTable, FormatExportQueryData, FilterExportCols (which
            // also drops package_ratio), then CreateExcel.
            ExportResponseDTO responseDto = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "data");
                    return responseDto;
                }
                // Here gridFlag is required, whereas ExportDetail falls back to a default value.
                if (data["gridFlag"] == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "gridFlag");
                    return responseDto;
                }
                var serverFileName = string.Empty;
                var gridFlag = data["gridFlag"].ToObject<string>();
                var where = CreateWhereExpression(data);
                bool asc;
                var orderBy = CreateOrderByExpression(data, out asc);
                int recordCount;
                var exportAll = "";
                // Page 0 and null rows are passed, whereas QueryOrders passes null for both when
                // loadAll is set.
                var dtos = _sheetAS.GetOrdersByWhere(where, exportAll, 0, null, orderBy, asc, out recordCount);
                // An empty result returns a failure with a no-data message and an empty file path
                // instead of creating a file.
                if (dtos.Count() == 0)
                {
                    responseDto.success = false;
                    responseDto.filePath = string.Empty;
                    responseDto.message = "没有数据导出！";
                    return responseDto;
                }
                var table = dtos.ToDataTable<POOrderDTO>();

                FormatExportQueryData(gridFlag, table);
                //过滤不可见的列
                FilterExportCols(data, gridFlag, table);
                var customName = new Dictionary<string, JToken>();
                // The Excel file gets the grid's query name, looked up by gridFlag.
                customName.Add("queryGridName", BusAS.GetQueryGridName(gridFlag));
                serverFileName = BusAS.CreateExcel(table, customName);
                responseDto.success = true;
                responseDto.filePath = serverFileName;
                return responseDto;
            }
            catch (Exception ex)
            {
                responseDto.success = false;
                responseDto.message = ex.Message;
                return responseDto;
            }
        }
    }
}
