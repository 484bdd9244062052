/*
 * Exposes wholesale and customer-sales report endpoints as Web API controllers, each deriving from
 * BaseReportController with its report DTO type and handing a new app service instance to the base
 * constructor, so the shared report behaviour lives in the base class. The expired-order and
 * stop-order controllers each add a POST QuerySheetNoList endpoint. That endpoint reaches its
 * concrete service through RptAS, which casts the base BaseAS back to the type passed in the
 * constructor; changing one without the other makes the cast throw at request time. Both endpoints
 * check the JSON body for page and rows, normalise the keyword and call the service with the
 * current branch context. Failures come back inside the GridResponseDTO as success false plus a
 * message, not as thrown exceptions.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryAreaSummaryController : BaseReportController<RptCustSaleQueryAreaSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryAreaSummaryController
        /// </summary>
        public RptCustSaleQueryAreaSummaryController() : base(new RptCustSaleQueryAreaSummaryAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryCusBigClsController : BaseReportController<RptCustSaleQueryCusClsDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryCusBigClsController
        /// </summary>
        public RptCustSaleQueryCusBigClsController() : base(new RptCustSaleQueryCusBigClsAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryCusBrandController : BaseReportController<RptCustSaleQueryCusBrandDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryCusBrandController
        /// </summary>
        public RptCustSaleQueryCusBrandController() : base(new RptCustSaleQueryCusBrandAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryCusClsController : BaseReportController<RptCustSaleQueryCusClsDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryCusClsController
        /// </summary>
        public RptCustSaleQueryCusClsController() : base(new RptCustSaleQueryCusClsAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryCusItemController : BaseReportController<RptCustSaleQueryCusItemDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryCusItemController
        /// </summary>
        public RptCustSaleQueryCusItemController() : base(new RptCustSaleQueryCusItemAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryCusOperController : BaseReportController<RptCustSaleQueryCusOperDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryCusOperController
        /// </summary>
        public RptCustSaleQueryCusOperController() : base(new RptCustSaleQueryCusOperAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryCusSummaryController : BaseReportController<RptCustSaleQueryCusSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryCusSummaryController
        /// </summary>
        public RptCustSaleQueryCusSummaryController() : base(new RptCustSaleQueryCusSummaryAppService()) { }
    }

    /// <summary>
    /// 客户进货统计控制器
    /// </summary>
    public class RptCustSaleQueryDetailController : BaseReportController<RptCustSaleQueryDetailDTO>
    {
        /// <summary>
        /// Constructor of RptCustSaleQueryDetailController
        /// </summary>
        public RptCustSaleQueryDetailController() : base(new RptCustSaleQueryDetailAppService()) { }
    }

    /// <summary>
    /// 批发订货统计控制器
    /// </summary>
    public class RptExpiredOrderQueryController : BaseReportController<RptExpiredOrderQueryDTO>
    {
        /// <summary>
        /// Constructor of RptExpiredOrderQueryController
        /// </summary>
        public RptExpiredOrderQueryController() : base(new RptExpiredOrderQueryAppService()) { }

        /// <summary> 
        /// RptAS
        /// </summary> 
        public RptExpiredOrderQueryAppService RptAS { get { return (RptExpiredOrderQueryAppService)this.BaseAS; } }

        /// <summary>
        /// 查看过期销售订单.
        /// </summary>
        /// <param name="data">查询条件，须包含rows和page，可提供query关键词</param>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            // The response object is created before the try block so that the catch handler can
            // fill in and return this same instance when something fails.
            GridResponseDTO<object> res = new GridResponseDTO<object>();

            // Every path through this method, including a caught exception, returns a
            // GridResponseDTO, so callers check res.success and res.message rather than the HTTP
            // status.
            try
            {
                // With [FromBody], an empty request body binds as a null JObject, so this check
                // stops the indexer calls below from throwing a NullReferenceException.
                if (data == null)
                {
                    res.success = false;
                    // Message.ArgNull is a format string, and the missing argument's name is
                    // inserted into it so the caller learns which input was absent.
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }

                // The JObject indexer returns null only when the key is missing; an explicit JSON
                // null comes back as a null-typed token, passes this check and later converts to a
                // null int?.
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "rows");
                    return res;
                }

                // Same missing-key rule as rows: a page key that is present but null gets through,
                // and the service then receives a null page.
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "page");
                    return res;
                }

                // ToObject<int?> accepts JSON numbers and numeric strings such as "20". A value
                // that cannot be converted, such as "abc", throws and ends in the catch below,
                // where the conversion error text becomes the message.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // A missing key or an explicit JSON null both give an empty string here, so the
                // Replace on the next line never runs on null.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>() ?? "";
                // Every hyphen is stripped before searching, so a keyword typed as "SS-0001" is
                // sent as "SS0001".
                query = query.Replace("-", "");

                // totalCount is filled only through the out argument of the service call below.
                int totalCount;
                // The literal "SS", the current branch number and the branch trade type come from
                // the controller context, not from the request body. page and rows are passed as
                // nullable values exactly as parsed, with no range or positivity check here.
                List<object> items = RptAS.QuerySheetNoList("SS", this.CurrentBranchNo, this.CurrentBranchTradeType, query, page, rows, out totalCount, false, null);
                // A null or empty result leaves res.rows untouched, so the caller gets an empty
                // grid while total is still set from the service.
                if (items != null && items.Count > 0)
                {
                    // AddRange appends to the rows collection the DTO already holds rather than
                    // replacing it.
                    res.rows.AddRange(items);
                }

                // total comes from the service's out value, not from items.Count, so it can differ
                // from the number of rows returned in this response.
                res.total = totalCount;
                return res;
            }
            catch (Exception ex)
            {
                // Any exception is flattened to success false with only the exception's Message.
                // The stack trace and exception type are not passed on in the response.
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
    }

    /// <summary>
    /// 钩扣统计控制器
    /// </summary>
    public class RptSaleCommissionsBrandController : BaseReportController<RptSaleCommissionsBrandDTO>
    {
        /// <summary>
        /// Constructor of RptSaleCommissionsBrandController
        /// </summary>
        public RptSaleCommissionsBrandController() : base(new RptSaleCommissionsBrandAppService()) { }
    }

    /// <summary>
    /// 钩扣统计控制器
    /// </summary>
    public class RptSaleCommissionsClsController : BaseReportController<RptSaleCommissionsClsDTO>
    {
        /// <summary>
        /// Constructor of RptSaleCommissionsClsController
        /// </summary>
        public RptSaleCommissionsClsController() : base(new RptSaleCommissionsClsAppService()) { }
    }

    /// <summary>
    /// 钩扣统计控制器
    /// </summary>
    public class RptSaleCommissionsDetailController : BaseReportController<RptSaleCommissionsDetailDTO>
    {
        /// <summary>
        /// Constructor of RptSaleCommissionsDetailController
        /// </summary>
        public RptSaleCommissionsDetailController() : base(new RptSaleCommissionsDetailAppService()) { }
    }

    /// <summary>
    /// 钩扣统计控制器
    /// </summary>
    public class RptSaleCommissionsSummaryController : BaseReportController<RptSaleCommissionsSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptSaleCommissionsSummaryController
        /// </summary>
        public RptSaleCommissionsSummaryController() : base(new RptSaleCommissionsSummaryAppService()) { }
    }

    /// <summary>
    /// 批发商品统计控制器
    /// </summary>
    public class RptSSItemQueryController : BaseReportController<RptSSItemQueryDTO>
    {
        /// <summary>
        /// Constructor of RptSSItemQueryController
        /// </summary>
        public RptSSItemQueryController() : base(new RptSSItemQueryAppService()) { }
    }


    /// <summary>
    /// 批发订货统计控制器
    /// </summary>
    public class RptStopOrderQueryController : BaseReportController<RptStopOrderQueryDTO>
    {
        /// <summary>
        /// Constructor of RptStopOrderQueryController
        /// </summary>
        public RptStopOrderQueryController() : base(new RptStopOrderQueryAppService()) { }

        /// <summary> 
        /// RptAS
        /// </summary> 
        public RptStopOrderQueryAppService RptAS { get { return (RptStopOrderQueryAppService)this.BaseAS; } }

        /// <summary>
        /// 查询指定条件的结案单据.
        /// </summary>
        /// <param name="data">查询条件，须包含rows和page，可提供query关键词</param>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            // Built before the try block, like the expired-order endpoint, so the catch handler
            // returns this same response object.
            GridResponseDTO<object> res = new GridResponseDTO<object>();

            // All outcomes, including errors, are reported through the response body; this method
            // never lets an exception escape to Web API.
            try
            {
                // A missing or empty JSON body binds as null, and this check rejects it before any
                // key lookups.
                if (data == null)
                {
                    res.success = false;
                    // Reports which argument was missing by inserting its name into the shared
                    // Message.ArgNull template.
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }

                // Only a missing rows key is rejected. A rows key set to JSON null passes this
                // check and yields a null int? below.
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "rows");
                    return res;
                }

                // The page key follows the same presence-only check as rows, so its value is not
                // validated here.
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "page");
                    return res;
                }

                // Both numbers are converted with ToObject<int?>. Text that is not numeric throws
                // and is reported through the catch block instead of a validation message.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // Falls back to an empty string when query is absent or null, so Replace is always
                // called on a real string.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>() ?? "";
                // Hyphens are removed so a keyword entered in dashed form matches the same
                // undashed sheet number, as in the expired-order endpoint.
                query = query.Replace("-", "");

                // Receives the service's total count through the out parameter of the call below.
                int totalCount;
                // This uses the same argument list as the expired-order endpoint; the only
                // difference is that RptAS resolves to RptStopOrderQueryAppService, so that
                // service decides which sheets match.
                List<object> items = RptAS.QuerySheetNoList("SS", this.CurrentBranchNo, this.CurrentBranchTradeType, query, page, rows, out totalCount, false, null);
                // An empty or null item list is skipped, so the response still carries the total
                // without any rows.
                if (items != null && items.Count > 0)
                {
                    // Items are appended into the existing rows collection of the response DTO.
                    res.rows.AddRange(items);
                }

                // The count comes from the service's out value and is independent of how many rows
                // this call returned.
                res.total = totalCount;
                return res;
            }
            catch (Exception ex)
            {
                // Conversion errors, service errors and any other exception all end here as
                // success false with the exception's message text.
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
    }

    /// <summary>
    /// 批发商品统计（按品牌）控制器
    /// </summary>
    public class RptWholesaleItemClsQueryBrandSummaryController : BaseReportController<RptWholesaleItemClsQueryBrandSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleItemClsQueryBrandSummaryController
        /// </summary>
        public RptWholesaleItemClsQueryBrandSummaryController() : base(new RptWholesaleItemClsQueryBrandSummaryAppService()) { }
    }

    /// <summary>
    /// 批发退货统计（按生产年度）控制器
    /// </summary>
    public class RptWholesaleItemClsQuerySeasonSummaryController : BaseReportController<RptWholesaleItemClsQuerySeasonSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleItemClsQuerySeasonSummaryController
        /// </summary>
        public RptWholesaleItemClsQuerySeasonSummaryController() : base(new RptWholesaleItemClsQuerySeasonSummaryAppService()) { }
    }

    /// <summary>
    /// 批发退货统计（按二级分类）控制器
    /// </summary>
    public class RptWholesaleItemClsQueryClsSummaryController : BaseReportController<RptWholesaleItemClsQueryClsSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleItemClsQueryClsSummaryController
        /// </summary>
        public RptWholesaleItemClsQueryClsSummaryController() : base(new RptWholesaleItemClsQueryClsSummaryAppService()) { }
    }

    /// <summary>
    /// 批发退货统计（售货单明细）控制器
    /// </summary>
    public class RptWholesaleItemClsQueryDetailController : BaseReportController<RptWholesaleItemClsQueryDetailDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleItemClsQueryDetailController
        /// </summary>
        public RptWholesaleItemClsQueryDetailController() : base(new RptWholesaleItemClsQueryDetailAppService()) { }
    }

    /// <summary>
    /// 批发退货统计（按商品编码）控制器
    /// </summary>
    public class RptWholesaleItemClsQueryItemSummaryController : BaseReportController<RptWholesaleItemClsQueryItemSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleItemClsQueryItemSummaryController
        /// </summary>
        public RptWholesaleItemClsQueryItemSummaryController() : base(new RptWholesaleItemClsQueryItemSummaryAppService()) { }
    }

    /// <summary>
    /// 批发退货统计（按批发单）控制器
    /// </summary>
    public class RptWholesaleItemClsQuerySheetSummaryController : BaseReportController<RptWholesaleItemClsQuerySheetSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleItemClsQuerySheetSummaryController
        /// </summary>
        public RptWholesaleItemClsQuerySheetSummaryController() : base(new RptWholesaleItemClsQuerySheetSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按大类）控制器
    /// </summary>
    public class RptWholesaleProfitBigClsSummaryController : BaseReportController<RptWholesaleProfitClsSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitBigClsSummaryController
        /// </summary>
        public RptWholesaleProfitBigClsSummaryController() : base(new RptWholesaleProfitBigClsSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按门店）控制器
    /// </summary>
    public class RptWholesaleProfitBranchSummaryController : BaseReportController<RptWholesaleProfitBranchSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitBranchSummaryController
        /// </summary>
        public RptWholesaleProfitBranchSummaryController() : base(new RptWholesaleProfitBranchSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按品牌）控制器
    /// </summary>
    public class RptWholesaleProfitBrandSummaryController : BaseReportController<RptWholesaleProfitBrandSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitBrandSummaryController
        /// </summary>
        public RptWholesaleProfitBrandSummaryController() : base(new RptWholesaleProfitBrandSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按客户）控制器
    /// </summary>
    public class RptWholesaleProfitCustSummaryController : BaseReportController<RptWholesaleProfitCustSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitCustSummaryController
        /// </summary>
        public RptWholesaleProfitCustSummaryController() : base(new RptWholesaleProfitCustSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按年度）控制器
    /// </summary>
    public class RptWholesaleProfitSeasonSummaryController : BaseReportController<RptWholesaleProfitSeasonSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitSeasonSummaryController
        /// </summary>
        public RptWholesaleProfitSeasonSummaryController() : base(new RptWholesaleProfitSeasonSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按小类）控制器
    /// </summary>
    public class RptWholesaleProfitClsSummaryController : BaseReportController<RptWholesaleProfitClsSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitClsSummaryController
        /// </summary>
        public RptWholesaleProfitClsSummaryController() : base(new RptWholesaleProfitClsSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按商品编码）控制器
    /// </summary>
    public class RptWholesaleProfitItemSummaryController : BaseReportController<RptWholesaleProfitItemSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitItemSummaryController
        /// </summary>
        public RptWholesaleProfitItemSummaryController() : base(new RptWholesaleProfitItemSummaryAppService()) { }
    }

    /// <summary>
    /// 批发利润统计（按单据）控制器
    /// </summary>
    public class RptWholesaleProfitSheetSummaryController : BaseReportController<RptWholesaleProfitSheetSummaryDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleProfitSheetSummaryController
        /// </summary>
        public RptWholesaleProfitSheetSummaryController() : base(new RptWholesaleProfitSheetSummaryAppService()) { }
    }

    /// <summary>
    /// 批发排行统计（按金额）控制器
    /// </summary>
    public class RptWholesaleRankingByAmtController : BaseReportController<RptWholesaleRankingByAmtDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleRankingByAmtController
        /// </summary>
        public RptWholesaleRankingByAmtController() : base(new RptWholesaleRankingByAmtAppService()) { }
    }

    /// <summary>
    /// 批发排行统计（按数量）控制器
    /// </summary>
    public class RptWholesaleRankingByNumController : BaseReportController<RptWholesaleRankingByNumDTO>
    {
        /// <summary>
        /// Constructor of RptWholesaleRankingByNumController
        /// </summary>
        public RptWholesaleRankingByNumController() : base(new RptWholesaleRankingByNumAppService()) { }
    }
}
