using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Salesperson commission report by brand. The sum row totals sales, dpfm_amt and profit.
    /// </summary>
    public class RptSaleCommissionsBrandAppService : BaseReportAppService<RptSaleCommissionsBrandDTO>
    {
        protected override string GetSumSqlString()
        {
            return @"SUM(sum_money) AS sum_money,SUM(dpfm_amt) AS dpfm_amt,
                     SUM(profit_amt) AS profit_amt";
        }

        /// <summary>
        /// The default sort is by salesperson code ascending, so each person's brand rows stay
        /// together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return @"order_man asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var pars = new List<SqlParameter>();


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begintDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null) begintDate = (DateTime)dt;
                pars.Add(new SqlParameter("@beginDate", begintDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endsDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later uses the caller's time as the cut-off when one
                    // is given. Otherwise the whole end day is included up to 23:59:59.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        endsDate = (DateTime)time;
                    else
                        endsDate = ((DateTime)endDate).AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
                    
                pars.Add(new SqlParameter("@endDate", endsDate));
            }

            if (conditions.ContainsKey("operId") && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // operId is bound as a prefix with a trailing %, so the query has to compare it
                // with LIKE.
                pars.Add(new SqlParameter("@operId", conditions["operId"].ToObject<string>().Trim() + "%"));
            }
           
            return pars;
        }
    }
    public class RptSaleCommissionsBrandDTO : BaseReportDTO
    {
        public string order_man { set; get; }
        public string oper_name { set; get; }
        public string item_brand { set; get; }
        public string brand_name { set; get; }
        public decimal? sum_money { set; get; }
        public decimal? dpfm_amt { set; get; }
        public decimal? profit_amt { set; get; }
    }
}
