/*
 * Builds the T-SQL text for a transfer profit report broken down by branch and item, and exposes
 * the same text through RowSql. The same UNION ALL of item-level rows as the per-branch report is
 * used: sale flow rows plus approved RI and SO sheets, each summed per item and four-character
 * branch. The outer query joins item info, category and brand, then groups by branch and item.
 * Filter values stay as SQL parameters the caller must bind. A WHERE clause assembled from item
 * filters, branch grants and price data grants is substituted into the {0} placeholder last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptTransferProfitBranchItemAppService : BaseReportAppService<RptTransferProfitBranchItemDTO>
    {

        /// <summary>
        /// Returns SQL text only. Every clause depending on a condition key is added only when that
        /// key holds non-blank text, and the matching parameter must then be supplied.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A missing DisFilter means "0", so the profit test is skipped. "1" keeps rows whose
            // cost differs from sale amount. Any other value becomes "", making the test false for
            // every row, so the result is empty.
            string isFilter = conditions.Keys.Contains("DisFilter") ? conditions["DisFilter"].ToObject<string>() : "0";
            if (isFilter != "0" && isFilter != "1")
            {
                isFilter = "";
            }


            // The union begins with "(" here and is closed at the end of sbsql2, so both halves
            // form one derived table A.
            StringBuilder sbsql1 = new StringBuilder();
            sbsql1.Append(@"(");
            sbsql1.Append(@" SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            sbsql1.Append(@" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            sbsql1.Append(@" from ( ");
            // In sale flow, 'B' rows are negated and 'C' rows add no sale amount. Example:
            // sell_way 'C', source_price 8, sale_qnty 5 gives sale_amt 0, source_amt 40 and
            // sale_qnty 5.
            sbsql1.Append(@" SELECT A.item_no,left(A.branch_no,4) as branch_no,B.branch_name,
                                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
                                        isnull(case sell_way when 'C' then (source_price*sale_qnty) when 'B' then (source_price*sale_qnty*(-1)) else (source_price*sale_qnty) end,0) as source_amt,
                                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
                                from t_rm_saleflow A left join t_bd_branch_info B on left(A.branch_no,4)=B.branch_no 
                             ");
            // 1=1 lets each optional "and" filter be appended without tracking order.
            sbsql1.Append(@" where 1=1 ");
            sbsql1.Append(@" and A.oper_date between @adt_from AND @adt_to ");
            // When this clause is added, the caller must bind @as_branch_no; the same rule applies
            // to @as_branch_clsno and @as_item_no below.
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbsql1.Append(@" and A.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area")
                && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbsql1.Append(@" and B.branch_clsno like @as_branch_clsno ");
            }

            if (conditions.Keys.Contains("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbsql1.Append(@" and item_no like @as_item_no ");
            }

            sbsql1.Append(@" )A ");
            sbsql1.Append(@" where 1=1 ");
            // This runs per row before grouping and removes rows whose three values are all zero.
            sbsql1.Append(@" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            // isFilter is inlined as a quoted literal, so only "0" and "1" reach this point as
            // meaningful values.
            sbsql1.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isFilter);
            sbsql1.Append(@" group by item_no,left(branch_no,4),branch_name  ");


            // The second half reads approved RI and SO sheet lines, with dates and branch taken
            // from the master sheet.
            StringBuilder sbsql2 = new StringBuilder();
            sbsql2.Append(@" union all ");

	                                    
            sbsql2.Append(@"SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            sbsql2.Append(@" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            // Quantity is real_qty plus send_qty, with null send_qty counted as 0, and RI is
            // negated. Example: an SO line with real_qty 4, send_qty 1, orgi_price 5 and sub_amt
            // 20 gives sale_qnty 5, source_amt 25 and sale_amt 20.
            sbsql2.Append(@" from (
                                        select A.item_no,left(B.branch_no,4) as branch_no,C.branch_name,
                                            isnull(case B.trans_no when 'RI' then isnull((sub_amt*(-1)),0) else sub_amt end,0) as sale_amt,
                                            isnull(case B.trans_no when 'RI' then isnull((orgi_price*(real_qty+isnull(send_qty,0))*(-1)),0) else (orgi_price*(real_qty+isnull(send_qty,0))) end,0) as source_amt,
                                            isnull(case B.trans_no when 'RI' then isnull(((real_qty+isnull(send_qty,0))*(-1)),0) else (real_qty+isnull(send_qty,0)) end,0) as sale_qnty 
                                         from t_wm_sheet_detail A inner join t_wm_sheet_master B on A.sheet_no=B.sheet_no       left join t_bd_branch_info C on left(B.branch_no,4)=C.branch_no  
                                    
             ");
            sbsql2.Append(@" where 1=1 ");
            sbsql2.Append(@" and B.work_date between @adt_from and @adt_to and B.approve_flag='1' and B.trans_no in ('RI','SO') ");
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbsql2.Append(@" and B.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area")
                && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbsql2.Append(@" and C.branch_clsno like @as_branch_clsno  ");
            }
            if (conditions.Keys.Contains("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbsql2.Append(@" and A.item_no like @as_item_no ");
            }

            sbsql2.Append(@" )A");
            sbsql2.Append(@" where 1=1 ");
            sbsql2.Append(@" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sbsql2.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isFilter);
            sbsql2.Append(@"  group by A.item_no,left(A.branch_no,4),A.branch_name ");
            // Closes the parenthesis opened in sbsql1.
            sbsql2.Append(@" )");


            Dictionary<string, string> queryWhere = new Dictionary<string, string>();
            StringBuilder sbsql = new StringBuilder();
            // Category and brand names come from LEFT joins, so an item without a category or
            // brand record still appears with null names.
            sbsql.Append(@"SELECT A.branch_no,A.branch_name,C.item_clsname,D.item_brandname,");
            sbsql.Append(@" B.item_no,B.item_name,sum(A.sale_amt) as sale_amt,");
            // The picture is read by a scalar subquery on the grouped B.item_no, which keeps it
            // out of the GROUP BY list.
            sbsql.Append(@" item_picture=(SELECT item_picture FROM t_bd_item_info  WHERE item_no=B.item_no),");
            // profit_amt is total cost minus total sales per branch and item. Example: source_amt
            // 25 and sale_amt 20 give 5.
            sbsql.Append(
                "(sum(A.source_amt)-sum(A.sale_amt)) as profit_amt,sum(A.sale_qnty) as sale_qty,sum(A.source_amt) as source_amt ");
            // The INNER join to item info drops union rows for unknown items and provides alias B
            // for the item filters and grant filters.
            sbsql.AppendFormat(@" from {0} A
                                INNER join t_bd_item_info B on A.item_no=B.item_no 
                                left join t_bd_item_cls C on  B.item_clsno = C.item_clsno 
                                left join t_bd_item_brand D on  B.item_brand = D.item_brand ", sbsql1.ToString()+ sbsql2.ToString());
            // This {0} is filled by string.Format at the end, so the SQL must contain no other
            // braces.
            sbsql.Append(" {0}");
            // The result has one row per branch and item, with names repeated in the grouping so
            // they can be selected.
            sbsql.Append(@" GROUP BY A.branch_no,A.branch_name,B.item_no,B.item_name,C.item_clsname,D.item_brandname");
            var sql = sbsql.ToString();

            //商品类别
            StringBuilder querybuilder = new StringBuilder();
            // Category, brand and supplier filters apply to item info B in the outer query.
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                querybuilder.Append(" and b.item_clsno like @as_item_cls");
            }

            //品牌
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                querybuilder.Append(" and b.item_brand like @as_item_brand");
            } //供应商
            if (conditions.ContainsKey("sup_no")
                && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                querybuilder.Append(" and b.main_supcust like @as_sup_no");
            }

            // Both row tests run again on each union row, which also guarantees that querybuilder
            // is non-empty, so a WHERE clause is always emitted.
            querybuilder.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            querybuilder.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isFilter);

            #region 其他权限

            // The grant text is inlined directly into the branch conditions below, so it must
            // already be SQL-ready.
            var where = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch restriction. For others, an empty grant result yields
            // 1=2 and no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(where))
                    {
                        // A header branch covers the branches listed under the grant value, plus
                        // the grant branch itself when trade_type is '1'. Any other branch covers
                        // only itself.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            querybuilder.AppendFormat(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", where);
                        }
                        else
                        {
                            querybuilder.AppendFormat(" AND left(a.branch_no,4)={0}", where);
                        }
                    }
                    else
                    {
                        querybuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(where))
                    {
                        querybuilder.AppendFormat(" AND left(a.branch_no,4) IN({0})", where);
                        querybuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        querybuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(where))
                    {
                        querybuilder.Append(@" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        querybuilder.Append(" AND 1=2");
                    }
                }
            }

            #endregion

            #region 自身经营范围

            DataRightType grantType;
            string grantValue;
            // When price data authorization is on, an operator without a data grant gets 1=2.
            bool isUsePriceGrant = this.UsePriceDataAuthorization();
            bool useDataGrant = this.CheckDataGrant(currentOperId, out grantType, out grantValue);
            if (isUsePriceGrant)
            {
                if (useDataGrant)
                {
                    if (grantType == DataRightType.BrandAuthorization)
                    {
                        // When brand_one_level_6bit is "1", brands are matched exactly against
                        // grantValue; otherwise they are matched by their first two or first one
                        // characters.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            querybuilder.AppendFormat(" AND (B.item_brand IN({0})) ", grantValue);
                        }
                        else
                        {
                            querybuilder.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", grantValue);
                        }
                    }

                    if (grantType == DataRightType.CLSAuthorization)
                    {
                        // Category grants match the first two or first one characters of
                        // item_clsno.
                        querybuilder.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", grantValue);
                    }
                }
                else
                {
                    querybuilder.Append(" AND 1=2");
                }
            }

            #endregion

            // whereStr always becomes a WHERE clause here, because querybuilder was filled above.
            string whereStr = querybuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", querybuilder.ToString()) : "";
            var finaSql = string.Format(sql, whereStr);


            return finaSql;
        }

        /// <summary>
        /// 本报表的行查询，按商品看让利（RptTransferProfitItem）按商品汇总这些行
        /// </summary>
        internal string RowSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Passes every argument through unchanged, so callers get the report's own SQL,
            // including the parameter placeholders they must bind.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }


    }

}
