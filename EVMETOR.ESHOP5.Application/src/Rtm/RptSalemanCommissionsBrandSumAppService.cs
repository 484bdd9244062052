/*
 * Produces the same commission figures as the brand report but groups only by store and
 * salesperson, so each row's dpfm_amt is the sum across that person's brands. The WHERE clause is
 * borrowed from RptSalemanCommissionsBrandAppService.CommissionWhere, so a change there changes
 * both reports. GetParams therefore has to keep supplying every parameter that clause can name,
 * including item_clsno and item_brand, even though this query does not output them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsBrandSumAppService : BaseReportAppService<RptSalemanCommissionsBrandSumDTO>
    {
        /// <summary>
        /// 品牌业务员提成按门店（四位）、营业员合计（同类别提成合计 RptSalemanCommissionsClassSum），条件同品牌业务员提成
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Item info b is still inner-joined because the shared clause refers to b.item_clsno
            // and b.item_brand. This also drops unknown items, so totals agree with the brand
            // report. Example: brand X 200 at 0.05 and brand Y 100 at 0.1 give one row with
            // sale_money 300 and dpfm_amt 20.
            string sqlTemple = @"
 SELECT br.branch_no ,
        br.branch_name ,
        sale_man = a.sale_man ,
        sale_name = ISNULL(sm.sale_name, '默认营业员') ,
        SUM(( CASE a.sell_way WHEN 'B' THEN ( ( -1 ) * a.sale_money ) ELSE a.sale_money END ) * ISNULL(a.brand_rate, 0)) AS dpfm_amt ,
        SUM(( CASE a.sell_way WHEN 'B' THEN ( ( -1 ) * a.sale_money ) ELSE a.sale_money END )) AS sale_money ,
        SUM(( CASE a.sell_way WHEN 'B' THEN ( ( -1 ) * a.sale_qnty ) ELSE a.sale_qnty END )) AS sale_qty
 FROM   t_rm_saleflow a
        INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
        INNER JOIN t_bd_branch_info br ON br.branch_no = SUBSTRING(a.branch_no,1, 4)
        LEFT JOIN t_rm_saleman sm ON sm.sale_id = a.sale_man
{0}
GROUP BY br.branch_no,a.sale_man,sm.sale_name,br.branch_name";
            // The clause is built on a newly constructed brand-report object, not on this
            // instance, so whatever state its base methods read comes from that object.
            return string.Format(sqlTemple, new RptSalemanCommissionsBrandAppService().CommissionWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        /// <summary>
        /// Creates the same parameter set as the brand report, under the same presence test as the
        /// shared clause.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date;
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date;
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // An end day of today or later with a supplied time uses that time. Otherwise
                    // day D becomes D 23:59:59.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man")
                && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }

        /// <summary>
        /// Total-row columns, using the select's aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
    /// <summary>
    /// Property names match the query's aliases. It is the brand row without the brand columns.
    /// </summary>
    public class RptSalemanCommissionsBrandSumDTO : BaseReportDTO
    {

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public string sale_name { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }


    }
}
