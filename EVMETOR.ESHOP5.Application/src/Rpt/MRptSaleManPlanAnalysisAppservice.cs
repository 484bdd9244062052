/*
 * Builds a query over salesperson commission results for the current month, optionally limited to
 * one sale_id. GetSqlString adds the sale_id filter under the same test that GetParams uses to add
 * @sale_id, so the two stay matched. The month always comes from the server clock at call time,
 * not from the conditions, so every call covers only the month the server is currently in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.PublicComponent;

using System.Data.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导购员计提统计表（根据权限获取数据），外部调用接口列表
    /// </summary>
    public partial class MRptSaleManPlanAnalysisAppservice : BasePhoneReportAppService<MRptSaleManPlanAnalysissDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // @month_date is always in the query, which is why GetParams adds it without any
            // condition.
            string SQL = @"SELECT deduct_no,end_goal,deduct_num FROM t_vip_saleman_deduct_result
                            WHERE month_date=@month_date {0}";
            
            StringBuilder where = new StringBuilder();


            // 导购员编号
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND sale_id=@sale_id ");
            }

            string sql = string.Format(SQL, where);
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            // 导购员编号
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim()));
            }

            // The clock is read once, so year, month and month_date all describe the same moment
            // even across a month boundary.
            DateTime now = System.DateTime.Now;

            listParams.Add(new SqlParameter("@year", now.Year));
            // Months below 10 get a leading zero, e.g. month 3 gives "03" and month 11 gives "11".
            listParams.Add(new SqlParameter("@month", now.Month < 10 ? "0" + now.Month.ToString() : now.Month.ToString()));
            // month_date is the year, a dash and the two-digit month, so month 3 gives a value
            // ending in "-03".
            listParams.Add(new SqlParameter("@month_date", now.Year + "-" + (now.Month < 10 ? "0" + now.Month.ToString() : now.Month.ToString())));

            // 操作员编号 
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }

            return listParams;
        }

    }

}
