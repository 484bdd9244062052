using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配清单查询
    /// </summary>
    public class RptDirectDeliveryQuerySheetAppService : Core.BaseReportAppService<RptDirectDeliveryQuerySheetDTO>
    {
        /// <summary>
        /// Builds the parameters, totals and default sort for the direct-delivery sheet report. The
        /// SQL is not built here, so every name added below must match one that SQL uses.
        /// </summary>
        public RptDirectDeliveryQuerySheetAppService()
        {
        }
        private ISysSettingService sysSetSrv = new SysSettingService();


        /// <summary>
        /// 获取SQL条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A beginDate key with non-blank text always adds @beginDate. If the value
                // converts to null, the bound falls back to 1900-01-01 00:00, so no rows are lost
                // at the low end.
                DateTime bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    bd = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", bd));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the upper bound falls back to 9999-01-01.
                DateTime ed = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and the caller passed a time, that
                    // moment is the upper bound instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        // Stretches a date-only value to the last second of that day, so the whole
                        // day is included. For example, a midnight value becomes 23:59:59 of the
                        // same day.
                        ed = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", ed));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the value into a prefix for LIKE, so "01" matches "01" and
                // "0105". The same holds for every parameter below that ends in %.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // No % is added here, so the SQL must compare trans_no for equality.
                result.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }

        /// <summary>
        /// 获取汇总字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each alias must match a column of the report query and a property of
            // RptDirectDeliveryQuerySheetDTO, or the total row stays empty for it.
            string sumSqlString = @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
            return sumSqlString;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
