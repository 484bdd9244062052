/*
 * Defines the per-item row for a chain-wide stock and sales report and the service that builds its
 * query. GetSqlString turns the optional month and branch_no conditions into AND-prefixed filter
 * text, adds branch and brand grant filters for the current operator, and hands the result to
 * RptStockRateSql.Build. GetParams binds the same two values under the same emptiness test, so the
 * SQL text and the parameter list stay in step. The other overrides supply the footer totals and
 * the default ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockRateItemAllBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 期初数量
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
        /// 平均单价
        /// </summary>
        public decimal? c_avg_amt { get; set; }
        /// <summary>
        /// 销售单价
        /// </summary>
        public decimal? c_sale_avgamt { get; set; }
        /// <summary>
        /// 期初金额
        /// </summary>
        public decimal? c_zj { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 商品大类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品大类
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 供应商代码1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 供应商代码2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 供应商代码3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 供应商代码4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 供应商代码5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 供应商代码6
        /// </summary>
        public string pro_code6 { get; set; }
    }
    /// <summary>
    /// 便利店商品分析查询(全连锁)
    /// </summary>
    public class RptStockRateItemAllBranchAppService : BaseReportAppService<RptStockRateItemAllBranchDTO>
    {
        /// <summary>
        /// 行查询：按商品（全连锁）的月销售与库存周转，条件与 GetParams 相同，限定授权门店与品牌
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each fragment starts with AND, so the combined string must follow an existing
            // condition inside the built statement.
            string where = string.Empty;
            // The bound @month gets no wildcard, so this LIKE compares the six converted
            // characters exactly unless the caller's value contains its own % or _.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                where += " AND (convert(varchar(6),a.oper_date) like @month)";
            }
            // Prefix match on the branch: GetParams appends %, so "00" matches "0001" and "0012".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where += " AND a.branch_no like @branch_no";
            }
            // The grant filters name alias a for branch_no and alias b for item_brand, so the SQL
            // that Build produces must expose those aliases.
            return RptStockRateSql.Build(false, where
                + GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
        }

        protected override string GetSumSqlString()
        {
            // Footer average price is total sale_amt over total sale_qty, e.g. 300 over 20 gives
            // 15; it falls back to 0 when either total is 0, avoiding a division by zero. Only
            // these five columns are totalled.
            return @"(case  when SUM(sale_amt)=0 or SUM(sale_qty)=0 then 0 else SUM(sale_amt)/SUM(sale_qty) end) AS c_sale_avgamt,SUM(in_qty) AS in_qty,SUM(cost_amt) AS cost_amt,
SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return @" item_no";
        }
        /// <summary>
        /// Only month and branch are bound here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // Month is bound trimmed and without wildcards, matching the LIKE in GetSqlString.
                list.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes this a prefix match, e.g. " 01 " binds as "01%".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return list;
        }
    }
}
