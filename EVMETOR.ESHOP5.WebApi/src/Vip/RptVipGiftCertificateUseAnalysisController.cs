/*
 * Report controller for gift certificate use analysis. It adds IsQueryByProc = true to each query,
 * print, export and sum request before passing it to the base handler. Only Query is gated by
 * ValueAddedActionFilter with key vafunc_19. A separate action looks up coupon types: it validates
 * the request, maps it to a query string, a page and a row count, and calls
 * GetSystemGeneratesNumberOfCouponTypes on this controller's app service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;

using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Common;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 礼券使用分析
    /// </summary>	
    public class RptVipGiftCertificateUseAnalysisController : BaseReportController<RptVipGiftCertificateUseAnalysisDTO>
    {
        /// <summary>
        /// Resolves BaseAS as this controller's app service with an as cast. QueryCouponTypes calls
        /// through it, and a type mismatch gives null.
        /// </summary>
        public RptVipGiftCertificateUseAnalysisAppService CurrentAppService { get { return BaseAS as RptVipGiftCertificateUseAnalysisAppService; } }
        public RptVipGiftCertificateUseAnalysisController()
            : base(new RptVipGiftCertificateUseAnalysisAppService())
        {

        }
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipGiftCertificateUseAnalysisDTO> Query(JObject data)
        {
            // Adding IsQueryByProc throws ArgumentException if the request already has that
            // property. The same holds for the other three overrides below.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipGiftCertificateUseAnalysisDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsQueryByProc", true));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Export(data);
        }
        /// <summary>
        /// 创建报表求和
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsQueryByProc", true));
            return base.CreateReportSum(data);
        }

        [System.Web.Http.HttpPost]
        public GridResponseDTO<CouponTypeDTO> QueryCouponTypes([FromBody]JObject data)
        {
            var AS = new CouponTypeAppService();
            GridResponseDTO<CouponTypeDTO> response = new GridResponseDTO<CouponTypeDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // rows and page are required even when loadAll is true, because these checks run
                // before loadAll is read.
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when absent. When true, it nulls page and rows so the
                // service is asked for the full list: {rows: 20, page: 3, loadAll: true} is sent
                // as page null and rows null.
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                var items = CurrentAppService.GetSystemGeneratesNumberOfCouponTypes(query, page, rows, out total);
                // With loadAll, the out total is replaced by the number of returned items, so 57
                // items gives a total of 57. Otherwise total is whatever the service reported.
                if (loadAll)
                {
                    total = items.Count;
                }
                // An empty result adds no rows but still returns the total.
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = total;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }

        }
    }
}
