/*
 * Exposes the web endpoints for one sheet type by specialising a generic business controller with
 * its own DTOs and its `MMAppService`, reached through `BaseAS`. The overrides feed the base
 * pipeline: sort selectors, extra filters on `t_wm_sheet_master`, export column filtering, price
 * completion and the settings sent to the client. The endpoints read loosely typed `JObject`
 * bodies and check the keys they need. Each wraps its work in try/catch and reports a failure as
 * `success = false` with a message, never as a thrown error. Lookups come either from
 * `MmAppService` or from the base `_sheetAS`.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// 商品领用单
    /// </summary>
    public class MMController : BaseBusinessController<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO, BaseBarcodeQtyDTO,
        t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Hands a new `MMAppService` to the base constructor, which keeps it as `BaseAS`; the
        /// `MmAppService` property depends on that instance being an `MMAppService`.
        /// </summary>
        public MMController()
            : base(new MMAppService())
        {
        }

        /// <summary>
        /// Casts the base service back to its concrete type so members that only `MMAppService` has
        /// can be called; the cast throws if `BaseAS` were ever a different service type.
        /// </summary>
        protected MMAppService MmAppService
        {
            get
            {
                return (MMAppService)BaseAS;
            }
        }


        /// <summary>
        /// 补全价格信息
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        protected override List<MMDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one detail row per item number with only `item_no` set, in input order; a
            // repeated item number gives a repeated row, and an empty list gives an empty result.
            var retDTO = new List<MMDetailDTO>();
            itemNos.ForEach(p => { retDTO.Add(new MMDetailDTO { item_no = p }); });
            // `CompletePriceInfo` fills the price fields of the rows in `retDTO`, so the same list
            // is returned afterwards with prices filled in.
            MmAppService.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }



        /// <summary>
        /// Maps the client's sort column name to a key selector; an empty or unknown name returns
        /// null, and the `asc` out value is still set.
        /// </summary>
        protected override Expression<Func<MMOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<MMOrderDTO, object>> orderby = null;

            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact string "asc" gives ascending; "desc", "ASC" or a missing value all
            // give descending.
            asc = order == "asc";

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderby = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-type members are wrapped in an anonymous object instead of being
                        // returned as `object`, which would need a boxing conversion that LINQ to
                        // Entities may refuse to translate; string members need no conversion.
                        orderby = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderby = e => e.branch_name;
                        break;
                    case "order_man":
                        orderby = e => e.order_man;
                        break;
                    case "oper_date":
                        orderby = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderby = e => new { e.sheet_amt };
                        break;
                }
            }

            return orderby;
        }



        /// <summary>
        /// 单头查询条件,当继承的Controller想要在OnList中增加查询条件时,继承这个方法即可
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base filters and appends the ones below, so anything the base adds
            // still applies.
            var result = base.CreateWhereExpression(data);

            // Always added, so this listing only returns sheets whose `trans_no` is "MM", whatever
            // the client sends.
            result.Add(m => m.trans_no == "MM");

            if (data["order_man"] != null)
            {
                // The value is copied into a local before the lambda captures it; an empty string
                // adds no filter.
                var order_man = data["order_man"].ToObject<string>();
                if (!string.IsNullOrEmpty(order_man))
                {
                    result.Add(m => m.order_man == order_man);
                }
            }
            if (data["sheetAmt"] != null)
            {
                // The amount comes in as text; non-numeric text, zero or a negative number adds no
                // filter. For example "100" keeps only sheets with a non-null `sheet_amt` above
                // 100, so exactly 100 is excluded.
                var temp = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm;
                if (decimal.TryParse(temp, out sheetAmtm) == true)
                {
                    if (sheetAmtm > 0)
                    {
                        result.Add(e => (e.sheet_amt != null && e.sheet_amt > sheetAmtm));
                    }
                }
            }
            return result;
        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Supplies "MMGrid" as the grid identifier when the caller gives none; a `gridFlag`
            // sent by the caller is kept unchanged.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "MMGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 过滤导出列
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            // `DataColumnCollection.Remove` throws when the column is absent, hence the `Contains`
            // check. The column is dropped before the base filtering runs.
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            base.FilterExportCols(data, sheetNo, dt);
        }



        /// <summary>
        /// 加载SheetNo列表
        /// 1.2010 只加载未完成的分货单
        /// 2.2010 只加载当前用户已授权的分店、仓位条件下完成的分货单
        /// 按照单号，自提供应商输入条件进行查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<Object> QuerySheetNoList([FromBody] JObject data)
        {
            // Returns a page of sheet numbers for a picker; `rows` and `page` must be present,
            // although a JSON null in them still comes through as a null `int?`.
            var result = new GridResponseDTO<Object>();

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

                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var sheetType = data["sheetType"] == null ? "" : data["sheetType"].ToObject<string>();
                // Hyphens are stripped only when the text starts with "SS", so "SS-001-2" becomes
                // "SS0012". Other queries keep their hyphens.
                if (query.IndexOf("SS") == 0)
                {
                    query = query.Replace("-", "");
                }

                // Stays false unless `allStatus` is present and converts to true.
                var allStatus = false;
                if (data["allStatus"] != null)
                {
                    if (data["allStatus"].ToObject<bool>())
                    {
                        allStatus = true;
                    }
                }

                var supplyNo = "";
                if (data["supplyNo"] != null)
                {
                    supplyNo = data["supplyNo"].ToObject<string>();
                }

                // These conditions are used only by the non-"WO" branch below. The "WO" branch
                // passes the trimmed query and branch directly instead.
                var exps = new List<Expression<Func<t_wm_sheet_master, bool>>>();

                //权限部分条件
                exps.Add(CreateGrantBranchForVoucher());

                //基于上述条件，输入查询内容按照模糊查询
                if (!string.IsNullOrEmpty(query))
                {
                    exps.Add(t => t.sheet_no.Contains(query));
                }


                //非分销中心客户登录
                if (!IsAreaLogin)
                {
                    // Outside an area login, the sheet's trimmed `branch_no` must start with the
                    // trimmed current branch number; current "01" matches "01" and "0102" but not
                    // "101".
                    exps.Add(t => t.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()));
                }

                // Keeps sheets whose `valid_date` is later than this moment one day ago, so a
                // sheet that expired 12 hours ago still appears but one that expired 30 hours ago
                // does not.
                var validDate = DateTime.Now.AddDays(-1);
                exps.Add(t => t.valid_date > validDate);


                if (!allStatus)
                {
                    // Without `allStatus`, only order statuses "0" and "1" are listed.
                    exps.Add(t => t.order_status == "0" || t.order_status == "1");
                }



                if (!string.IsNullOrEmpty(supplyNo))
                {
                    exps.Add(t => t.supcust_no == supplyNo);
                }

                int total = 0;

                //外部调用的时候传过来的服务名称不是所有的都一样(不支持3.0原因) 所以这里服务名称的代码写死了
                if (sheetType == "WO")
                {
                    // This path ignores `exps`, so the grant, supplier, validity and status
                    // conditions do not apply to it; `total` comes back through `ref`.
                    var rows1 = MmAppService.QuerySheetNoListForWO("SS", CurrentBranchTradeType, query.Trim(),
                        CurrentBranchNo.Trim(), page, rows, ref total);
                    // A null or empty result leaves `rows` empty, but `total` from the service is
                    // still reported.
                    if (rows1 != null && rows1.Count > 0)
                    {
                        result.rows.AddRange(rows1);
                    }
                }
                else
                {
                    var rows1 = MmAppService.QuerySheetNoList("SS", CurrentBranchTradeType, exps, page, rows, out total);
                    if (rows1 != null && rows1.Count > 0)
                    {
                        result.rows.AddRange(rows1);
                    }
                }

                // `total` is the count reported by the service for the whole query, not the size
                // of this page.
                result.total = total;

                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed `ToObject` conversion of a malformed field,
                // becomes a failed response carrying the exception message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 导入订单子单--压线品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<MMDetailDTO> ImportVoucherOrderDetails([FromBody]JObject data)
        {
            // Loads the detail lines of a referenced voucher so they can be imported into the
            // sheet being edited; `voucherNo` is required.
            var result = new QueryListResponseDTO<MMDetailDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["voucherNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "voucherNo");
                    return result;
                }

                var branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }

                var voucherNo = data["voucherNo"].ToObject<string>();
                // `sheetType` is not checked above; if it is absent, the indexer yields null and
                // this line throws, which the catch turns into a failed response.
                var sheetType = data["sheetType"].ToObject<string>();
                int total;
                var data1 = new List<MMDetailDTO>();

                // With no `branchNo`, the overload without a branch is used; otherwise the
                // branch-scoped overload is called. Both pass null for the two nullable arguments
                // before `total`.
                if (string.IsNullOrEmpty(branchNo))
                {
                    data1 = MmAppService.ImportVoucherOrderDetails(voucherNo, sheetType, null, null, out total);
                }
                else
                {
                    data1 = MmAppService.ImportVoucherOrderDetails(voucherNo, sheetType, branchNo, null, null, out total);
                }


                if (data1.Count > 0)
                {
                    result.data.AddRange(data1);
                }

                // `total` from the service is not copied into the response; only the rows are
                // returned.
                return result;

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 添加初始化要读取的配置
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Base settings are added first. `JObject.Add` throws if a property name already
            // exists, so none of these keys may already have been added by the base.
            base.BuildSubOrderSystemSetting(setting);

            setting.Add(new JProperty("promptPriceBelowCost", MmAppService.PromptPriceBelowCost));
            setting.Add(new JProperty("payValidDay", MmAppService.PayValidDay));

            setting.Add(new JProperty("autoCalcPrice", MmAppService.AutoCalcPrice));
            var auditBaseSetAppService = new AuditBaseSetAppService();
            //审核是否只能单据发起人审核
            setting.Add(new JProperty("isOpenAuditGrant", auditBaseSetAppService.GetAuGrantBySheetId("MM")));
        }
        /// <summary>
        ///  供应商冻结资金判断
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<bool> IsNotForzenMoney([FromBody]JObject data)
        {
            // Both `supcust_no` and `isSupply` are required. A null body or an `isSupply` that
            // cannot convert to bool throws, and the catch reports failure with `data` false.
            var result = new QueryOneResponseDTO<bool>();
            try
            {
                if (data["supcust_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "supcust_no");
                    return result;
                }
                //供应商
                if (data["isSupply"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "isSupply");
                    return result;
                }
                var supcust_no = data["supcust_no"].ToObject<string>();
                var isSupply = data["isSupply"].ToObject<bool>();
                result.success = true;
                result.data = MmAppService.isNotFrozenMoney(supcust_no, isSupply);
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                result.data = false;
                return result;
            }
        }

        /// <summary>
        /// 扫描插入一条
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryOneResponseDTO<MMDetailDTO> ScanInsert([FromBody] JObject data)
        {
            // `branchNo` is required before the base scan logic runs; the base result then
            // replaces the local one entirely.
            var result = new QueryOneResponseDTO<MMDetailDTO>();

            try
            {
                if (data["branchNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branchNo");
                    return result;
                }

                result = base.ScanInsert(data);

                //启用铺货时预售需求
                if (MmAppService.SODisplayPresale && result.data != null)
                {
                    var branchNo = data["branchNo"].ToObject<string>();

                    var items = new List<string>();
                    var itemNo = result.data.item_no;
                    items.Add(itemNo);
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



        /// <summary>
        /// 单据子项查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<MMDetailDTO> QueryDetails([FromBody]JObject data)
        {
            // Returns one page of a sheet's detail lines plus footer totals; `sheetNo`, `rows` and
            // `page` must be present.
            var result = new GridResponseDTO<MMDetailDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["sheetNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheetNo");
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

                var branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }

                var sheetNo = data["sheetNo"].ToObject<string>();
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // With `loadAll`, page and rows are cleared so the service returns every line, and
                // `total` is then taken from the row count.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                //加载所有行时不分页
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                //排序
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;
                var asc = true;
                // Descending applies only when a sort column is given and `order` is exactly
                // "desc"; otherwise ascending.
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    asc = false;
                }

                int total = 0;

                var rows1 = new List<MMDetailDTO>();

                // Without a branch, the base sheet service reads the details; with one, the
                // `MMAppService` overload is used and receives the branch.
                if (string.IsNullOrEmpty(branchNo))
                {
                    rows1 = _sheetAS.GetDetails(sheetNo, page, rows, sort, asc, out total);
                }
                else
                {
                    rows1 = MmAppService.GetDetails(sheetNo, branchNo, page, rows, sort, asc, out total);
                }

                if (loadAll)
                {
                    total = rows1.Count;
                }

                if (rows1.Count > 0)
                {
                    result.rows.AddRange(rows1);
                }

                result.total = total;

                // The footer is built from the rows returned by this call, which are only the
                // current page unless `loadAll` was set.
                var footer = _sheetAS.GetFooterDTO(rows1);
                result.footer.AddRange(footer);

                return result;

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }


        //新增配送单 配送差异
        [HttpPost]
        public GridResponseDTO<MMDetailDTO> GetDeliveryDetails([FromBody]JObject data)
        {
            // Lists detail lines for a delivery, found by staff, date, stock and area.
            // `deliveryStaffId` and `deliveryDate` are checked here.
            var result = new GridResponseDTO<MMDetailDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["deliveryStaffId"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "deliverystaffId");
                    return result;
                }

                if (data["deliveryDate"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "deliveryDate");
                    return result;
                }

                var branchNo = string.Empty;
                // Falls back to the logged-in operator's branch when the body has no `branchNo`.
                branchNo = data["branchNo"] != null ? data["branchNo"].ToObject<string>() : CurrentBranchNo;


                var rows1 = new List<MMDetailDTO>();

                var branchNoList = new List<string>();
                branchNoList.Add(branchNo);

                // `stockNo` and `areaId` are not checked; if either is missing, its `ToObject`
                // call throws and the request fails through the catch. `deliveryDate` must convert
                // to `DateTime`.
                rows1 = MmAppService.GetDeliveryDetails(data["stockNo"].ToObject<string>(),
                data["deliveryStaffId"].ToObject<string>(), data["deliveryDate"].ToObject<DateTime>(),
                data["areaId"].ToObject<string>(), CurrentOperId, branchNo);


                int total = 0;
                // No paging is applied, so `total` is simply the number of lines returned, and the
                // footer covers all of them.
                total = rows1.Count;

                if (rows1.Count > 0)
                {
                    result.rows.AddRange(rows1);
                }

                result.total = total;

                var footer = _sheetAS.GetFooterDTO(rows1);
                result.footer.AddRange(footer);

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

    }
}
