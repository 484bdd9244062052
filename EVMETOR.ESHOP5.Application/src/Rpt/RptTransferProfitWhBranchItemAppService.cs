/*
 * Overrides three hooks of BaseReportAppService for the branch-and-item transfer profit report. It
 * supplies the aggregate columns for the totals row, the default ordering by branch and then item,
 * and the SQL parameters built from the request conditions. A condition produces a parameter only
 * when it is present and not blank after trimming, so the list holds just the filters the caller
 * filled in.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
	/// <summary>
	/// 配送毛利-往来店铺-单品查询应用层类
	/// </summary>

	public class RptTransferProfitWhBranchItemAppService : BaseReportAppService<RptTransferProfitBranchItemDTO>
	{
		protected override string GetSumSqlString()
        {
            return "SUM(sale_amt) AS sale_amt, SUM(source_amt) AS source_amt, SUM(sale_qty) AS sale_qty, SUM(profit_amt) AS profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no, item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Branch, class and brand codes become prefix patterns, so " 01 " trims to "01%". Item
            // and supplier numbers are wrapped on both sides, so "123" becomes "%123%" and matches
            // anywhere in the value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToString().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToString().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToString().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToString().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", "%" + conditions["sup_no"].ToString().Trim() + "%"));
            }

            return parameters;
        }
	}
}
