using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Per-item report for warehouse direct deliveries. The DTO type is shared with the direct
    /// delivery item-by-branch report.
    /// </summary>
    public class RptWhDirectDeliveryQueryItemAppService : BaseReportAppService<RptDirectDeliveryQueryItemBranchDTO>
    {
        /// <summary>
        /// The field is created with the service but is not used in this class.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSumSqlString()
        {
            // The aliases must match the DTO property names. This totals row also sums the
            // outgoing and incoming sale totals.
            return @"SUM(sale_total) AS sale_total, SUM(mosale_total) AS mosale_total,
SUM(misale_total) AS misale_total, SUM(mo_qty) AS mo_qty,
SUM(mo_amt) AS mo_amt, SUM(notax_mo_amt) AS notax_mo_amt,
SUM(mi_qty) AS mi_qty, SUM(mi_amt) AS mi_amt,
SUM(notax_mi_amt) AS notax_mi_amt, SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Applies the same date and prefix rules as the sheet summary. sheet_no keeps its hyphens
        /// here, and there is no trans_no filter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //define Params
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // A beginDate that does not parse to a date falls back to 1900-01-01.
                DateTime d1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    d1 = (DateTime)date;
                }
                paramList.Add(new SqlParameter("@beginDate", d1));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // An endDate that does not parse to a date falls back to 9999-01-01, which leaves
                // the range open at the top.
                DateTime d2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // For today or a later date, the supplied time is used as the cutoff when one
                    // is given.
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        d2 = (DateTime)time;
                    }
                    else
                    {
                        // The end is extended to 23:59:59 of the chosen day, so records from that
                        // whole day are included.
                        d2 = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", d2));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Unlike the sheet summary, a hyphen in sheet_no is kept, so the pattern is the
                // trimmed text plus %.
                paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
}
