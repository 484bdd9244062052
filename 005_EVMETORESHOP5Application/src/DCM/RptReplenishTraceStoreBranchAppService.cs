namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Common;

    /// <summary>
    /// Per-branch totals report. It supplies the totals, sort and parameters; the query text comes
    /// from the base report class.
    /// </summary>
    public class RptReplenishTraceStoreBranchAppService :BaseReportAppService<RptReplenishTraceStoreBranchDTO>
    {
        

        /// <summary>
        /// 获取合计列SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Both quantities and amounts are totalled, each under its own column name so that the
            // totals row binds to the DTO.
            return "SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取传入的参数化集合
        /// </summary>
        /// <param name="conditions">参数条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            // A parameter is added only for a present, non-blank condition. A date that does not
            // convert falls back to 1900-01-01 as the start or 9999-01-01 as the end.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    beginDate = beginTime.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end of today or later is capped at the caller's time when one is given.
                    // Otherwise the bound is the end date at 23:59:59.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)//今天
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes this a prefix match.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The season is an exact match, unlike the prefix filters above.
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return result;
        }

    }

    /// <summary>
    /// Row shape of the per-branch totals. The amount fields must match the aliases used in the
    /// totals SQL.
    /// </summary>
    public class RptReplenishTraceStoreBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
       
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? tax_amt { get; set; }
    }
}
