/*
 * Serves the historical stock report through BaseReportController and adds a POST action. That
 * action checks a JSON body, then forwards its dates and optional item and branch filters to
 * RptHistoricalStockAppService.FixJXCData. BuildSystemSetting tells clients whether database
 * configuration enables that action.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptHistoricalStockController : BaseReportController<RptHistoricalStockDTO>
    {
        public RptHistoricalStockController()
            : base(new RptHistoricalStockAppService())
        {

        }

        /// <summary>
        /// 修复进销存数据
        /// </summary>
        [HttpPost()]
        public ResultResponse<int> FixJXCData(Newtonsoft.Json.Linq.JObject data)
        {
            ResultResponse<int> res = new ResultResponse<int>();

            // Required values are checked in order, and the first one missing returns an error
            // built from Message.ArgNull before any service call is made.
            if (data == null)
            {
                return res.SetError(string.Format(Message.ArgNull, "data"));
            }

            if (data["beginDate"] == null)
            {
                return res.SetError(string.Format(Message.ArgNull, "beginDate"));
            }
            if (data["endDate"] == null)
            {
                return res.SetError(string.Format(Message.ArgNull, "endDate"));
            }
            string beginDate = data["beginDate"].ToObject<string>();
            string endDate = data["endDate"].ToObject<string>();
            var branch_no = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>();
            var item_no = data["item_no"] == null ? "" : data["item_no"].ToObject<string>();

            try
            {
                // item_no goes in third and branch_no fourth, the reverse of the order they are
                // read above; an absent filter arrives as an empty string. If the as-cast fails it
                // gives null, and the resulting exception is caught below.
                res = (ReportAS as RptHistoricalStockAppService).FixJXCData(beginDate, endDate, item_no, branch_no);
            }
            catch (Exception ex)
            {
                res.SetError(ex.Message);
                return res;
            }
            return res;
        }



        /// <summary>
        /// 添加系统设置字段:是否可以修复进销存
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(Newtonsoft.Json.Linq.JObject setting)
        {
            // The flag is true only for the exact string "1". An unset value defaults to "0" and
            // gives false, and a value such as "true" also gives false.
            setting.Add(new Newtonsoft.Json.Linq.JProperty("canFixJxcData", ConfigManager.GetDBConfig<string>("canFixJxcData", "0") == "1"));
        }
    }
}
