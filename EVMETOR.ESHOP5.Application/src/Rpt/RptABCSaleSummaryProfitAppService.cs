/*
 * Serves the ABC sales summary ranked by profit. GetSPParams builds the stored procedure arguments
 * with report type 2, and the totals and default sort are defined here. The amount-ranked variant
 * reuses this class's row SQL with the type switched to 1.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;


    /// <summary>
    /// 类名：RptABCSaleSummaryProfitAppService
    /// </summary>
    public partial class RptABCSaleSummaryProfitAppService : BaseReportAppService<RptABCSaleSummaryProfitDTO>
    {
        #region sql query
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Within each abc_type, highest profit comes first, unlike the amount report, which
            // sorts by sale_amt.
            return "abc_type asc,profit_amt desc";
        }

        #endregion

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            string grantBrand = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Missing filter keys default to %, and the dates default to a fixed early start and
            // DateTime.MaxValue's date, so all rows are covered.
            list.Add(new SqlParameter("@branch_no", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%"));
            list.Add(new SqlParameter("@beginDate", conditions.ContainsKey("beginDate") ? conditions["beginDate"].ToObject<string>() : "1970-01-01"));
            list.Add(new SqlParameter("@endDate", conditions.ContainsKey("endDate") ? conditions["endDate"].ToObject<string>() : DateTime.MaxValue.ToString("yyyy-MM-dd")));
            list.Add(new SqlParameter("@item_clsno", conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() + "%" : "%"));
            list.Add(new SqlParameter("@item_brand", conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() + "%" : "%"));
            list.Add(new SqlParameter("@sup_no", conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>() + "%" : "%"));
            list.Add(new SqlParameter("@branch_area", conditions.ContainsKey("branch_area") ? conditions["branch_area"].ToObject<string>() + "%" : "%"));
            // Operator 1001 and login branch 0000 pass an empty grant list.
            list.Add(new SqlParameter("@DataGrantBranch", currentOperId != "1001" && currentBranchNo != "0000" ? grantBrand : ""));//管理员就是后台，可以看到所有的
            // Type 2 marks the profit ranking; the amount report replaces rpttype='2' with '1' in
            // this class's row SQL.
            list.Add(new SqlParameter("@RtpTyle", "2"));
            list.Add(new SqlParameter("@oper_id", currentOperId));
            return list;
        }
    }
}
