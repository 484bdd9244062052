/*
 * Till sales are reported using the SQL built by the item sales report, while this class builds
 * its own parameters. GetParams always binds @flag first. It then adds date, branch, class and
 * search parameters, but only for conditions that are present and non-blank, and it clamps or
 * widens the end date on the way. GetDefaultSort supplies no default order.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Sales at the till. The flag is fixed to "前台零售" rather than taken from the conditions.
    /// </summary>
    public class RptSaleQueryByPosAppservice : BasePhoneReportAppService<RptSaleQueryByPosDTO>
    {
        /// <summary>
        /// 商品销售查询(RptSaleQueryByItemAppservice)的语句，按 @flag 取前台零售
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A new item-report instance is created on each call, and its SaleSql gets the same
            // conditions and login details. The two reports differ only in the parameters each one
            // binds.
            return new RptSaleQueryByItemAppservice().SaleSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Now is read here and read again in the end-date comparison below, so the clamped
            // value can be a moment earlier than the time it was compared with.
            DateTime? systemDate = DateTime.Now;

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Because @flag is fixed, any "flag" condition in the request is ignored.
            sqlParams.Add(new SqlParameter() { ParameterName = "@flag", Value = "前台零售" });

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate1 = conditions["beginDate"].ToObject<DateTime?>();
                // If the date converts to null, the start falls back to 1900-01-01, which leaves
                // no lower bound.
                DateTime hBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (reqDate1 != null)
                {
                    hBeginDate = (DateTime)reqDate1;
                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@beginDate", SqlDbType = SqlDbType.DateTime, Value = hBeginDate });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate2 = conditions["endDate"].ToObject<DateTime?>();
                // If the end date converts to null, it falls back to 9999-01-01, which leaves no
                // upper bound.
                DateTime hEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // A future end date is clamped to now. A bare date is widened to 23:59:59, and a
                // time of day is kept.
                if (reqDate2 != null)
                {
                    // Any end at or after the current moment is replaced by systemDate. For
                    // example, asking for tomorrow gives the time read above.
                    if (DateTime.Compare((DateTime)reqDate2, DateTime.Now) >= 0 && systemDate != null)
                    {
                        hEndDate = (DateTime)systemDate;
                    }
                    else
                    {
                        // Any time past midnight, even one second, counts as a time of day and is
                        // kept. Only a value at exactly 00:00:00 is widened, so 14:30 stays 14:30,
                        // while midnight becomes 23:59:59 of the same day.
                        if (((DateTime)reqDate2).TimeOfDay.Ticks > 0)
                        {
                            hEndDate = (DateTime)reqDate2;
                        }
                        else
                        {
                            DateTime dt = (DateTime)reqDate2;
                            hEndDate = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }

                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@endDate", SqlDbType = SqlDbType.DateTime, Value = hEndDate });
            }


            // Size 8 caps the pattern at eight characters including "%", so at most seven
            // characters of branch input take part in the prefix match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Unlike the item report, @branch_no is added only when a branch is given.
                sqlParams.Add(new SqlParameter() { ParameterName = "@branch_no", SqlDbType = SqlDbType.VarChar, Size = 8, Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // the item report's statement filters the class when one is given
                sqlParams.Add(new SqlParameter() { ParameterName = "@item_clsno", SqlDbType = SqlDbType.VarChar, Size = 50, Value = conditions["item_clsno"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // This is a substring match with "%" on both sides, capped at 48 input characters.
                sqlParams.Add(new SqlParameter() { ParameterName = "@search", SqlDbType = SqlDbType.VarChar, Size = 50, Value = '%' + conditions["search"].ToObject<string>().Trim() + "%" });
            }
            return sqlParams;
        }

        /// <summary>
        /// An empty string gives the report no default sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
    /// <summary>
    /// Holds one result row: the item code and name with quantity and amount. Both decimals are
    /// nullable, so a row without a value keeps null rather than zero.
    /// </summary>
    public class RptSaleQueryByPosDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }

    }
}
