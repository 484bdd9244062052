/*
 * Serves the ABC sales summary ranked by sales amount. A stored procedure is run with the
 * parameters from GetSPParams and report type 1. The other overrides give the row query, the
 * totals expression and the default sort. The row query is taken from the profit variant with its
 * report type switched from 2 to 1, so both reports share the same filters.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;


    /// <summary>
    /// 类名：RptABCSaleSummaryAmtAppService
    /// </summary>
    public class RptABCSaleSummaryAmtAppService : BaseReportAppService<RptABCSaleSummaryAmtDTO>
    {
        protected override string GetSPSqlString()
        {
            // Arguments are passed by position, so this order must match the procedure's; every
            // name here is supplied by GetSPParams.
            return "exec sp_RptABCSaleSummary @branch_no,@beginDate,@endDate,@item_clsno,@item_brand,@sup_no,@branch_area,@DataGrantBranch,@RtpTyle,@oper_id";
        }

        /// <summary>
        /// 行查询：存储过程按金额排行（@RtpTyle 1）写入的行，与毛利 ABC 报表（类型 2）同表同条件
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the exact text rpttype='2' is replaced; different spacing in that SQL would
            // leave the type unchanged.
            return new RptABCSaleSummaryProfitAppService().RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo).Replace("rpttype='2'", "rpttype='1'");
        }

        protected override string GetSumSqlString()
        {
            // Totals quantity, amount and profit over all returned rows.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Groups by abc_type ascending, then puts the largest sale_amt first inside each
            // group.
            return "abc_type asc,sale_amt desc ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix LIKE pattern, so 01 becomes 01%; blank values add
                // no parameter.
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
           
            return list;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            string grantBrand = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // A present key is used even when empty, giving just %, which matches any branch; a
            // missing key also gives %.
            list.Add(new SqlParameter("@branch_no", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>()+"%" : "%"));
            list.Add(new SqlParameter("@beginDate", conditions.ContainsKey("beginDate") ? conditions["beginDate"].ToObject<string>() : "1970-01-01"));
            list.Add(new SqlParameter("@endDate", conditions.ContainsKey("endDate") ? conditions["endDate"].ToObject<string>() :DateTime.MaxValue.ToString("yyyy-MM-dd")));
            list.Add(new SqlParameter("@item_clsno", conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>()+"%" : "%"));
            list.Add(new SqlParameter("@item_brand", conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>()+"%" : "%"));
            list.Add(new SqlParameter("@sup_no", conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>() + "%" : "%"));
            list.Add(new SqlParameter("@branch_area", conditions.ContainsKey("branch_area") ? conditions["branch_area"].ToObject<string>() + "%" : "%"));
            // Empty string for operator 1001 or login branch 0000; other logins pass their grant
            // list.
            list.Add(new SqlParameter("@DataGrantBranch", currentOperId != "1001" && currentBranchNo != "0000" ? grantBrand : ""));//管理员就是后台，可以看到所有的
            // Type 1 is the amount ranking, the same value the row query selects.
            list.Add(new SqlParameter("@RtpTyle", "1"));
            list.Add(new SqlParameter("@oper_id", currentOperId));
            return list;
        }
    }
}
