/*
 * Summarizes sales by member card type: member count, sales amount, gross profit, profit rate and
 * each type's share of the amount. GetSqlString builds a grouped query whose inner derived table
 * totals each card's PT flow rows; {0} filters those flow rows and {1} filters the outer member
 * join. The conditions depend on the request conditions, the operator's branch grants, area card
 * types and system settings. GetParams supplies the values for the placeholders these conditions
 * use. After base.Query returns the rows, Query fills profit_rate and amt_rate in memory, because
 * the SQL only emits them as 0.0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipTypeContributionRateAppService : BaseReportAppService<RptVipTypeContributionRateDTO>
    {
        /// <summary>
        /// Gives the comma-separated card-type list used to restrict members when area management
        /// applies.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipTypeContributionRateAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Sign rule: flow rows with db_no '+' are negated and all other rows count as
            // positive, and cost uses the same sign on real_qty. A '-' row of amount 100, qty 2
            // and cost 30 adds 100 to sale_amt and 40 to profit. A '+' row of 50, qty 1 and cost
            // 30 adds -50 and -20. The outer query starts from the type table, so a type with no
            // members still yields a row with vip_qty 0 unless a where2 condition on d or e
            // removes it.
            string template = @"
SELECT  [type_name] ,
        COUNT(d.card_id) AS vip_qty ,
        SUM(ISNULL(temptb.sale_amt, 0)) AS sale_amt ,
        SUM(ISNULL(temptb.sale_profit, 0)) AS sale_profit,
        0.0 AS profit_rate,
        0.0 AS amt_rate
FROM    dbo.t_rm_vip_type
        LEFT JOIN t_rm_vip_info d ON t_rm_vip_type.[type_id] = d.card_type
        LEFT JOIN t_bd_branch_info e ON d.branch_no = e.branch_no
        LEFT JOIN ( SELECT  c.card_id ,
                            SUM(CASE WHEN a.db_no = '+' THEN -a.sheet_amt
                                     ELSE a.sheet_amt
                                END) AS sale_amt ,
                            SUM(CASE WHEN a.db_no = '+' THEN -a.sheet_amt
                                     ELSE a.sheet_amt
                                END)
                            - SUM(( CASE WHEN a.db_no = '+' THEN -a.real_qty
                                         ELSE a.real_qty
                                    END ) * a.cost_price) AS sale_profit
                    FROM    t_im_flow a
                            LEFT JOIN ( SELECT DISTINCT
                                                flow_no ,
                                                ISNULL(card_id, '') AS card_id
                                        FROM    t_rm_payflow
                                        WHERE   ISNULL(card_id, '') <> ''
                                      ) AS b ON b.flow_no = a.voucher_no
                            INNER JOIN t_rm_vip_info c ON b.card_id = c.card_id
                    {0}
                    GROUP BY c.card_id
                  ) temptb ON d.card_id = temptb.card_id
                 {1}
GROUP BY [type_name] ";


            StringBuilder where1 = new StringBuilder();
            // The PT filter is always present, so where1 is never empty and the inner query always
            // has a WHERE.
            where1.Append(" AND a.trans_no IN ( 'PT' )");
            StringBuilder where2 = new StringBuilder();


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // These date conditions mirror the checks in GetParams, so @beginDate and @endDate
                // are referenced only when they are also supplied.
                where1.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where1.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where1.Append(" AND c.branch_no LIKE @branch_no");
                // The same @branch_no prefix limits both the card owners inside the flow totals
                // and the members counted outside.
                where2.Append(" AND d.branch_no LIKE @branch_no");
            }

            // where holds the operator's granted branch codes as SQL text; cardTypes is non-empty
            // when area-based card types apply.
            string where = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            // Flow-level branch restrictions apply only when vip_otherbranch_qty is not "1" and
            // the operator is not 1001.
            if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") != "1" && currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(cardTypes))
                {
                    where1.Append(" and c.card_type in (" + cardTypes + ") ");
                }
                else if ((currentBranchNo != "0000" || currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(where))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, the first four characters of the flow branch
                            // must belong to a branch under that header, or be the header itself
                            // with trade_type '1'.
                            where1.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + where + " or (trade_type = '1' and branch_no =" + where + ") )");
                        }
                        else
                        {
                            where1.Append(" AND left(a.branch_no,4) IN(" + where + ")");
                        }
                    }
                    else
                    {
                        // An empty grant list yields no flow rows instead of all of them.
                        where1.Append(" AND 1=2");
                    }
                }
            }

            // Member-level restrictions in where2 are evaluated independently of where1 and are
            // also skipped for operator 1001.
            if (currentOperId != "1001")
            {                
                // The salesman filter replaces all other member restrictions when sale_flag is
                // true; GetParams adds @sale_id in exactly that case.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    where2.Append(" and( d.sale_id = @sale_id ) ");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(cardTypes))
                    {
                        where2.Append(" and d.card_type in (" + cardTypes + ") ");
                    }
                    else if (!string.IsNullOrEmpty(where))
                    {
                        where2.Append(" AND left(e.branch_no,4) IN(" + where + ")");
                    }
                    else
                    {
                        where2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(cardTypes))
                    {
                        where2.Append(" and d.card_type in (" + cardTypes + ") ");
                    }
                    else if (currentBranchTradeType == "1")
                    {
                        // The IsVipOnly key must be in conditions on these paths; reading a
                        // missing key from the dictionary throws KeyNotFoundException.
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            // With IsVipOnly "0", members of any branch whose isviponly is '0' are
                            // included, as are members of branches under the current header.
                            where2.Append(" AND ( e.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + where + " or (trade_type = '1' and branch_no =" + where + ") ) )");
                        }
                        else
                        {
                            where2.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + where + " or (trade_type = '1' and branch_no =" + where + ") )");
                        }
                    }
                    else
                    {
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            where2.Append(" AND e.isviponly='0'");
                        }
                        else
                        {
                            // With IsVipOnly other than "0", members must belong to an isviponly
                            // '1' branch and be in the grant list.
                            where2.Append(" AND e.isviponly='1'");
                            where2.Append(" AND d.branch_no IN(" + where + ")");
                        }
                    }
                }

            }            

            // Each fragment begins with AND, so "1=1" gives it something to attach to.
            var whereStr1 = where1.Length > 0 ? string.Format(" WHERE 1=1 {0}", where1.ToString()) : "";
            var whereStr2 = where2.Length > 0 ? string.Format(" WHERE 1=1 {0}", where2.ToString()) : "";
            var sql = string.Format(template, whereStr1, whereStr2);

            return sql;
        }

        /// <summary>
        /// Total profit_rate is computed from the summed columns with a zero guard. The total
        /// amt_rate is not listed here, so it is left out of the totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(vip_qty) AS vip_qty,SUM(sale_amt) AS sale_amt,SUM(sale_profit) AS sale_profit,
                    (CASE SUM(sale_amt) WHEN 0 THEN 0 ELSE SUM(sale_profit)/SUM(sale_amt) END) AS profit_rate";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    beginDate = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                parms.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") && conditions["sale_id"] != null) ? conditions["sale_id"].ToString() : ""));
            }
            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "type_name asc";
        }

        /// <summary>
        /// Runs the base query, then fills the two rate columns from the returned rows.
        /// </summary>
        public override List<RptVipTypeContributionRateDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions,string currentOperId ,string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptVipTypeContributionRateDTO> retObj = base.Query(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // LINQ Sum skips null amounts. The denominator covers only the rows returned for this
            // position range, so amt_rate is a share within those rows.
            decimal? countSum = retObj.Sum(e => e.sale_amt);
            foreach (var row in retObj)
            {
                // Example: a row with sale_amt 300 and sale_profit 60 gets 0.2; a null or zero
                // amount gives 0 instead of dividing.
                row.profit_rate =  (row.sale_amt==null||row.sale_amt==0)?0:(row.sale_profit / row.sale_amt);
                // Example: rows of 300 and 100 give a countSum of 400 and amt_rate values of 0.75
                // and 0.25. A null or zero countSum gives 0 for every row.
                row.amt_rate = (!countSum.HasValue || countSum.Value == 0) ? 0 : (row.sale_amt / countSum);               
            }
            return retObj;
        }
    }

	    /// <summary>
	    /// Row shape for the card-type report: vip_qty holds COUNT of member cards, and the two
	    /// rates arrive as 0.0 from SQL until Query fills them.
	    /// </summary>
	    public class RptVipTypeContributionRateDTO : BaseReportDTO
    {
        public string type_name { get; set; }
        public int? vip_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sale_profit { get; set; }
        public decimal? profit_rate { get; set; }
        public decimal? amt_rate { get; set; }     
    }
}
