using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Parameters and totals for the salesperson profit report.
    /// </summary>
    public class RptSalemanProfitAppService : BaseReportAppService<RptSalemanProfitDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(sale_profit) AS sale_profit";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> retList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime formatBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    formatBeginDate = beginDate.Value;
                }
                retList.Add(new SqlParameter("@beginDate", formatBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime formatEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //endDate为今天，最长时间为现在，否则为endDate的23.59
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        formatEndDate = time.Value;
                    }
                    else
                    {
                        // Unlike the sale-flow report, any end date before today is always moved
                        // to 23:59:59 past its given value, even when it already carries a time.
                        // For example, 2-Mar 10:00 becomes 3-Mar 09:59:59.
                        formatEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                retList.Add(new SqlParameter("@endDate", formatEndDate));

            }

            #region 模糊查询字段
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // The condition key is sale_man, but it is bound as @sale_id and matched anywhere in
            // the value, not only as a prefix.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@sale_id", "%" + conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion


            return retList;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

    }
}
