/*
 * Exposes an online prize report over HTTP POST. The inherited report actions run through a
 * RptOnlinePrizeAppService, and savePrize hands a shop id and an order number to that same
 * service. QueryPrintData is overridden to fetch every matching row for printing. Both actions
 * catch any exception and report failure through the success and message fields of the response,
 * so the caller never receives a thrown error.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using System;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;
    using EVMETOR.ESHOP5.Common;

    public class RptOnlinePrizeController : BaseReportController<RptOnlinePrizeDTO>
    {
        public RptOnlinePrizeController()
            : base(new RptOnlinePrizeAppService())
        {
        }
        /// <summary>
        /// 发放奖金
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public SaveResponseDTO<bool> savePrize([System.Web.Http.FromBodyAttribute]JObject data) {
            // Every exit returns this one response. It goes back as constructed only when all
            // checks pass and the service returns true.
            var resp = new SaveResponseDTO<bool>();
            try {
                if (null == data) {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                // The JObject indexer yields null only for a missing key. An explicit JSON null
                // passes this check and becomes a null string at the ToObject call below.
                if (null == data["order_no"]) {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "order_no");
                    return resp;
                }

                if (null == data["shop_id"]) {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "shop_id");
                    return resp;
                }

                var orderNo = data["order_no"].ToObject<string>();
                var shopId = data["shop_id"].ToObject<string>();

                // The cast relies on the service handed to base in the constructor. If ReportAS
                // held another type, the call would throw and end in the catch block.
                var result = (ReportAS as RptOnlinePrizeAppService).savePrize(
                    shopId, orderNo
                    );

                // A false result from the service becomes a fixed failure message instead of a
                // success.
                if (false == result)
                {
                    resp.success = false;
                    resp.message = "操作失败,请刷新页面后重试";
                    return resp;
                }

                return resp;
            }
            catch (Exception ex) {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }

        [System.Web.Http.HttpPost]
        public override QueryListResponseDTO<RptOnlinePrizeDTO> QueryPrintData([System.Web.Http.FromBodyAttribute]JObject data)
        {
            var resp = new QueryListResponseDTO<RptOnlinePrizeDTO>();
            try
            {
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                // gridFlag is only checked for presence here. It reaches the service inside ddata
                // along with every other property of the body.
                if (data["gridFlag"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "gridFlag");
                    return resp;
                }

                var ddata = CreateDic(data);
                string sort = data["sort"] != null ? data["sort"].ToObject<string>()
                   : null;
                string order = data["order"] != null ? data["order"].ToObject<string>()
                    : null;
                // The sort is descending only when a sort column is given and order is exactly
                // "desc". For example, sort "amount" with order "DESC" still sorts ascending, and
                // order "desc" with no sort column is ignored.
                bool asc = true;
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    asc = false;
                }

                DateTime? systemDate = null;

                // The first two arguments are passed as null, and systemDate is always null here.
                var data2 = this.ReportAS.Query(null, null, sort,
                    asc, ddata, this.CurrentOperId, this.CurrentBranchNo, 
                    this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, systemDate);
                // An empty result counts as a failure, so the caller gets the NotDataPrintAlert
                // message rather than an empty print list.
                if (data2.Count > 0)
                {
                    resp.data.AddRange(data2);
                }
                else
                {
                    resp.success = false;
                    resp.message = Message.NotDataPrintAlert;
                    return resp;
                }
                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }
    }
}
