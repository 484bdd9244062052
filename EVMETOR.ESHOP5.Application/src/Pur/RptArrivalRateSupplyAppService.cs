/*
 * Builds a per-supplier report on approved purchase order sheets, comparing ordered and received
 * quantities and amounts. GetSqlString puts optional filters into a grouped query that joins the
 * sheet master and detail tables. GetParams supplies the values for its placeholders,
 * GetSumSqlString lists the totals columns and GetDefaultSort orders rows by supplier.
 * GetSqlString and GetParams test each condition key the same way, so every placeholder written
 * into the SQL gets a parameter and no parameter is added without its placeholder. The property
 * names of RptArrivalRateSupplyDTO match the query's column aliases.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

    public class RptArrivalRateSupplyAppService : BasePurchaseReportAppService<RptArrivalRateSupplyDTO>
    {
        /// <summary>
        /// Builds the query text from the conditions and the operator's branch rights; the values
        /// for its placeholders come from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} takes the WHERE clause. real_rat is the sum of order_qty divided by the sum of
            // real_qty, forced to 0 when real_qty sums to zero so there is no divide-by-zero.
            // tax_amt takes the tax out of a tax-inclusive amount: a line of 113 at tax 0.13 gives
            // 113*0.13/1.13 = 13.
            string format = @"--mainWith AS
                        (
                               SELECT   t_pm_sheet_master.supcust_no,  
                                        dbo.fn_get_sup_name(t_pm_sheet_master.supcust_no,'S') as sup_name ,
                                        sum(t_pm_sheet_detail.real_qty) as real_qty,  
                                        sum(t_pm_sheet_detail.real_qty*t_pm_sheet_detail.valid_price) as real_amt,
                                        sum(t_pm_sheet_detail.order_qty) as order_qty,
                                        (case sum(t_pm_sheet_detail.real_qty) when 0 then 0
                                        else (sum(t_pm_sheet_detail.order_qty))/
                                        sum(t_pm_sheet_detail.real_qty)end) as real_rat,
                                        sum(t_pm_sheet_detail.order_qty*t_pm_sheet_detail.valid_price) as order_amt,
                                        sum(t_pm_sheet_detail.real_qty - t_pm_sheet_detail.order_qty) as unreal_qty, sum((t_pm_sheet_detail.real_qty-t_pm_sheet_detail.order_qty)*t_pm_sheet_detail.valid_price) as unreal_amt,--未到货金额
                                        sum(t_pm_sheet_detail.real_qty * t_pm_sheet_detail.valid_price * t_pm_sheet_detail.tax / (1 + t_pm_sheet_detail.tax)) as tax_amt, 
                                        sum(t_pm_sheet_detail.real_qty * (t_pm_sheet_detail.sale_price - t_pm_sheet_detail.valid_price)) as plus_amt
                                        FROM  t_pm_sheet_detail,   
                                        t_pm_sheet_master
                              {0}

                              Group by   t_pm_sheet_master.supcust_no
                        )


                          ";


            // ------ [拼接where-begin] ------ //
            StringBuilder sbWhere = new StringBuilder();
            // These clauses are always added. They join each detail row to its master sheet and
            // keep only approved sheets of type PO.
            sbWhere.Append(" AND ( t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) \r\n                              and  ( t_pm_sheet_master.trans_no = 'PO') AND  ( t_pm_sheet_master.approve_flag='1')\r\n                         \r\n\r\n                            ");

            // ------ [beginDate开始时间] ------ //
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The placeholder is only written when beginDate is non-blank after trimming.
                // GetParams uses the same test, so the two stay in step.
                sbWhere.Append("  AND t_pm_sheet_master.work_date >= @beginDate");
            }

            // ------ [endDate结束时间] ------ //
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_pm_sheet_master.work_date <= @endDate ");
            }

            // ------ [supcust_no供应商] ------ //
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing %, so this is a prefix match: S01 matches S01 and
                // S0123.
                sbWhere.Append(" AND t_pm_sheet_master.supcust_no LIKE @supcust_no");
            }

            // ------ [item_no商品编号] ------ //
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_pm_sheet_detail.item_no LIKE @item_no");
            }
            
            // ------ [sheet_no单号] ------ //
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_pm_sheet_master.sheet_no LIKE @sheet_no");
            }

            // Sheets with order_status 3 are left out unless orderStop is present and is something
            // other than blank or 0.
            if (!conditions.Keys.Contains("orderStop") || string.IsNullOrEmpty(conditions["orderStop"].ToObject<string>().Trim()) || conditions["orderStop"].ToObject<string>().Trim() == "0")
            {
                sbWhere.Append(" and t_pm_sheet_master.order_status <> 3  ");
            }


            // ------ [branch_no门店编号] ------ //
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_pm_sheet_master.branch_no like @branch_no");
            }
            // The branch list is pasted straight into the IN clause, so it must already be SQL
            // list syntax.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips the branch restriction and sees all branches.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranch))
                {
                    // Only the first four characters of branch_no are compared with the granted
                    // list.
                    sbWhere.Append(" AND left(t_pm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                }
                else
                {
                    // Any other operator with no granted branches gets a false condition, so the
                    // report is empty.
                    sbWhere.Append(" AND 1=2");
                }
            }
            // WHERE 1=1 lets every appended clause begin with AND.
            string whereSql = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string sql = string.Format(format, whereSql);
            return sql;
        }


        /// <summary>
        /// Column list for the totals row. sup_name and real_rat are not listed, so the totals row
        /// has no values for them.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt ,SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,
                     SUM(order_amt) AS order_amt,SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt

                   ";
        }

        /// <summary>
        /// The time argument is used only for the end date. Each key is checked exactly as in
        /// GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();


            // ------ [beginDate开始时间] ------ //
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token cannot be read as a DateTime the value is null, and the early
                // default below is used instead.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDateTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            // ------ [endDate结束时间] ------ //
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // This far-future default is kept when the token yields no date.
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and time is supplied, time is the upper
                    // bound instead of the end of the chosen day.
                    int cmp = DateTime.Compare(endDate.Value, DateTime.Now.Date);
                    if (cmp >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        var top = endDate.Value;
                        var t1 = top.AddHours(23);
                        // Otherwise the bound is 23:59:59 on the end date, so a date given at
                        // midnight still takes in that whole day.
                        var t2 = t1.AddMinutes(59).AddSeconds(59);
                        endDateTime = t2;
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDateTime));
            }

            // ------ [supcust_no供应商] ------ //
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and % is appended to match the LIKE prefix filter; the same
                // pattern is used for item, sheet and branch below.
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            // ------ [item_no商品编号] ------ //
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            
            //--单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            // ------ [branch_no门店编号] ------ //
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>
        /// Supplier code is the only grouping column, so it gives each row a unique sort key.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
    }

    /// <summary>
    /// One row of the report per supplier.
    /// </summary>
    public class RptArrivalRateSupplyDTO : BaseReportDTO
    {


        public string supcust_no { get; set; }


        public string sup_name { get; set; }


        /// <summary>
        /// The quantity and amount properties are nullable so they can take the query's sums.
        /// </summary>
        public decimal? real_qty { get; set; }


        public decimal? real_amt { get; set; }


        public decimal? plus_amt { get; set; }

        public decimal? tax_amt { get; set; }


        public decimal? order_qty { get; set; }


        public decimal? order_amt { get; set; }


        public decimal? unreal_qty { get; set; }


        public decimal? unreal_amt { get; set; }


        /// <summary>
        /// Sum of order_qty divided by sum of real_qty, or 0 when real_qty sums to zero.
        /// </summary>
        public decimal? real_rat { get; set; }
    }

}
