/*
 * Serves one VIP report through BaseReportController, adding IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar to each request before the base query, print, export and summary calls. It
 * also exposes a POST lookup of sheet numbers. That lookup checks the paging input, puts the same
 * sale settings into a dictionary and calls the app service directly through JCAS, reporting
 * errors in the response's success and message fields.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptJCQueryRemainProjectController : BaseReportController<RptJCQueryRemainProjectDTO>
    {
        /// <summary>
        /// JCAS casts BaseAS to RptJCQueryRemainProjectAppService, so the service passed here has
        /// to be of that type.
        /// </summary>
        public RptJCQueryRemainProjectController()
            : base(new RptJCQueryRemainProjectAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptJCQueryRemainProjectDTO> Query(JObject data)
        {
            // If the body already has one of these keys, JObject.Add throws and the base call is
            // skipped.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptJCQueryRemainProjectDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }

        /// <summary>
        /// Gives a typed view of BaseAS; the cast throws InvalidCastException if BaseAS holds any
        /// other service type.
        /// </summary>
        protected RptJCQueryRemainProjectAppService JCAS
        {
            get { return (RptJCQueryRemainProjectAppService)this.BaseAS; }
        }

        /// <summary>
        /// 查询单据号
        /// </summary>
        [HttpPost]
        public GridResponseDTO<Object> QuerySheetNoList([FromBody]JObject data)
        {
            // Rejects a missing body, rows or page, normalises the search text, then fills rows
            // and total from the service's results and its out count.
            var dto = new GridResponseDTO<Object>();
            try
            {
                // Each guard returns at once with Message.ArgNull formatted with the missing name,
                // and the service is never called.
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }

                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }

                // A value that cannot be converted to int, such as "abc", makes ToObject throw,
                // and the catch turns that into a failed response.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // All hyphens are removed before the search, so "AB-12-3" is sent as "AB123".
                query = query.Replace("-", "");
                int count;

                // These settings go into a separate dictionary rather than into data, and a null
                // Sale_id is sent as an empty string.
                var dic = new Dictionary<string, JToken>();
                dic.Add("sale_flag", JToken.FromObject(GlobalContext.Gvar.Sale_flag));
                dic.Add("sale_id", JToken.FromObject(GlobalContext.Gvar.Sale_id ?? ""));
                var list = JCAS.QuerySheetNoList(CurrentOperId, CurrentBranchTradeType, CurrentBranchNo,
                    IsAreaLogin, CurrentAreaNo, query, page, rows, dic, out count);
                // Rows are only appended when the service returned items, while total is set from
                // count in either case.
                if (null != list && list.Count > 0)
                {
                    dto.rows.AddRange(list);
                }
                dto.total = count;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
    }
}
