using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货单跟踪统计—店-类别
    /// </summary>
    public class RptReplenishTraceStoreClassAppService : BaseReportAppService<RptReplenishTraceStoreClassDTO>
    {
        #region implement
        /// <summary>
        /// Report service grouped by store and category. It totals the same five measures as the
        /// brand report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The aliases must stay identical to the DTO property names.
            return "SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Adds parameters only for non-blank filters. Here the category uses a prefix match, and
        /// no supplier filter is applied.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate_ = conditions["beginDate"].ToObject<DateTime?>();

                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate_ != null)
                {
                    beginDate = beginDate_.Value;
                }

                para.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate_ = conditions["endDate"].ToObject<DateTime?>();

                // Used when the end text converts to null, giving an open upper bound.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//空的时候表示去到很大值

                if (endDate_ != null)
                {
                    //这里需要需要考虑结束时间等于系统时间的情况，如果结束时间是今天，就使用系统时间
                    if (DateTime.Compare(endDate_.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //如果结束时间不为空，则需要在结束时间时分秒，变为23:59:59
                        endDate = endDate_.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                para.Add(new SqlParameter("@endDate", endDate));


            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing % lets a parent category code match all of its sub-codes by prefix.
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is compared exactly.
                para.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return para;
        }
        #endregion
    }
}
