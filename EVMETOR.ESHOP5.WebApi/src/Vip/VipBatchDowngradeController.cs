/*
 * Provides a paged report of members selected for a batch level change and applies a new card type
 * to them. Query fetches one page, stores the card ids of the returned rows in the session and
 * clears that entry when nothing comes back. Upgrade reads that stored list back, so Query has to
 * be called in the same session before Upgrade. Query, Export, CreateReportSum and QueryPrintData
 * each add global context values to the request JSON before the query and filter logic read it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VipBatchDowngradeController : BaseReportController<VipBatchDowngradeDTO>
    {
        public VipBatchDowngradeController()
            : base(new VipBatchDowngradeAppService())
        {
        }

        /// <summary>
        /// Typed view of the base's service, so the batch-specific calls and TradeVersions can be
        /// reached.
        /// </summary>
        public VipBatchDowngradeAppService BatchAS
        {
            get
            {
                return (VipBatchDowngradeAppService)BaseAS;
            }
        }

        /// <summary>
        /// Adds the service's trade versions to the settings the base sends out, under the key
        /// "tradeVersion".
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("tradeVersion", BatchAS.TradeVersions));
        }

        [System.Web.Http.HttpPost]
        public override GridResponseDTO<VipBatchDowngradeDTO> Query([FromBody] JObject data)
        {
            // These context values are added to the request so the filter dictionary and the
            // report sum built from data include them.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));


            GridResponseDTO<VipBatchDowngradeDTO> result = new GridResponseDTO<VipBatchDowngradeDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = String.Format(Message.ArgNull, "data");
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
                if (data["gridFlag"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }

                // rows is the page size and page is 1-based, as the start formula below shows.
                var len = data["rows"].ToObject<int>();
                var pageIndex = data["page"].ToObject<int>();
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;
                var asc = true;
                // Descending order applies only when a sort column is given and order is exactly
                // "desc". Otherwise the sort is ascending.
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    asc = false;
                }

                // When a stored summary exists, it supplies the footer row and the total count,
                // and its time is passed to the query as t.
                var reportSum = GetReportSum(data);
                DateTime? t = null;
                if (reportSum != null)
                {
                    result.footer.Add(reportSum.row);
                    result.total = reportSum.total;
                    t = reportSum.time;
                }

                var where = CreateDic(data);

                // With page=3 and rows=20, start=41 and end=60, so the service returns rows 41
                // through 60.
                var start = (pageIndex - 1) * len + 1;
                var end = start + len - 1;
                var data1 = ReportAS.Query(start, end, sort, asc, where, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, t);
                // The query already returns only the rows of this page's window, so none are
                // skipped here.
                var rows = data1.Take(len).ToList();
                // The trimmed card ids of the rows just returned become the member set that a
                // later Upgrade call acts on.
                var retCards = data1.Select<VipBatchDowngradeDTO, string>(e => { return (e.card_id).Trim(); }).ToList();
                HttpSessionState session = HttpContext.Current.Session;
                // An empty result removes the previous list, so Upgrade cannot act on cards from
                // an earlier query.
                if (retCards.Any())
                {
                    // Session Add replaces any list stored under this key by an earlier query.
                    session.Add("retCards2VipUpgrade", retCards);
                }
                else if (session["retCards2VipUpgrade"] != null)
                {
                    HttpContext.Current.Session.Remove("retCards2VipUpgrade");
                }
                if (rows != null)
                {
                    result.rows = rows;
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
        /// 执行升降级操作
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public GridResponseDTO<string> Upgrade([FromBody] JObject data)
        {
            // Request and session state are checked before any data changes. Each failure returns
            // success=false with a fixed message.
            var result = new GridResponseDTO<string>();

            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            if (data["card_type"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "card_type");
                return result;
            }

            var vipTypeID = data["card_type"] != null ? data["card_type"].ToObject<string>() : null;
            HttpSessionState session = HttpContext.Current.Session;
            if (session["retCards2VipUpgrade"] == null)
            {
                result.success = false;
                result.message = "批量升降级操作失败！";
                return result;
            }

            if (string.IsNullOrEmpty(vipTypeID))
            {
                result.success = false;
                result.message = "批量升降级别未指定！";
                return result;
            }

            // The as-cast gives null if the session entry holds something other than a list of
            // strings, which is also rejected.
            List<string> ret = HttpContext.Current.Session["retCards2VipUpgrade"] as List<string>;
            if (ret == null)
            {
                result.success = false;
                result.message = "请指定需要批量升降级的会员！";
                return result;
            }
            //调用业务层方法执行升降级操作
            var count = BatchAS.BatchUpgrade(vipTypeID, CurrentOperId, ret);
            //操作结果提示
            string msg = string.Empty;
            string vipTypeName = string.Empty;
            // The type lookup is used only to put the level name into the result message. If no
            // type is found, the name stays empty.
            VipTypeDTO vt = new CommonAppService().QueryVipTypeById(vipTypeID, null, false).FirstOrDefault();
            if (vt != null)
            {
                vipTypeName = vt.name;
            }
            
            // With 10 stored cards, a count of 0 is a failure, 10 gives the success message and 7
            // succeeds with the note that some members were already at that level.
            if (count == 0)
            {
                msg = "指定操作的部分会员已是[" + vipTypeName + "]等级，当前操作将忽略这些会员处理！";
                result.success = false;
                result.message = msg;
                return result;
            }
            if (count == ret.Count)
            {
                msg = "批量升降级操作成功！";
            }
            else if (count < ret.Count)
            {
                msg = "指定操作的部分会员已是[" + vipTypeName + "]等级，当前操作将忽略这些会员处理！";
            }

            result.success = true;
            result.message = msg;
            return result;
        }

        /// <summary>
        /// Printing adds only IsVipOnly, unlike Query, Export and CreateReportSum, which also add
        /// sale_flag and sale_id.
        /// </summary>
        public override QueryListResponseDTO<VipBatchDowngradeDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));

            return base.QueryPrintData(data);
        }

        public override ExportResponseDTO Export(JObject data)
        {
            // Export adds the same three context values as Query, so the exported rows follow the
            // same filters.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // The summary is built with the same context values as Query, so the footer and total
            // that Query reads back cover the same rows.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
