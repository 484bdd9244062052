/*
 * Supplies the pieces of a branch-level transfer profit report to the base report service: a
 * select list of summed amounts, a default sort by branch_no, and filter parameters. GetSqlString
 * is not overridden here, so the base class supplies the statement that uses these pieces.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data.Common;
using System.Data.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTransferProfitWhBranchAppService : BaseReportAppService<RptTransferProfitBranchDTO>
    {
        /// <summary>
        /// Returns a fragment of aggregate expressions rather than a whole statement. Each alias
        /// repeats the name of the column it sums.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return
                "SUM(sale_amt) AS sale_amt, " +
                "SUM(source_amt) AS source_amt, " +
                "SUM(sale_qty) AS sale_qty, " +
                "SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Adds a parameter only for a filter that is present and non-blank, so the list can be
        /// empty and its length varies. item_no and sup_no match anywhere ("%" on both sides, so
        /// "12" becomes "%12%"), while branch_no, item_clsno and item_brand match as prefixes.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no")
                && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToString().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToString().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToString().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand")
                && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToString().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no")
                && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@sup_no", "%" + conditions["sup_no"].ToString().Trim() + "%"));
            }

            return parms;
        }
    }
}
