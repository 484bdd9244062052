/*
 * Builds the T-SQL text for a customer-by-item sales report over approved sale (SO) and return
 * (RI) sheets, plus the select list used for its totals row. GetSqlString fills the single {0}
 * slot of a nested query with one string that carries the WHERE clause, the GROUP BY and the
 * closing of the derived table, so those three pieces must stay together and in that order.
 * Filters are added in turn from three sources: fixed sheet rules, optional request conditions
 * referenced as named parameters, and operator rights on branches and on item brand or category,
 * which are spliced in as SQL text. GetSumSqlString totals the same column aliases.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusItemAppService : BaseReportAppService<RptCustSaleQueryCusItemDTO>
    {
        /// <summary>
        /// Returns the full report query as text and binds no values itself; the conditions only
        /// decide which clauses appear, while the operator, branch and area arguments drive the
        /// branch-right filter further down.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                               string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                               bool isAreaLogin, string currentAreaNo)
        {
            // Inner query rolls sheet lines up per customer, item, barcode and dates, adding SO
            // lines and subtracting RI lines: 10 sold and 2 returned at valid_price 5 give sub_amt
            // 50, return_amt -10, sml_amt 40. Line cost is cost_price, or the branch average cost
            // when null, times (real_qty+send_qty)/tr1.item_qty, with item_qty 1 when no
            // combination row matches; cost 4, 12 units and item_qty 6 give 8. Net of tax divides
            // by 1+tax, so 113 at 0.13 gives 100 net and tax_amt 13. The outer select returns
            // avg_amt/sml_amt rounded to two places as text, '0' when sml_amt is 0.
            string DataSql = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
              SELECT  t_wm_sheet_master.supcust_no AS sup_no ,  --客户编码
                      t_bd_supcust_info.sup_name AS sup_name ,--客户名称  
                      t_wm_sheet_detail.item_no AS item_no , --款号 
                      a.item_name AS item_name ,--品名  
                      a.item_subno AS item_sub ,--自编码
                      -- '' as order_man , ---业务员编码 
                      -- '' as oper_name,---业务员名称
                      a.sale_tax ,
                      a.item_brand ,
                      a.item_clsno ,
                      a.price ,
                      a.sale_price ,item_picture=max(a.item_picture),
                      SUM(CASE t_wm_sheet_master.trans_no
                            WHEN 'SO' THEN t_wm_sheet_detail.real_qty
                            ELSE 0
                          END) AS real_qty , ---销售数量
                     ( SUM(CASE t_wm_sheet_master.trans_no
                                     WHEN 'SO'
                                     THEN ( t_wm_sheet_detail.real_qty
                                            + ISNULL(t_wm_sheet_detail.send_qty, 0) )
                                     ELSE 0
                                   END) - SUM(CASE t_wm_sheet_master.trans_no
                                                WHEN 'RI'
                                                THEN ( t_wm_sheet_detail.real_qty
                                                       + ISNULL(t_wm_sheet_detail.send_qty, 0) )
                                                ELSE 0
                                              END) ) AS sml_qty , --小计金额
                     SUM(CASE t_wm_sheet_master.trans_no
                           WHEN 'RI' THEN t_wm_sheet_detail.real_qty
                           ELSE 0
                         END) * -1 AS return_qty , ---退货数量 
                     SUM(CASE t_wm_sheet_master.trans_no
                                   WHEN 'SO' THEN t_wm_sheet_detail.real_qty * valid_price
                                   ELSE 0
                                 END) AS sub_amt ,  --销售金额
                     SUM(CASE t_wm_sheet_master.trans_no
                           WHEN 'SO' THEN t_wm_sheet_detail.real_qty * valid_price
                           ELSE 0
                         END) - SUM(CASE t_wm_sheet_master.trans_no
                                                  WHEN 'RI'
                                                  THEN t_wm_sheet_detail.real_qty * valid_price
                                                  ELSE 0
                                                END) AS sml_amt ,--小计金额
                     SUM(CASE t_wm_sheet_master.trans_no
                           WHEN 'RI' THEN t_wm_sheet_detail.real_qty * valid_price
                           ELSE 0
                         END) * -1 AS return_amt ,---退货金额
                     SUM(( CASE t_wm_sheet_master.trans_no
                                     WHEN 'RI' THEN -1
                                     ELSE 1
                                   END ) * ISNULL(t_wm_sheet_detail.send_qty, 0)) AS send_qty ,
                     SUM(( CASE t_wm_sheet_master.trans_no
                             WHEN 'RI' THEN -1
                             ELSE 1
                           END ) * ISNULL(t_wm_sheet_detail.send_qty * valid_price, 0)) AS send_amt ,
                     SUM(CASE t_wm_sheet_master.trans_no
                                   WHEN 'SO'
                                   THEN ( ISNULL(( t_wm_sheet_detail.cost_price ),
                                                 dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,
                                                                     t_wm_sheet_master.branch_no))
                                          * (( t_wm_sheet_detail.real_qty
                                              + ISNULL(t_wm_sheet_detail.send_qty, 0) )/isnull(tr1.item_qty,1)) )
                                   WHEN 'RI'
                                   THEN -( ISNULL(( t_wm_sheet_detail.cost_price ),
                                                                dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,
                                                                                    t_wm_sheet_master.branch_no))
                                                         * (( t_wm_sheet_detail.real_qty
                                                             + ISNULL(t_wm_sheet_detail.send_qty, 0) )/isnull(tr1.item_qty,1)) )
                                                 ELSE 0
                                               END) AS cost_amt ,  --成本金额
                     SUM(( CASE t_wm_sheet_master.trans_no
                                     WHEN 'RI' THEN -1
                                     WHEN 'SO' THEN 1
                                     ELSE 0
                                   END ) * ( t_wm_sheet_detail.sub_amt
                                             - ISNULL(( t_wm_sheet_detail.cost_price ),
                                                      dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,
                                                                          t_wm_sheet_master.branch_no))
                                                 * (( t_wm_sheet_detail.real_qty
                                                 + ISNULL(t_wm_sheet_detail.send_qty, 0) )/isnull(tr1.item_qty,1)) )) AS avg_amt ,
                     SUM(CASE WHEN t_wm_sheet_master.trans_no = 'SO'
                              THEN t_wm_sheet_detail.real_qty
                                   * t_wm_sheet_detail.valid_price / ( 1
                                                                       + t_wm_sheet_detail.tax )
                              WHEN t_wm_sheet_master.trans_no = 'RI'
                               THEN t_wm_sheet_detail.real_qty
                                           * t_wm_sheet_detail.valid_price / ( 1
                                                                               + t_wm_sheet_detail.tax )
                                           * -1
                                      WHEN t_wm_sheet_master.trans_no = 'CO'
                                           AND LEFT(t_wm_sheet_master.voucher_no, 2) = 'SO'
                                      THEN t_wm_sheet_detail.real_qty
                                          * t_wm_sheet_detail.valid_price / ( 1 + t_wm_sheet_detail.tax )
                                      WHEN t_wm_sheet_master.trans_no = 'CO'
                                           AND LEFT(t_wm_sheet_master.voucher_no, 2) = 'RI'
                                      THEN t_wm_sheet_detail.real_qty
                                           * t_wm_sheet_detail.valid_price / ( 1 + t_wm_sheet_detail.tax )* -1
                                      ELSE 0
                                 END) AS sub_amt_tax ,--不含税售价金额
                  -- profit_per = '0.00%' ,---毛利率
                   ( SUM(CASE t_wm_sheet_master.trans_no
                           WHEN 'SO' THEN t_wm_sheet_detail.real_qty * valid_price
                           ELSE 0
                         END) - SUM(CASE t_wm_sheet_master.trans_no
                                      WHEN 'RI'
                         THEN t_wm_sheet_detail.real_qty * valid_price ELSE 0 END)
                                   - SUM(CASE WHEN t_wm_sheet_master.trans_no = 'SO'
                                              THEN t_wm_sheet_detail.real_qty
                                                   * t_wm_sheet_detail.valid_price / ( 1
                                                                                       + t_wm_sheet_detail.tax )
                                              WHEN t_wm_sheet_master.trans_no = 'RI'
                                              THEN t_wm_sheet_detail.real_qty
                         * t_wm_sheet_detail.valid_price / ( 1+ t_wm_sheet_detail.tax )* -1
                                              WHEN t_wm_sheet_master.trans_no = 'CO'
                                                   AND LEFT(t_wm_sheet_master.voucher_no, 2) = 'SO'
                                              THEN t_wm_sheet_detail.real_qty
                                                   * t_wm_sheet_detail.valid_price / ( 1+ t_wm_sheet_detail.tax )
                                              WHEN t_wm_sheet_master.trans_no = 'CO'
                                                   AND LEFT(t_wm_sheet_master.voucher_no, 2) = 'RI'
                                              THEN t_wm_sheet_detail.real_qty
                                                   * t_wm_sheet_detail.valid_price / ( 1 + t_wm_sheet_detail.tax )* -1
                         ELSE 0
                                         END) ) AS tax_amt , --税额
                   t_wm_sheet_detail.item_barcode ,
                   CONVERT(VARCHAR(10), t_wm_sheet_detail.produce_date, 121) AS produce_date ,
                   CONVERT(VARCHAR(10), t_wm_sheet_detail.valid_date, 121) AS valid_date
           FROM t_bd_item_info a 
                inner join t_bd_supcust_info on 1=1
                inner join t_wm_sheet_master on t_wm_sheet_master.supcust_no = t_bd_supcust_info.supcust_no
                inner join t_wm_sheet_detail on t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no
                outer apply (  select top 1 tc.item_qty 
                            from t_bd_item_info ti 
                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                            where ti.combine_sta='4' and tc.item_no=a.item_no
                            ) as tr1 
            {0}";
            // Collects everything that follows WHERE 1=1, so every clause appended here must begin
            // with AND.
            StringBuilder sbWhere = new StringBuilder();
            // This is the only link between item table a and the sheet lines, because the FROM
            // clause joins a to nothing; without it every item would pair with every line.
            sbWhere.Append(" AND a.item_no = t_wm_sheet_detail.item_no");
            // Keeps only SO and RI sheets, the two types the signed sums in the query tell apart.
            sbWhere.Append(" AND (t_wm_sheet_master.trans_no = 'SO' OR t_wm_sheet_master.trans_no = 'RI')");
            sbWhere.Append(" AND t_wm_sheet_master.approve_flag = '1' ");
            sbWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            // Each optional condition adds its clause only when the key exists and its value is
            // non-blank after trimming; the clause names a parameter of the same name instead of
            // embedding the value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_detail.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the sheet's branch number with the
                // branches whose class matches the area pattern.
                sbWhere.Append(" AND LEFT(t_wm_sheet_master.branch_no, 4) IN (SELECT  branch_no FROM    t_bd_branch_info WHERE   branch_clsno LIKE @branch_area )");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // The customer class filter reads the customer table again, still limited to rows
                // flagged 'C'.
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no IN (SELECT  supcust_no FROM    t_bd_supcust_info WHERE   supcust_flag = 'C' AND supcust_clsno LIKE @supcust_clsno )");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // A barcode filter still keeps lines whose barcode is NULL.
                sbWhere.Append(" AND ( t_wm_sheet_detail.item_barcode LIKE @item_barcode OR t_wm_sheet_detail.item_barcode IS NULL)");
            }
            // grantBranch is spliced into the SQL below as text, so it must already be a valid SQL
            // expression or list; when it is empty, AND 1=2 makes the report return no rows rather
            // than leaving it unfiltered.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips the whole branch restriction.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch header sees branches whose header is grantBranch plus the
                        // granted branch itself when its trade_type is '1'; any other branch sees
                        // only the prefix equal to grantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at head office: only prefixes in the granted list, and never a
                    // branch of trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Head office without area login keeps prefixes whose header is '0000' and
                        // whose trade_type is not '1'; here the grant list only decides whether
                        // any rows come back.
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            // CheckDataGrant reports through its out arguments the kind of data right and the list
            // text used in the IN clauses below.
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType dataType;
            string dataByLevel;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out dataType, out dataByLevel);
            // Price data rights apply only when this setting is on; then an operator without a
            // grant gets no rows, and a grant of a type other than brand or category adds no
            // filter.
            if (usePriceDataAuthorization)
            {
                if (hasGrant)
                {
                    if (dataType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // With brand_one_level_6bit set to '1' a brand must match an entry of
                        // dataByLevel whole; otherwise it matches when its first two or first one
                        // characters appear. dataByLevel goes into IN(...) as SQL text.
                        var brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel == "1")
                        {
                            sbWhere.AppendFormat(" AND (a.item_brand IN({0})) ", dataByLevel);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataByLevel);
                        }

                    }
                    else if (dataType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.CategoryOfGoods)
                    {
                        // Categories always match on their first two or first one characters.
                        sbWhere.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataByLevel);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            // The GROUP BY and the ')a' that closes the derived table travel with the WHERE text,
            // so this must be appended last; it must list every non-aggregated column of the inner
            // select except item_picture, which is taken with MAX.
            sbWhere.Append(@"     
                   group by t_wm_sheet_master.supcust_no,
			                t_bd_supcust_info.sup_name,
                         t_wm_sheet_detail.item_no,
                         a.item_name,
                         a.item_subno,
                         a.sale_tax,
                          a.item_brand,
                         a.price,
                         a.item_clsno,
                         a.sale_price,
                         t_wm_sheet_detail.item_barcode,
                        t_wm_sheet_detail.produce_date,
                        t_wm_sheet_detail.valid_date )a
                   ");
            // sbWhere always holds at least the fixed clauses and the grouping at this point, so
            // the result is always WHERE 1=1 followed by them.
            string strWhere = sbWhere.Length > 0 ? String.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // DataSql has no braces other than {0}, so string.Format sees only that placeholder.
            string sql = string.Format(DataSql, strWhere);
            return sql;
        }

        /// <summary>
        /// /获取查询sql 的sum  部分 用于合计
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each per-row column is summed, but profit_per is recomputed from the summed avg_amt
            // and sml_amt rather than from row ratios: rows 10/40 and 30/60 give '0.4', not an
            // average of 0.25 and 0.5. The aliases must match those of GetSqlString's outer
            // select.
            string tmpsql = @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";
            return tmpsql;
        }
    }
}
