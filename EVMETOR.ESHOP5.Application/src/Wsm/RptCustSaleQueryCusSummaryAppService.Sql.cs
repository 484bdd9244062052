/*
 * Builds the SQL text and the SQL parameters for a per-customer sales and profit report.
 * GetSqlString starts from a fixed aggregate query over customers, sheet masters and sheet
 * details. It then builds a WHERE clause from the optional filter conditions, the operator's
 * branch grants and the price data rights, and splices that clause and the GROUP BY into the
 * query. GetParams reads the same condition keys with the same presence test and supplies the
 * values, so the two methods must change together: each @name that one appends needs a matching
 * parameter from the other. Each property of the result DTO has the name of a column the query
 * selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusSummaryAppService: BaseReportAppService<RptCustSaleQueryCusSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner query sums one row per customer. Cost and profit divide real_qty + send_qty by
            // tr1.item_qty when the item is a component of a combination item with combine_sta
            // '4', and by 1 otherwise; for example 12 units with item_qty 6 cost as 2. A null
            // cost_price falls back to fn_get_avg_cost for cost_amt, and returns always count
            // negative. sub_amt_tax strips tax as amount / (1 + tax): 10 units at 11.3 with tax
            // 0.13 give 100, and tax_amt is sml_amt minus that, so 113 - 100 = 13. The outer
            // select adds profit_per as avg_amt / sml_amt rounded to two places and returned as a
            // string, so 25 / 200 gives 0.13, a fraction and not a percent. A zero sml_amt yields
            // '0' instead of dividing. The {0} placeholder must receive the filters, the GROUP BY
            // and the closing of the derived table.
            string strSql = @" 
            select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
              SELECT  c.supcust_no AS sup_no ,  --客户编码
                      a.sup_name AS sup_name , ---客户名称
                      SUM(CASE c.trans_no
                            WHEN 'SO' THEN b.real_qty
                            ELSE 0
                          END) AS real_qty ,  --销售数量
                      ( SUM(CASE c.trans_no 
                            WHEN 'SO' THEN ( b.real_qty + ISNULL(b.send_qty, 0) )
                                            ELSE 0
                                          END) - SUM(CASE c.trans_no
                                                       WHEN 'RI'
                                                       THEN ( b.real_qty + ISNULL(b.send_qty, 0) )
                                                       ELSE 0
                                                     END) ) AS sml_qty ,---小计数量
                      SUM(CASE c.trans_no
                            WHEN 'RI' THEN b.real_qty
                            ELSE 0
                          END) * -1 AS return_qty , --退货数量
                     SUM(CASE c.trans_no
                                   WHEN 'SO' THEN b.real_qty * valid_price
                                   ELSE 0
                                 END) AS sub_amt ,  --销售金额
                     ( SUM(CASE c.trans_no
                             WHEN 'SO' THEN b.real_qty * valid_price
                             ELSE 0
                           END) - SUM(CASE c.trans_no
                                        WHEN 'RI' THEN b.real_qty * valid_price
                                        ELSE 0
                                      END) ) AS sml_amt ,--小计金额
                    SUM(CASE c.trans_no
                                  WHEN 'RI' THEN b.real_qty * valid_price
                                  ELSE 0
                                END) * -1 AS return_amt ,--退货金额
                    SUM(( CASE c.trans_no
                            WHEN 'RI' THEN -1
                            ELSE 1
                          END ) * ISNULL(b.send_qty, 0)) AS send_qty ,
                    SUM(( CASE c.trans_no
                            WHEN 'RI' THEN -1
                            ELSE 1
                          END ) * ISNULL(b.send_qty * valid_price, 0)) AS send_amt ,
                    SUM(CASE WHEN c.trans_no = 'CO'
                                          AND LEFT(c.voucher_no, 2) = 'SO' THEN b.real_qty
                                     ELSE 0
                                END) AS reverse_so_qty ,
                    SUM(CASE WHEN c.trans_no = 'CO'
                                  AND LEFT(c.voucher_no, 2) = 'SO'
                             THEN b.real_qty * valid_price
                             ELSE 0
                        END) AS reverse_so_amt ,
                    SUM(CASE WHEN c.trans_no = 'CO'
                                          AND LEFT(c.voucher_no, 2) = 'RI' THEN b.real_qty
                                     ELSE 0
                                END) * -1 AS reverse_ri_qty ,
                    SUM(CASE WHEN c.trans_no = 'CO'
                                  AND LEFT(c.voucher_no, 2) = 'RI'
                             THEN b.real_qty * valid_price
                             ELSE 0
                        END) * -1 AS reverse_ri_amt ,
                    SUM(CASE c.trans_no
                                  WHEN 'SO'
                                  --THEN ( ISNULL(( b.cost_price ), 0) * ( b.real_qty
                                  --                                       + ISNULL(b.send_qty, 0) ) )
                                  THEN ( ISNULL(( b.cost_price ), dbo.fn_get_avg_cost(b.item_no, c.branch_no)) * (( b.real_qty
                                                                      + ISNULL(b.send_qty, 0) )/isnull(tr1.item_qty,1)) )
                                  WHEN 'RI'
                                  THEN -( ISNULL(( b.cost_price ),
                                                 dbo.fn_get_avg_cost(b.item_no, c.branch_no))
                                          * (( b.real_qty + ISNULL(b.send_qty, 0) )/isnull(tr1.item_qty,1)) )
                                  ELSE 0
                                END) AS cost_amt ,  --成本金额
                    --SUM(( CASE c.trans_no
                    --                WHEN 'RI' THEN -1
                    --                WHEN 'SO' THEN 1
                    --                ELSE 0
                    --              END ) * ( b.sub_amt - ISNULL(( b.cost_price ),
                    --                                           dbo.fn_get_avg_cost(b.item_no,
                    --                                                              c.branch_no))
                    --                        * ( b.real_qty + ISNULL(b.send_qty, 0) ) )) AS avg_amt ,

                    SUM(( CASE c.trans_no WHEN 'RI' THEN -(
                                            ( b.sub_amt - ISNULL(( b.cost_price ),
                                                               dbo.fn_get_avg_cost(b.item_no,
                                                                                  c.branch_no))
                                            * (( b.real_qty + ISNULL(b.send_qty, 0) )/isnull(tr1.item_qty,1)) )
                                            )
                                    WHEN 'SO' THEN ( b.sub_amt - ISNULL(( b.cost_price ),
                                                               dbo.fn_get_avg_cost(b.item_no,
                                                                                  c.branch_no))
                                            * (( b.real_qty + ISNULL(b.send_qty, 0) )/isnull(tr1.item_qty,1)) )
                                    ELSE 0
                                  END ) ) AS avg_amt ,

                   SUM(CASE WHEN c.trans_no = 'SO'
                                    THEN b.real_qty * b.valid_price / ( 1 + b.tax )
                                    WHEN c.trans_no = 'RI'
                                    THEN b.real_qty * b.valid_price / ( 1 + b.tax ) * -1
                                    WHEN c.trans_no = 'CO'
                                         AND LEFT(c.voucher_no, 2) = 'SO'
                                    THEN b.real_qty * b.valid_price / ( 1 + b.tax )
                                    WHEN c.trans_no = 'CO'
                                         AND LEFT(c.voucher_no, 2) = 'RI'
                                    THEN b.real_qty * b.valid_price / ( 1 + b.tax ) * -1
                                                     ELSE 0
                                                END) AS sub_amt_tax , ---不含税售价金额
                    --profit_per = '0.00%' ,---毛利率
                  ( ( SUM(CASE c.trans_no
                                    WHEN 'SO' THEN b.real_qty * valid_price
                                    ELSE 0
                                  END) - SUM(CASE c.trans_no
                                               WHEN 'RI' THEN b.real_qty * valid_price
                                               ELSE 0
                                             END) )
                            - SUM(CASE WHEN c.trans_no = 'SO'
                                       THEN b.real_qty * b.valid_price / ( 1 + b.tax )
                                       WHEN c.trans_no = 'RI'
                                       THEN b.real_qty * b.valid_price / ( 1 + b.tax ) * -1
                                       WHEN c.trans_no = 'CO'
                                            AND LEFT(c.voucher_no, 2) = 'SO'
                                       THEN b.real_qty * b.valid_price / ( 1 + b.tax )
                                       WHEN c.trans_no = 'CO'
                                            AND LEFT(c.voucher_no, 2) = 'RI'
                                       THEN b.real_qty * b.valid_price / ( 1 + b.tax ) * -1
                                       ELSE 0
                                  END) ) AS tax_amt--税额
                   FROM    t_bd_supcust_info a 
                           inner join t_wm_sheet_master c on c.supcust_no = a.supcust_no
                           inner join t_wm_sheet_detail b on b.sheet_no = c.sheet_no
                           outer apply (  select top 1 tc.item_qty 
                                        from t_bd_item_info ti 
                                        join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                        where ti.combine_sta='4' and tc.item_no=b.item_no
                                     ) as tr1 
                            left join t_bd_item_info on t_bd_item_info.item_no = b.item_no 
                   {0}";
            // Collects every fragment that follows WHERE 1=1, so each piece must begin with AND.
            // The GROUP BY and the closing of the derived table are appended last.
            StringBuilder sbWhere = new StringBuilder();
            // Limits rows to sheets whose trans_no is SO or RI. It is applied together with the
            // approved-sheet and customer-flag conditions on the next two lines, whatever the
            // caller passes.
            sbWhere.Append(" AND (c.trans_no = 'SO' OR c.trans_no = 'RI') ");
            sbWhere.Append(" AND c.approve_flag = '1'");
            sbWhere.Append(" AND a.supcust_flag = 'C' ");
            // Each optional filter below uses the same test as GetParams. If this test is loosened
            // without changing GetParams, the SQL would reference a parameter that was never
            // supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Compares work_date against the datetime built in GetParams, not against the raw
                // string the caller sent.
                sbWhere.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams may widen this bound to 23:59:59 of the chosen day, or replace it with
                // the time argument, so the comparison is inclusive through the end of that day.
                sbWhere.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Uses LIKE because GetParams appends % to the trimmed value, which turns this
                // into a prefix match on the branch number.
                sbWhere.Append(" AND c.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the sheet's customer number, with % added in GetParams.
                sbWhere.Append(" AND c.supcust_no like  @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Filters individual detail lines by item prefix. A customer only appears in the
                // report when at least one of their lines matches.
                sbWhere.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))//分公司市场类型
            {
                // Only the first four characters of the sheet's branch number are compared with
                // branches whose class number starts with the given prefix.
                sbWhere.Append(" AND LEFT(c.branch_no, 4) IN ( SELECT    branch_no FROM      t_bd_branch_info WHERE     branch_clsno LIKE @branch_area )");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))//客户类型
            {
                // Keeps sheets whose customer is a C-flagged customer with a class number starting
                // with the given prefix.
                sbWhere.Append(" AND c.supcust_no IN ( SELECT    supcust_no FROM      t_bd_supcust_info WHERE     supcust_flag = 'C' AND supcust_clsno LIKE @supcust_clsno )");
            }

            // The returned string is placed straight into the SQL below. In the head-branch case
            // it is used as a single value after "=", and in the area case it is used as an IN
            // list.
            var grantedBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // When the operator id equals "1001", no branch fragment is added at all, so that
            // operator sees every branch.
            if (currentOperId != "1001")//当前用户不为最高权限管理员 1001。
            {
                if (currentBranchNo != "0000")//操作人所属机构不为0000
                {
                    if (!string.IsNullOrEmpty(grantedBranchNos))
                    {
                        if (IsBranchHeader(currentBranchNo)) //且权限窗口机构为总部
                        {
                            // Keeps sheets whose four-character branch prefix belongs to a branch
                            // with branch_header equal to the granted value, or to a trade_type
                            // '1' branch whose number equals it.
                            sbWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantedBranchNos + " or (trade_type = '1' and branch_no =" + grantedBranchNos + ") )");
                        }
                        else//权限窗口机构不为总部
                        {
                            // Restricts the four-character branch prefix to exactly the granted
                            // value.
                            sbWhere.Append(" AND left(c.branch_no,4)=" + grantedBranchNos);
                        }
                    }
                    else//任何机构都没权限
                    {
                        // Always false, so the query still runs but returns no rows when no branch
                        // is granted.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//操作人所属机构为0000
                {
                    if (!string.IsNullOrEmpty(grantedBranchNos))
                    {
                        // Keeps the granted branch prefixes, and the next line removes any prefix
                        // that belongs to a trade_type '1' branch.
                        sbWhere.Append(" AND left(c.branch_no,4) IN(" + grantedBranchNos + ")");
                        sbWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantedBranchNos))
                    {
                        // The granted list is only checked for emptiness here. The filter keeps
                        // prefixes of branches whose header is '0000' and whose trade_type is not
                        // '1'.
                        sbWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            // CheckDataGrant fills dataRightType and grantfd through out parameters. They are read
            // only when price data authorization is on and the grant check succeeds.
            DataRightType dataRightType;
            string grantfd;
            var havePriceDataAuthorization = this.UsePriceDataAuthorization();
            var dataGrantValue = this.CheckDataGrant(currentOperId, out dataRightType, out grantfd);
            // If price data authorization is off, no brand or category restriction is added.
            if (havePriceDataAuthorization)
            {
                if (dataGrantValue)//有权限
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // A value of "1" compares the full item_brand. Any other value, including
                        // the default "0", compares the first two characters or the first
                        // character. For example, a grant of '12' matches a brand '1234'.
                        string brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level == "1")
                        {
                            // grantfd is inserted into IN(...) as it is, so it must already be a
                            // comma-separated list in SQL literal form.
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantfd);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantfd);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Uses the same two-character or one-character prefix match as the
                        // non-full brand case, here on item_clsno. Data right types other than
                        // Brand and Category add no filter.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantfd);
                    }
                }
                else
                {
                    // A price data check that fails returns no rows through the always-false
                    // condition.
                    sbWhere.Append(" AND 1=2");
                }
            }


            // This text closes the derived table that the outer select opens and names it a. It
            // has to be the last fragment, because any AND appended after it would fall outside
            // the WHERE.
            sbWhere.Append(" group by c.supcust_no,a.sup_name)a");
            // sbWhere already holds the fixed filters at this point. WHERE 1=1 lets every fragment
            // begin with AND.
            var strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // Fills the single {0} slot. Literal braces added to strSql would make this call
            // throw.
            string result = string.Format(strSql,strWhere);
           
            return result;
        }

        /// <summary>
        /// Builds values for the placeholders GetSqlString may emit, using the same keys and the
        /// same presence test. time is only used to cap the end date when it falls on today or
        /// later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If conversion yields null, the value falls back to midnight on 1 January 1900,
                // which leaves the range effectively open at the start.
                DateTime? de = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1,1, 00, 00, 00);
                if (de != null) {
                    beginDate = de.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The fallback for a null conversion is 1 January 9999, which leaves the range
                // effectively open at the end.
                DateTime? de = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 00, 00, 00);
                if (de != null)
                {
                    // An end date of today's midnight or later, with time supplied, is replaced by
                    // time itself, so the range ends at that moment rather than at the end of the
                    // day.
                    if (DateTime.Compare(de.Value, DateTime.Now.Date) >= 0 && time!=null)
                    {
                        endDate =time.Value;
                    }
                    else {
                        // Adds 23:59:59 to the given value. A date at midnight becomes 23:59:59 of
                        // that day, but a value carrying 10:00 would become 09:59:59 of the next
                        // day.
                        DateTime deLocal = de.Value;
                        DateTime deHours = deLocal.AddHours(23);
                        endDate = deHours.AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trims the input and appends %, so "01" matches any branch number starting with
                // 01, as the LIKE in GetSqlString expects.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Same prefix pattern for the customer number.
                paraList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Same prefix pattern for the item number.
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))//分公司市场类型
            {
                // Prefix pattern for the branch class number used in the branch_area subquery.
                paraList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))//客户类型
            {
                // Prefix pattern for the customer class number used in the supcust_clsno subquery.
                paraList.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            // An empty list is returned when no optional filter is present. In that case the SQL
            // from GetSqlString contains no @ placeholders.
            return paraList;
        }

    }

    /// <summary>
    /// 客户销售盈亏查询结果DTO
    /// </summary>
    public class RptCustSaleQueryCusSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sml_qty { get; set; }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_amt { get; set; }
        /// <summary>
        /// 不含税售价金额
        /// </summary>
        public decimal? sub_amt_tax { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 赠品数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 赠品金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? avg_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
    }

}
