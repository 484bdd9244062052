/*
 * Serves the HTTP POST endpoints for sheets whose trans_no is "MD": it lists orders with filters
 * and sorting, looks up sheet numbers for import, imports voucher details, inserts scanned items
 * with stock figures, and pages detail rows with a footer. The class plugs into a generic base
 * controller by overriding hooks such as CreateWhereExpression, CreateOrderByExpression and
 * CompleteItemsValidPriceInfo, which QueryOrders and the base class call. Data work goes to the
 * MDAppService that the base class holds as BaseAS, reached through the MDAS cast. Most endpoints
 * first check for required JSON keys and report a missing key or a caught exception as
 * success=false with a message, rather than throwing. Where loadAll is set, paging is dropped by
 * passing null page and rows, and total becomes the count of rows returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// The generic arguments bind the base controller to the MD DTO types and to the
    /// t_im_sheet_master and t_im_sheet_detail entities, so every inherited endpoint works on those
    /// tables.
    /// </summary>
    public class MDController : BaseFSBusinessController<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Passes a new MDAppService to the base class, which keeps it as BaseAS; the MDAS property
        /// depends on BaseAS holding that type.
        /// </summary>
        public MDController()
            : base(new MDAppService())
        {
        }

        protected MDAppService MDAS
        {
            // The cast throws InvalidCastException if BaseAS ever holds something other than an
            // MDAppService.
            get { return (MDAppService)BaseAS; }
        }


        /// <summary>
        /// Builds one blank detail DTO per item number and lets MDAS.CompletePriceInfo fill in
        /// prices on that same list, so the result keeps the order and count of itemNos, duplicates
        /// included.
        /// </summary>
        protected override List<MDDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo
             , Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<MDDetailDTO> retDTO = new List<MDDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new MDDetailDTO { item_no = p }));
            MDAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the filters that CreateWhereExpressionMD builds and then adds the
            // trans_no "MD" restriction to every query, whatever keys the request carries.
            List<Expression<Func<t_im_sheet_master, bool>>> results = CreateWhereExpressionMD(data); 
            results.Add(e => e.trans_no == "MD");

            // A missing or empty branchNo adds no branch filter. Otherwise only its first four
            // characters are compared, so "00010203" matches d_branch_no "0001".
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    results.Add(e => e.d_branch_no == branchNo.Substring(0, 4));
                }
            }

            // MDStatus is a comma-separated list, so "1,2" matches order_status "1" or "2". A key
            // that is present but empty adds a predicate that is always false, so no rows match.
            // An absent key adds no status filter at all.
            if (data["MDStatus"] != null)
            {
                string MDStatus = data["MDStatus"].ToObject<string>();
                if (!string.IsNullOrEmpty(MDStatus))
                {
                    string[] lstOS = MDStatus.Split(',');
                    results.Add(e => lstOS.Contains(e.order_status));
                }
                else
                {
                    results.Add(e => false);
                }
            }
            return results;
        }


        /// <summary>
        /// Maps the sort key to a member of MDOrderDTO. asc is true only when order is exactly
        /// "asc", so a missing or different value sorts descending. An empty or unknown sort key
        /// returns null, which leaves the ordering up to GetOrders. approved, oper_date and
        /// sheet_amt are wrapped in anonymous objects, so the expression body creates a new object
        /// instead of converting a value type to object.
        /// </summary>
        protected override Expression<Func<MDOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<MDOrderDTO, object>> expression = null;
            string order = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string dir = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = dir == "asc";
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "sheet_no":
                        expression = e => e.sheet_no;
                        break;
                    case "approved":
                        expression = e => new
                        {
                            e.approved
                        };
                        break;
                    case "branch_name":
                        expression = e => e.branch_name;
                        break;
                    case "oper_date":
                        expression = e => new
                        {
                            e.oper_date
                        };
                        break;
                    case "sheet_amt":
                        expression = e => new
                        {
                            e.sheet_amt
                        };
                        break;
                    default:
                        break;
                }
            }
            return expression;
        }

        /// <summary>
        /// 创建对应子订单列表的系统设置
        /// </summary>
        /// <param name="setting">上传的设置</param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
        }


        /// <summary>
        /// Requires the rows and page keys even when loadAll is set. It builds the filters first,
        /// then the sort, and only then runs the query through MDAS.GetOrders.
        /// </summary>
        public override GridResponseDTO<MDOrderDTO> QueryOrders(JObject data)
        {
            GridResponseDTO<MDOrderDTO> result = new GridResponseDTO<MDOrderDTO>();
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
                // ToObject<int?> turns a JSON null into null, so a null page or rows reaches
                // GetOrders the same way loadAll does.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                // CreateWhereExpression is the override above, so the trans_no, branch and status
                // filters all apply here.
                List<Expression<Func<t_im_sheet_master, bool>>> where = CreateWhereExpression(data);

                bool asc;
                Expression<Func<MDOrderDTO, object>> orderby = CreateOrderByExpression(data, out asc);

                int total;
                List<MDOrderDTO> dtos = MDAS.GetOrders(where, page, rows, orderby, asc, out total);
                // With paging off, the total that the service reports is replaced by the number of
                // rows returned.
                if (loadAll)
                {
                    total = dtos.Count;
                }
                // A null or empty result leaves rows empty, but total is still copied into the
                // response.
                if (dtos != null && dtos.Count > 0)
                {
                    result.rows.AddRange(dtos);
                }
                result.total = total;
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
        /// Sets gridFlag to "MDGrid" only when the caller left it out, so a gridFlag the client
        /// sends is kept, and then hands off to the base export.
        /// </summary>
        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            if (data["gridFlag"] == null)
                data.Add("gridFlag", "MDGrid");
            return base.ExportDetail(data);
        }

        /// <summary>
        /// Requires branch, dbranch and itemNos. Both branch values are cut to their first four
        /// characters before MDAS.GetSchemePrice is called, and the current branch number is passed
        /// as its fourth argument.
        /// </summary>
        [HttpPost]
        public QueryListResponseDTO<PriceDTO> QueryItemSchemePrice([FromBody]JObject data)
        {
            QueryListResponseDTO<PriceDTO> result = new QueryListResponseDTO<PriceDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["branch"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branch");
                    return result;
                }
                if (data["dbranch"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "dbranch");
                    return result;
                }
                if (data["itemNos"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "itemNos");
                    return result;
                }
                List<string> itemNos = data["itemNos"].ToObject<List<string>>();
                // A branch value shorter than four characters makes Substring throw, and the catch
                // block reports that as a failure message.
                string dbranchno = data["dbranch"].ToObject<string>().Substring(0, 4);
                string branchno = data["branch"].ToObject<string>().Substring(0, 4);
                string opr_id = this.CurrentBranchNo;
                result.data = MDAS.GetSchemePrice(itemNos, dbranchno, branchno, opr_id);
                // success is set to true here on purpose, once the price lookup has returned.
                result.success = true;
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
        /// Requires rows, page and sheetType, then chooses the lookup by sheetType. "DY" and "PI"
        /// have their own queries, and any other value falls through to the MD query.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            GridResponseDTO<object> result = new GridResponseDTO<object>();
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
                if (data["sheetType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheetType");
                    return result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are removed only when the search text itself starts with "DY" or "PI",
                // whatever the sheetType is. For example, "PI-00-12" becomes "PI0012" before the
                // search.
                if (query.IndexOf("DY") == 0 || query.IndexOf("PI") == 0)
                {
                    query = query.Replace("-", "");
                }
                // The empty fallback never applies, because a missing sheetType has already
                // returned above.
                string sheetType = data["sheetType"] == null ? "" : data["sheetType"].ToObject<string>();
                int total;

                if (sheetType == "DY")
                {
                    // The DY lookup is scoped by the current branch's trade type, its branch
                    // number and the area login state.
                    var dtos = MDAS.QuerySheetNoListForDY(this.CurrentBranchTradeType, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo, query, page, rows, out total);

                    if (dtos != null && dtos.Count > 0)
                    {
                        result.rows.AddRange(dtos);
                    }
                }
                else if (sheetType == "PI")
                {
                    // branch_no is checked only inside the PI case, so DY and other sheet types
                    // can leave it out.
                    if (data["branch_no"] == null)
                    {
                        result.success = false;
                        result.message = string.Format(Message.ArgNull, "branch_no");
                        return result;
                    }
                    string destBranchNo = data["branch_no"].ToObject<string>();
                    // The PI lookup takes both the current branch and the destination branch from
                    // the request.
                    var dtos = MDAS.QuerySheetNoListForPI(this.CurrentBranchNo, destBranchNo, this.IsAreaLogin, this.CurrentAreaNo, query, page, rows, out total);
                    if (dtos != null && dtos.Count > 0)
                    {
                        result.rows.AddRange(dtos);
                    }
                }

                else
                {
                    // The MD lookup passes the fixed type "MD" along with the current branch and
                    // trade type. The argument order differs from the DY call.
                    var dtos = MDAS.QuerySheetNoListForMD("MD", CurrentBranchNo, this.CurrentBranchTradeType, query, page, rows, out total);
                    if (dtos != null && dtos.Count > 0)
                    {
                        result.rows.AddRange(dtos);
                    }
                }
                // total is set through the out parameter of whichever branch ran.
                result.total = total;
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
        /// voucherNo and sheetType are required, and branchNo is optional. An absent or empty
        /// branchNo selects the overload without a branch argument, while a non-empty one selects
        /// the overload that takes it.
        /// </summary>
        [HttpPost]
        public override QueryListResponseDTO<MDDetailDTO> ImportVoucherOrderDetails([FromBody]JObject data)
        {
            QueryListResponseDTO<MDDetailDTO> result = new QueryListResponseDTO<MDDetailDTO>();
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
                if (data["sheetType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheetType");
                    return result;
                }
                string voucherNo = data["voucherNo"].ToObject<string>();
                string sheetType = data["sheetType"].ToObject<string>();
                string branchno = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchno = data["branchNo"].ToObject<string>();
                }

                int total;
                List<MDDetailDTO> dtos = new List<MDDetailDTO>();
                if (string.IsNullOrEmpty(branchno))
                {
                    dtos = MDAS.ImportVoucherOrderDetails(voucherNo, sheetType, null, null, out total);//不带上配送中心
                }
                else
                {
                    dtos = MDAS.ImportVoucherOrderDetails(voucherNo, sheetType, branchno, null, null, out total);//带上配送中心
                }

                // Only the data list is filled. The total from the service is not put into this
                // response.
                if (dtos.Count() > 0)
                {
                    result.data.AddRange(dtos);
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
        /// dBranchNo must be present before the base insert runs. Stock is looked up only when one
        /// of the two display flags on a new DYAppService is on, and only when the base insert
        /// returned an item.
        /// </summary>
        [HttpPost]
        public override QueryOneResponseDTO<MDDetailDTO> ScanInsert([FromBody]JObject data)
        {
            QueryOneResponseDTO<MDDetailDTO> result = new QueryOneResponseDTO<MDDetailDTO>();
            try
            {
                if (data["dBranchNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "dBranchNo");
                    return result;
                }
                // The whole result is replaced by the base response, so its success flag and
                // message pass through unchanged.
                result = base.ScanInsert(data);
                var bllDY = new DYAppService();
                if (bllDY.CurStockDisplay || bllDY.TargetStockDisplay)//当前、目标库存有一个显示  才查库存
                {
                    if (result.data != null)
                    {
                        // Both branch numbers are cut to four characters. The source branch is
                        // passed first and the destination second to QueryStock.
                        string destBranchNo = data["dBranchNo"].ToObject<string>().Substring(0, 4);
                        string itemNoNew = result.data.item_no;
                        string newBranchNo = data["branchNo"].ToObject<string>().Substring(0, 4);
                        List<string> itemNos = new List<string>();
                        itemNos.Add(itemNoNew);
                        var lstStock = bllDY.QueryStock(newBranchNo, destBranchNo, itemNos);//查询条码库存
                        // Only one item number is queried, so the quantities are read from the
                        // first entry of the stock list.
                        result.data.my_stock = lstStock[0].stock_qty;
                        result.data.other_stock = lstStock[0].other_stock_qty;
                    }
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
        /// Requires sheetNo, rows, page and gridPattern, while branchNo is optional. The rows come
        /// back reshaped for the requested grid pattern, and a summary footer is added.
        /// </summary>
        [HttpPost]
        public override GridResponseDTO<MDDetailDTO> QueryDetails([FromBody]JObject data)
        {
            GridResponseDTO<MDDetailDTO> result = new GridResponseDTO<MDDetailDTO>();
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
                if (data["gridPattern"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridPattern");
                    return result;
                }
                string branchno = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchno = data["branchNo"].ToObject<string>();
                }

                string strPt = data["gridPattern"].ToObject<string>();
                GridPattern pattern;
                // Enum.TryParse is case-sensitive on names and also accepts numeric strings, so
                // "1" parses as well. Any text that cannot be parsed returns the invalid-pattern
                // message.
                if (!Enum.TryParse(strPt, out pattern))
                {
                    result.success = false;
                    result.message = string.Format("gridPattern类型无效！");
                    return result;
                }

                string sheetNo = data["sheetNo"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                int total = 0;
                List<MDDetailDTO> dtos = new List<MDDetailDTO>();
                // Without a branch, details come from the base sheet service _sheetAS. With a
                // branch, they come from MDAS.GetDetails, filtered by that branch. Either list is
                // converted by CovertDetailDTOsForGridPattern for the chosen pattern.
                if (string.IsNullOrEmpty(branchno))
                {
                    dtos = CovertDetailDTOsForGridPattern(_sheetAS.GetDetails(sheetNo, page, rows, null, true, out total), pattern: pattern);
                }
                else
                {
                    dtos = CovertDetailDTOsForGridPattern(MDAS.GetDetails(sheetNo, branchno, page, rows, out total), pattern: pattern);
                }

                // As in QueryOrders, loading everything makes total equal to the number of rows
                // returned.
                if (loadAll)
                {
                    total = dtos.Count;
                }
                if (dtos.Count() > 0)
                {
                    result.rows.AddRange(dtos);
                }
                result.total = total;
                //汇总
                List<MDDetailDTO> collection = _sheetAS.GetFooterDTO(dtos);
                result.footer.AddRange(collection);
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
