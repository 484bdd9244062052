using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Monthly stock turnover per branch and category.
    /// </summary>
    public class RptStockRateClassAppService : BaseReportAppService<RptStockRateClassDTO>
    {
        /// <summary>
        /// The average sale price is the summed amount divided by the summed quantity, and is 0
        /// when either sum is 0 to avoid a division by zero. For example, 300 over 20 units gives
        /// 15.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"(case  when SUM(sale_amt)=0 or SUM(sale_qty)=0 then 0 else SUM(sale_amt)/SUM(sale_qty) end) AS c_sale_avgamt,SUM(in_qty) AS in_qty,SUM(cost_amt) AS cost_amt,
SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch, then category within the branch.
            return "branch_no , item_clsno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();
            // The month value is read as yyyyMM: the first four characters are the year and the
            // next two are the month.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
                // ps[0] is @month because it is added first, so this parameter must stay added
                // first. A value for February of a non-leap year gives 28, and any 31-day month
                // gives 31.
                ps.Add(new SqlParameter("@monthdaynum", DateTime.DaysInMonth(Convert.ToInt32(conditions["month"].ToObject<string>().Trim().Substring(0, 4)), Convert.ToInt32(ps[0].Value.ToString().Substring(4, 2)))));
            }
            else
            {
                // With no month given, the day count defaults to 31.
                ps.Add(new SqlParameter("@monthdaynum", 31));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch prefix match: the entered text followed by %.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return ps;
        }
    }

    public class RptStockRateClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店（仓库）编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 期初库存金额
        /// </summary>
        public decimal? c_zj_stock { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? in_qty { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 周转率
        /// </summary>
        public decimal? c_velocity { get; set; }
        /// <summary>
        /// 平均每天进价
        /// </summary>
        public decimal? c_avg_amt { get; set; }
        /// <summary>
        /// 平均每天出售价
        /// </summary>
        public decimal? c_sale_avgamt { get; set; }
        /// <summary>
        /// 平均每天数量
        /// </summary>
        public decimal? c_zj { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
    }
}
