using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Wholesale summary by brand. Every text filter becomes a prefix LIKE parameter.
    /// </summary>
    public class RptWholesaleItemClsQueryBrandSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryBrandSummaryDTO>
    {
        #region 产生SQL语句
        /// <summary>
        /// Each alias must match a DTO property to fill the totals row. avg_amt is summed like the
        /// other columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";

        }
        protected override string GetDefaultSort()
        {
            // Sorts by brand when the grid sends no sort of its own.
            return @"item_brand asc";
        }
        #endregion

        #region 查询参数
        /// <summary>
        /// 获取SQL语句的参数
        /// 格式:
        /// var param = new SqlParameter("@CategoryName", CategoryName);
        /// return new List<SqlParameter>(){param};
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlparams = new List<SqlParameter>();
            // A blank or missing beginDate adds no parameter. If it converts to null, the bound
            // falls back to 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (begintime != null)
                {
                    searchdate = begintime.Value;
                }
                sqlparams.Add(new SqlParameter("@beginDate", searchdate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endtime = conditions["endDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endtime != null)
                {
                    // If the end date is today or later and a time is given, that time is the
                    // cut-off. Otherwise the bound is the end date plus 23:59:59.
                    if (System.DateTime.Compare(endtime.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        searchdate = time.Value;
                    }
                    else
                    {
                        searchdate = endtime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlparams.Add(new SqlParameter("@endDate", searchdate));
            }
            // Each filter is added only when it is not blank. Its value gets % for a prefix LIKE.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
            }
            // ddlSheetType is also a prefix match, so a short code matches every type that starts
            // with it.
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<string>().Trim() + "%"));
            }
            return sqlparams;
        }
        #endregion
    }
}
