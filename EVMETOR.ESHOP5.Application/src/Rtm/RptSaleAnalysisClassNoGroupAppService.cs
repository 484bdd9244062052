/*
 * Produces the sales analysis report by store and item class on the group-report base class,
 * grouping on store category and then store. Query runs the base query unchanged when totals are
 * wanted. When the caller asks for no totals, it strips every row whose branch_no or branch_clsno
 * contains the 小计 marker, leaving only detail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.DAL;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析表（按店铺、按分类）
    /// </summary>
    public partial class RptSaleAnalysisClassNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {

        /// <summary>
        /// 获取聚合语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // profit_rate divides total profit by net sales, meaning sale_amt minus ret_amt. For
            // example, profit 20 on sales 120 less returns 20 gives 0.2, and the rate is 0 when
            // net sales are zero.
            var sql = @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
SUM(sum_amt) AS sum_amt,SUM(profit_amt) AS profit_amt,
SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt,
CASE WHEN SUM(sale_amt - ret_amt) <> 0 THEN SUM(profit_amt) / SUM(sale_amt - ret_amt) ELSE 0 END AS profit_rate";
            return sql;
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Each listed column is totalled with a plain SUM of the column of the same name.
            var sumDic = new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") },
                { "profit_amt", new SumExpression("SUM(profit_amt)") },
                { "stock_qty", new SumExpression("SUM(stock_qty)") },
                { "stock_cost_amt", new SumExpression("SUM(stock_cost_amt)") },
                
            };
            return sumDic;
        }

        protected override List<string> GetGroupByFields()
        {
            // Two grouping levels, store category then store, match the two kinds of subtotal rows
            // Query can remove.
            return new List<string>() { "branch_clsno", "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            var orderByFields = new List<string>();

            // Returns an empty list, so no order-by fields are added here.
            return orderByFields;
        }

        protected override string GetDefaultSort()
        {
            // Default order is store category, then store, then item class.
            return "branch_clsno,branch_no,item_clsno";
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="pageIndex">页索引，从1开始</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="sort">排序字段，多个以逗号分隔</param>
        /// <param name="asc">是否升序</param>
        /// <param name="conditions">查询条件</param>
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // 父类 查询返回
            var dtos = base.Query(mapping, pageIndex,pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // 判断是否需要合计
            var hasSum = !conditions.ContainsKey("hasSum") || conditions["hasSum"] == null ? true : conditions["hasSum"].ToObject<string>() == "1";

            // 不需要合计
            if (!hasSum) // 处理一下　一行　小计　　和一行　合计去除
            {
                //  1.1 需要注意的点是去除  门店-名称 -小计 的行
                dtos.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));

                //  1.2 去除 每个分类下的　小计值
                dtos.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            } 


            // With hasSum missing, null or "1", this is the base result unchanged. Any other
            // value, such as "0", first removes every row whose branch_no or branch_clsno contains
            // 小计.
            return dtos;
        }

    }
}
