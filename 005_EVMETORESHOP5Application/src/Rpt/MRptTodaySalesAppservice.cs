using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Domain.Core.Repository;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MRptTodaySalesAppservice : BasePhoneReportAppService<MRptTodaySalesDTO>
    {
        /// <summary>
        /// Builds a one-day window [date, date+1) as yyyy-MM-dd strings, defaulting to today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? date = DateTime.Now;
            List<SqlParameter> listParams = new List<SqlParameter>();
            //日期
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // A caller-supplied date is honoured only while setting todaysale_show_timesearch
                // is "0"; otherwise today is used.
                if (this._sysSetSrv.GetSystemValByVarId("todaysale_show_timesearch", "0") == "0")
                {
                    // Input that isn't a date throws here; an explicit null would leave date
                    // without a value and fail at .Value below.
                    date = conditions["date"].ToObject<DateTime?>();
                }
            }

            listParams.Add(new SqlParameter("@begin_date", date.Value.ToString("yyyy-MM-dd")) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            // The end is the next day, for example 2024-05-31 gives 2024-06-01 across the month
            // boundary.
            listParams.Add(new SqlParameter("@end_date", date.Value.AddDays(1).ToString("yyyy-MM-dd")) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                // Branch and area are always declared, as NULL when absent, so the query text can
                // refer to them unconditionally.
                listParams.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                listParams.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }


            return listParams;
        }

        protected override string GetDefaultSort()
        {
            // Branches are listed by sales amount, highest first.
            return "sale_amt desc";
        }
    }

    public class MRptTodaySalesDTO : BasePhoneReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// 销售金额+创建充值金额+项目充值金额+寄存金额+欠补金额
        /// </summary>
        public decimal? sum_amt
        {
            // Missing parts count as zero, so the total is never null even though the type allows
            // it.
            get { return (sale_amt ?? 0) + (czcz_amt ?? 0) + (xmcz_amt ?? 0) + (jc_amt ?? 0) + (qb_amt ?? 0); }
        }

        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }
        public decimal? czcz_amt { get; set; }
        public decimal? xmcz_amt { get; set; }
        public decimal? jc_amt { get; set; }
        public decimal? qb_amt { get; set; }
		/// <summary>
		/// 创建充值金额+项目充值金额+寄存金额+欠补金额
		/// </summary>
        public decimal? other_amt
        {
            // Same as sum_amt without sale_amt, so sum_amt always equals sale_amt (null as 0) plus
            // other_amt.
            get { return (czcz_amt ?? 0) + (xmcz_amt ?? 0) + (jc_amt ?? 0) + (qb_amt ?? 0); }
        }
        public decimal? sale_sumamt { get; set; }
    }
}
