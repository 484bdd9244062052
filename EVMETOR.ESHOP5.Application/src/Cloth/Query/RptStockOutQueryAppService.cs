/*
 * Turns a dictionary of JSON filter conditions into SQL parameters for a stock report and names
 * item_no as its default sort column. A condition is added only when its key is present and not
 * blank after trimming. Two system settings read through _sysSetSrv can also add an @day
 * parameter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public partial class RptStockOutQueryAppService : BaseReportAppService<RptStockOutQueryDTO >
    {

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no gets wildcards on both sides, so "ab" becomes "%ab%", a contains match.
                para.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Here branch_no gets a trailing wildcard, so "01" becomes "01%", a prefix match.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("chkStockNotNil") && !string.IsNullOrEmpty(conditions["chkStockNotNil"].ToObject<string>().Trim()))
            {
                // chkStockNotNil is passed as a string with "%" appended, like the other prefix
                // conditions.
                para.Add(new SqlParameter("@chkStockNotNil", conditions["chkStockNotNil"].ToObject<string>().Trim() + "%"));
            }
            // Both settings default to an empty string when not found, and only the exact value
            // "1" adds a parameter.
            string bi_auto_new_set = _sysSetSrv.GetSystemValByVarId("bi_auto_new_set", "");
            string bi_auto_new_set_pi = _sysSetSrv.GetSystemValByVarId("bi_auto_new_set_pi", "");
            if (bi_auto_new_set == "1")
            {
                para.Add(new SqlParameter("@day", bi_auto_new_set.Substring(1) + "%"));
            }
            if (bi_auto_new_set_pi == "1")
            {
                para.Add(new SqlParameter("@day", bi_auto_new_set_pi.Substring(1) + "%"));
            }
            return para;
        }
    }
}
