using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock adjustment summary per item. It totals outbound, inbound and net quantity and amount.
    /// </summary>
    public class RptStockAdjustQuerySumAppService : BaseReportAppService<RptStockAdjustQuerySumDTO>
    {
        /// <summary>
        /// Amount totals are computed here regardless of rights. Whether amount columns are shown
        /// is decided by the grid column control.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt,SUM(Rreal_qty) AS Rreal_qty,SUM(Rsub_amt) AS Rsub_amt,SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Dates are always added. Branch, item, maker and category are prefix filters, added only
        /// when non-blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();


            // Defaults used when a date is missing or unparsable, so the range spans 1900 to 9999.
            var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    begindate = dt.Value;
                }
            }
            ps.Add(new SqlParameter("@beginDate", begindate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // For today or a future end day, a supplied query time is the upper bound.
                    // Otherwise the bound runs to the end of the chosen day.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        // For example, day D becomes D 23:59:59.
                        enddate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            ps.Add(new SqlParameter("@endDate", enddate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match: "100" matches items 100, 1001 and 100A.
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@order_man",
                    conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            // Category codes are prefix-matched, so a parent category code also selects its
            // subcategories' codes that start with it.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno",
                    conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }

            return ps;
        }
    }

    public class RptStockAdjustQuerySumDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品副编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 计量单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public decimal? Creal_qty { get; set; }
        /// <summary>
        /// 入库数量
        /// </summary>
        public decimal? Rreal_qty { get; set; }
        /// <summary>
        /// 汇总数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 出库金额
        /// </summary>
        public decimal? Csub_amt { get; set; }
        /// <summary>
        /// 入库金额
        /// </summary>
        public decimal? Rsub_amt { get; set; }
        /// <summary>
        /// 汇总金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
    }
}
