using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Same customer sales summary grouped by customer class, defaulting to sup_no order; adds
    /// brand and item class filters to the area report's set.
    /// </summary>
    public class RptCustSaleQueryCusBigClsAppService : BaseReportAppService<RptCustSaleQueryCusClsDTO>
    {
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sub_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sub_amt)),2)) end
                     as profit_per ";
        }

        protected override string GetDefaultSort()
        {
            return "sup_no";
        }
        /// <summary>
        /// Each filter is trimmed and ends in '%' for prefix matching; a missing or blank key adds
        /// no parameter, so that filter is left out.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateDate = beginDate.Value;
                }

                list.Add(new SqlParameter("@beginDate", beginDateDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate != null)
                {
                    // For today or a later date, the caller's time caps the range; earlier dates
                    // run to the day's last whole second.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateDate = time.Value;
                    }
                    else
                    {
                        endDateDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", endDateDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }


            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + '%'));
            }

            return list;
        }


        /// <summary>
        /// Recomputes the ratio in C# from avg_amt and sub_amt instead of parsing the SQL text, so
        /// row values are not rounded to two places first; a null or zero sub_amt gives 0%, e.g.
        /// 250/1000 gives 25.00%.
        /// </summary>
        protected override void HandleExportDatas(List<RptCustSaleQueryCusClsDTO> lst)
        {
            base.HandleExportDatas(lst);
            decimal? d1 = null;
            decimal profit_per;
            foreach (var item in lst)
            {
                // A null avg_amt with a nonzero sub_amt makes d1 null, and the branch below then
                // sets 0.
                d1 = item.sub_amt == 0 || item.sub_amt == null ? 0 : item.avg_amt / item.sub_amt;
                profit_per = 0;
                if (d1 != null)
                {
                    profit_per = (decimal)d1;
                }
                else
                {
                    profit_per = 0;
                }

                // A fixed pattern, so the sign does not follow the culture's percent format as "p"
                // does in the totals row.
                item.profit_per = profit_per.ToString("0.00%");


            }
        }

        /// <summary>
        /// Totals still parse the SQL-rounded text and use "p", so the totals row can be formatted
        /// differently from detail rows.
        /// </summary>
        protected override void HandleExportSumDatas(RptCustSaleQueryCusClsDTO sum)
        {
            decimal? profit_perd = decimal.Parse(sum.profit_per);
            string profit_per = ((decimal)profit_perd).ToString("p");
            sum.profit_per = profit_per;
        }
    }
}
