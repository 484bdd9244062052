/*
 * Produces the wholesale profit report by item brand, with rows also keyed by branch_no, from the
 * shared WsmReportSql.ProfitSql query. GetSqlString fills that query's condition slot with
 * optional date, branch, class and brand filters, then adds branch-grant and data-right clauses.
 * GetParams supplies values for the same optional filters under the same presence test.
 * GetSumSqlString gives the totals row, and the export handlers reformat profit_per as a
 * percentage.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Brand profit summary: its query (WsmReportSql.ProfitSql by branch and brand), sum row, sort and
    /// parameters.
    /// </summary>
    public class RptWholesaleProfitBrandSummaryAppService : BaseReportAppService<RptWholesaleProfitBrandSummaryDTO>
    {

        /// <summary>
        /// In the totals row, profit_per is total profit over total sales, not an average of row
        /// ratios: rows (profit 10, sales 100) and (0, 300) give 10/400 = 0.025, not 0.05. The CASE
        /// returns 0 when sales total 0, and convert(varchar) matches the string profit_per
        /// property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        /// <summary>
        /// 批发毛利按机构与品牌汇总
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The TOP 1 subquery gives each row at most one brand name; a brand code absent from
            // t_bd_item_brand leaves item_brandname NULL.
            string sql = WsmReportSql.ProfitSql(@"t_bd_item_info.item_brand,
                    (select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand = t_bd_item_info.item_brand) as item_brandname", "t_bd_item_info.item_brand");
            StringBuilder sb = new StringBuilder();
            // A key counts only if it is present and non-blank after trimming. GetParams repeats
            // this test, so every @name appended here has a matching SqlParameter, which SQL
            // Server requires.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sb.Append(" AND t_wm_sheet_master.work_date >= @beginDate");
            if (has("endDate")) sb.Append(" AND t_wm_sheet_master.work_date <= @endDate");
            if (has("branch_no")) sb.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            if (has("item_clsno")) sb.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            if (has("item_brand")) sb.Append(" AND t_bd_item_info.item_brand like @item_brand");
            // IsBranchHeader is passed as a delegate, so it runs only if AppendGrant calls it.
            WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo));
            DataRightType rightType;
            string rights;
            bool granted = CheckDataGrant(currentOperId, out rightType, out rights);
            // The data-right clause on t_bd_item_info depends on CheckDataGrant's outcome, the
            // price-authorization setting and the system value brand_one_level_6bit (default "0").
            WsmReportSql.AppendDataRight(sb, UsePriceDataAuthorization(), granted, rightType, rights, _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"), "t_bd_item_info");
            // string.Format puts the conditions at the {0} placeholder of the ProfitSql text, so
            // any literal braces in that text must be doubled.
            return string.Format(sql, sb.ToString());
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !(string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime defaultBeginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate != null)
                {
                    defaultBeginDate = beginDate.Value;
                }
                paras.Add(new SqlParameter("@beginDate", defaultBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !(string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime defaultEndDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate != null)
                {
                    //特殊处理当日的数据，如果为当日，则直接传入当前时间
                    if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end date of today or later, with a time supplied, becomes that time,
                        // so the range ends at that moment.
                        defaultEndDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates become 23:59:59 of their day so the inclusive <= bound
                        // covers the whole day: midnight of day D becomes D 23:59:59.
                        defaultEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", defaultEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !(string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trimmed value plus % makes LIKE a prefix match: "01" becomes "01%", matching
                // every branch number that starts with 01.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !(string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !(string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }


        /// <summary>
        /// After the base handling, each row's profit_per becomes profit over sales, formatted as a
        /// percentage. Profit 25 and sales 200 give "12.50%", and sales of 0 give "0.00%". A null
        /// sales or profit makes the division null, which also prints "0.00%".
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitBrandSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);
            decimal? tmp;
            foreach (RptWholesaleProfitBrandSummaryDTO item in lst)
            {
                tmp = item.sub_amt == 0 ? 0 : (item.profit_amt / item.sub_amt);
                item.profit_per = (tmp ?? 0).ToString("0.00%");
            }
        }

        /// <summary>
        /// Applies the same formula and format to the totals row.
        /// </summary>
        protected override void HandleExportSumDatas(RptWholesaleProfitBrandSummaryDTO sum)
        {
            decimal? tmp;
            tmp = sum.sub_amt == 0 ? 0 : (sum.profit_amt / sum.sub_amt);
            sum.profit_per = (tmp ?? 0).ToString("0.00%");
        }

    }
}
