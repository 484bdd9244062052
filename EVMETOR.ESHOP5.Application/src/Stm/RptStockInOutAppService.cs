/*
 * Serves a stock in/out report whose output rows are placed through a position mapping supplied by
 * the caller. GetParams turns request conditions into SQL parameters: date bounds with defaults,
 * and prefix patterns for most code filters. GetSumSqlString and GetSumDictionary list the same
 * summed columns, one for the totals query and one for the export totals row; both add
 * balance_qnty only when the imFlow_pre_qnty setting is shown. Query pages the mapping, fetches
 * base rows between the first and last mapped row numbers, and rebuilds the page in mapping order.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockInOutAppService : BaseGroupReportAppService<RptStockInOutDTO>
    {
        /// <summary>
        /// Created together with the report service, and consulted by both sum methods on every
        /// call.
        /// </summary>
        private Domain.Admin.Contract.ISysSettingService sysSetSrv = new Domain.Admin.Implement.SysSettingService();

        protected override string GetSumSqlString()
        {
            //给期初数量进行求和
            string sSqlString = string.Empty;
            // balance_qnty is summed only when the setting says to show it; otherwise the totals
            // carry no such column.
            var isShow = sysSetSrv.ShowSysVarId("imFlow_pre_qnty");
            sSqlString = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(in_amt) AS in_amt";
            if (isShow)
                sSqlString += ",SUM(balance_qnty) AS balance_qnty ";

            return sSqlString;
        }

        /// <summary>
        /// 用于导出总计行
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys and expressions mirror GetSumSqlString. A column added to one but not the other
            // makes the on-screen and exported totals differ.
            var sum = new Dictionary<string, SumExpression>();
            sum.Add("in_qty", new SumExpression("SUM(in_qty)"));
            sum.Add("out_qty", new SumExpression("SUM(out_qty)"));
            sum.Add("in_amt", new SumExpression("SUM(in_amt)"));
            var isShow = sysSetSrv.ShowSysVarId("imFlow_pre_qnty");
            if (isShow)
                sum.Add("balance_qnty", new SumExpression("SUM(balance_qnty)"));
            return sum;
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var spParams = new List<SqlParameter>();
            // A present, non-blank begin date is converted to DateTime; if the conversion yields
            // null, the year-1900 default is sent as an open lower bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var sReportDate = conditions["beginDate"].ToObject<DateTime?>();
                var reportDate = new System.DateTime(1900, 1, 1);
                if (sReportDate != null)
                {
                    reportDate = sReportDate.Value;
                }
                spParams.Add(new SqlParameter("@beginDate", reportDate));
            }
            // An end date before today becomes that day at 23:59:59, so the whole day is included.
            // An end date of today or later becomes the supplied time when there is one, and
            // otherwise also 23:59:59 of that day. If the conversion yields null, the year-9999
            // default leaves the range open.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var sReportDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime reportDate = new System.DateTime(9999, 1, 1);

                if (sReportDate != null)
                {
                    // Compared with today's date at midnight, so any end date from today onward
                    // counts as current.
                    Boolean boolEndDate = DateTime.Compare(sReportDate.Value, System.DateTime.Now.Date) >= 0;
                    if (boolEndDate && time != null)
                    {
                        reportDate = time.Value;
                    }
                    else
                    {
                        reportDate = sReportDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                spParams.Add(new SqlParameter("@endDate", reportDate));

            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Most code filters get a trailing % for prefix matching; for example, item_no
                // '10' is sent as '10%'.
                spParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // The transaction number is sent exactly as trimmed, with no wildcard.
                spParams.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("place_no") && !string.IsNullOrEmpty(conditions["place_no"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@place_no", conditions["place_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The season id is also matched exactly, without a wildcard.
                spParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Only conditions that were supplied produce a parameter; absent or blank ones add
            // nothing.
            return spParams;
        }

        /// <summary>
        /// Mapping keys are output row numbers. An int value names a row number of the base query,
        /// and any other value is a ready-made RptStockInOutDTO that is placed as is.
        /// </summary>
        public override List<RptStockInOutDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var result = new List<RptStockInOutDTO>();
            // With no mapping there is nothing to place, so an empty list is returned without
            // querying.
            if (mapping == null)
                return result;
            int? Begin;
            int? End;
            Begin = null;
            End = null;
            var mappingFilter =
                mapping.ToList();

            // Pages over mapping entries, not base rows. For example, pageIndex 2 and pageSize 20
            // skip 20 entries and keep the next 20, in the dictionary's enumeration order. Without
            // both values, every entry is kept and Begin and End stay null.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                mappingFilter = mappingFilter
                    .Skip((pageIndex.Value - 1) * pageSize.Value)
                    .Take(pageSize.Value)
                    .ToList();

                // Begin and End are the first and last int values met in the page, not the
                // smallest and largest. For example, values 41, a DTO, 42, 43 give Begin 41 and
                // End 43.
                Begin = mappingFilter.Select(e => e.Value)
                    .Where(e => e is int)
                    .FirstOrDefault() as int?;

                End = mappingFilter.Select(e => e.Value)
                    .Where(e => e is int)
                    .LastOrDefault() as int?;

                // A page with no int entry ends here with an empty list, before any DTO entry is
                // added.
                if (!Begin.HasValue || !End.HasValue)
                    return result;
            }

            //日报表查询时先取得Begin,End,然后再基于Begin,End查询
            var pResult = base.Query(Begin, End, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // A null base result leaves result as the empty list.
            if (pResult != null)
            {
                var tmpResult = new List<RptStockInOutDTO>();

                // Walks the page in mapping order, so base rows and ready-made DTOs interleave as
                // the mapping lays them out.
                foreach (var pair in mappingFilter)
                {
                    if (pair.Value is int)
                    {
                        // Matches on the base row number, then rewrites rn to the mapping key so
                        // the row carries its output position. For example, key 57 with value 42
                        // turns base row 42 into row 57.
                        var item = pResult.Where(e => e.rn == (int)pair.Value).FirstOrDefault();

                        if (item != null)
                            item.rn = (long)pair.Key;

                        tmpResult.Add(item);

                        // Removing the matched row means the same base row cannot be taken twice,
                        // and later lookups scan fewer rows.
                        pResult.Remove(item);
                    }
                    else
                    {
                        // Ready-made rows keep whatever rn they already hold.
                        tmpResult.Add((RptStockInOutDTO)pair.Value);
                    }
                }
                result = tmpResult;
            }
            return result;
        }
    }
}
