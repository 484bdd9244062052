/*
 * Produces a receipt-level profit report with one row per branch, receipt, operator and memo,
 * carrying sales, cost, profit, SHP and VIP payments, and the amounts left after deducting those
 * payments. GetSqlString fills the query's {0} slot with the filter text from PosSumWhere on a new
 * RptProfitAnalysisPosSumNoGroupAppService, and GetParams supplies the named parameters from the
 * same conditions. Results are grouped by branch_no. The totals come in two forms, a SQL fragment
 * and a per-column dictionary, both keyed by the DTO's property names, so a new amount column
 * needs an entry in both and in the query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisPosSumAppService : BaseGroupReportAppService<RptProfitAnalysisPosSumDTO>
    {

        protected override string GetSumSqlString()
        {
            return @"SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,
                     SUM(profit_Amt) AS profit_Amt,SUM(lq_amt) AS lq_amt,SUM(vip_amt) AS vip_amt,SUM(nolq_sale_amt) AS nolq_sale_amt,
                     SUM(nolq_profit_Amt) AS nolq_profit_Amt   ";
        }

        /// <summary>
        /// Holds the same seven sums as GetSumSqlString, one per column alias; keys must stay
        /// identical to those aliases.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"cost_amt",new SumExpression("SUM(cost_amt)")},
                {"profit_Amt",new SumExpression("SUM(profit_Amt)")},
                {"lq_amt",new SumExpression("SUM(lq_amt)")},
                { "vip_amt",new SumExpression("SUM(vip_amt)")},
                {"nolq_sale_amt",new SumExpression("SUM(nolq_sale_amt)")},
                {"nolq_profit_Amt",new SumExpression("SUM(nolq_profit_Amt)")},
            };
        }
        /// <summary>
        /// 派生类根据QueryCondition构建查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">当前时间</param>
        /// <returns>SqlParameter数组</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {      
            List<SqlParameter> ret = new List<SqlParameter>();
            // A condition is added only when its key is present and its trimmed value is
            // non-empty. branch_no and year_no get a trailing % for prefix matching, so " 0101 "
            // becomes "0101%", while sale_way, branch_clsno and season_id are passed exactly.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
                ret.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                ret.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()));
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                ret.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                ret.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));        
            // Parameters are bound by name, so these @-names must match the placeholders in the
            // filter text that GetSqlString inserts.
            return ret;
        }
        protected override List<string> GetGroupByFields()
        {
            // Totals are grouped by branch_no, the same field used as the default sort.
            return new List<string> { "branch_no" };
        }
        protected override List<string> GetOrderByFields()
        {
            // No extra order fields are given; the default sort is branch_no.
            List<string> ret = new List<string>();
            
            return ret;
        }
        //默认排序字段
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 行查询：按小票汇总 t_im_flow 的前台销售（GetBranchSql），条件同不分组的同名报表
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A fresh no-group service is built only to reuse its PosSumWhere, so both reports
            // filter the same way; currentBranchTradeType is not passed on.
            return string.Format(GetBranchSql(), new RptProfitAnalysisPosSumNoGroupAppService().PosSumWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }
       
        /// <summary>
        /// Gives one row per receipt by grouping on branch, voucher, operator and memo; only
        /// trans_no PT and LP count. The cost price comes from the day row of the four-character
        /// branch prefix, matching oper_date as yyyy-mm-dd, and nolock reads may include
        /// uncommitted rows.
        /// </summary>
        private string GetBranchSql()
        {
            // Rows with sale_way 'B' are negated; e.g. sheet_amt 100, real_qty 2 and cost price 30
            // give profit 40, or -40 for a 'B' row. Profit is 0 where sup_sale_way is 'C' and
            // sup_ly_rate is null or 0, while nolq_profit_Amt subtracts cost from sales directly,
            // without that case. The nolq columns subtract the receipt's SHP and VIP payments, so
            // sales 100 with 20 SHP and 5 VIP leave 75.
            string strSql = @"SELECT 
t_im_flow.branch_no,    
t_bd_branch_info.branch_name, 
voucher_no, oper_id, 
sale_amt = sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end),
cost_amt = sum(case when sale_way = 'B' then -real_qty else real_qty end * daysum.cost_price ), 
SUM (CASE 
WHEN ISNULL(t_im_flow.sup_ly_rate,0)=0 AND t_im_flow.sup_sale_way='C' THEN 0
WHEN sale_way='B'  THEN -sheet_amt-(-real_qty*daysum.cost_price)
ELSE (sheet_amt-(real_qty*daysum.cost_price) ) END
) AS profit_Amt,
t_im_flow.memo as memo,	
(select isnull(sum(pay_amount),0) from t_rm_payflow where pay_way = 'SHP' and t_im_flow.voucher_no = t_rm_payflow.flow_no) as lq_amt,
(select isnull(sum(pay_amount),0) from t_rm_payflow where pay_way = 'VIP' and t_im_flow.voucher_no = t_rm_payflow.flow_no) as vip_amt,
sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
(SELECT isnull(sum(pay_amount),0) from t_rm_payflow where (pay_way = 'SHP' or pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no)
AS nolq_sale_amt,	
sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
sum(case  sale_way WHEN 'B' THEN -real_qty else real_qty END*daysum.cost_price)-
(SELECT isnull(sum(pay_amount),0) from t_rm_payflow where (pay_way = 'SHP' or  pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no)
AS nolq_profit_Amt         
FROM t_im_flow with(nolock)
INNER JOIN t_da_jxc_daysum as daysum with(nolock) ON daysum.item_no = t_im_flow.item_no AND daysum.branch_no = LEFT (t_im_flow.branch_no, 4) AND daysum.oper_date = CONVERT(char(10), t_im_flow.oper_date, 120)
INNER JOIN t_bd_branch_info with(nolock) ON t_im_flow.branch_no = t_bd_branch_info.branch_no
INNER JOIN t_bd_item_info with(nolock) ON t_im_flow.item_no = t_bd_item_info.item_no 
WHERE (t_im_flow.trans_no = 'PT' OR t_im_flow.trans_no = 'LP')
{0}                    
GROUP BY t_im_flow.branch_no,
t_bd_branch_info.branch_name,
t_im_flow.voucher_no,
t_im_flow.oper_id,
t_im_flow.memo
";
            return strSql;
        }
    }
}
