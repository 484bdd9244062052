/*
 * Builds the SQL text for a delivery-discount report grouped by item class, drawing on retail
 * sale-flow rows and approved wholesale sheets. Both sources are reduced to signed amounts per
 * item and four-character branch and joined with UNION ALL. The union is then joined to item info
 * and class names and summed per item_clsno, with profit_amt being the source total minus the sale
 * total. Filter, branch-right and price-right conditions gather in a separate builder and replace
 * the {0} placeholder in the finished text.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Core;

    /// <summary>
    ///     配送让利-类别 AppService
    /// </summary>
    public partial class RptTransferProfitClassAppService : BaseReportAppService<RptTransferProfitClassDTO>
    {
        protected override string GetSqlString(
            Dictionary<string, JToken> conditions,
            string currentOperId, 
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            //  1  代表只查询异常的品牌  0 显示所有
            string isQueryDisprofit = conditions.Keys.Contains("DisFilter") ? conditions["DisFilter"].ToObject<string>() : "0";
            // Null turns into "" and single quotes are doubled, because the value is placed inside
            // quoted SQL literals three times. "1" keeps rows whose source and sale amounts differ
            // and "0" keeps everything; any other value makes the test false for all rows.
            isQueryDisprofit = (isQueryDisprofit ?? "").Replace("'", "''");
            StringBuilder stkSql = new StringBuilder();
            stkSql.Append("(");
            // Sums the signed retail values per item, four-character branch and branch name, with
            // isnull giving 0 when every summed value is null.
            stkSql.Append(" SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            stkSql.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            stkSql.Append(" from ( ");
            // sell_way decides the sign: 'B' makes all three values negative, while 'C' keeps
            // quantity and source cost but sets the sale amount to 0. For sell_way 'C',
            // source_price 8 and sale_qnty 2 the row gives sale_amt 0, source_amt 16 and sale_qnty
            // 2, so the whole 16 counts as discount. Branch info is matched on the first four
            // characters of the branch number.
            stkSql.Append(" SELECT A.item_no,left(A.branch_no,4) as branch_no,B.branch_name,\r\n                                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,\r\n                                        isnull(case sell_way when 'C' then (source_price*sale_qnty) when 'B' then (source_price*sale_qnty*(-1)) else (source_price*sale_qnty) end,0) as source_amt,\r\n                                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  \r\n                                from t_rm_saleflow A left join t_bd_branch_info B on left(A.branch_no,4)=B.branch_no \r\n                             ");
            stkSql.Append(" where 1=1 ");
            // The caller must supply @adt_from and @adt_to, plus each @as_ parameter whose
            // condition below is present.
            stkSql.Append(" and A.oper_date between @adt_from AND @adt_to ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                stkSql.Append(" and A.branch_no like @as_branch_no ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A row with no matching branch info has a null branch_clsno and is excluded once
                // this filter is used.
                stkSql.Append(" and B.branch_clsno like @as_branch_clsno ");
            }

            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                stkSql.Append(" and item_no like @as_item_no ");
            }

            stkSql.Append(" )A ");
            stkSql.Append(" where 1=1 ");
            // This test sees individual signed rows before grouping, so all-zero rows are left out
            // and DisFilter is first applied per row.
            stkSql.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            stkSql.Append(string.Format(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isQueryDisprofit));
            stkSql.Append(" group by item_no,left(branch_no,4),branch_name  ");

            //这里需要加上批发订单的处理

            stkSql.Append(" union all ");
            // The wholesale half has the same columns; UNION ALL keeps an item's retail and
            // wholesale rows apart until the class sum adds them.
            stkSql.Append("SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            stkSql.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            // Quantity is real_qty plus send_qty, with a missing send_qty treated as 0, and 'RI'
            // sheets turn amount, cost and quantity negative. Example: an 'RI' line with real_qty
            // 4, send_qty null, orgi_price 5 and sub_amt 18 gives sale_qnty -4, source_amt -20 and
            // sale_amt -18.
            stkSql.Append(" from (\r\n                                        select A.item_no,left(B.branch_no,4) as branch_no,C.branch_name,\r\n                                            isnull(case B.trans_no when 'RI' then isnull((sub_amt*(-1)),0) else sub_amt end,0) as sale_amt,\r\n                                            isnull(case B.trans_no when 'RI' then isnull((orgi_price*(real_qty+isnull(send_qty,0))*(-1)),0) else (orgi_price*(real_qty+isnull(send_qty,0))) end,0) as source_amt,\r\n                                            isnull(case B.trans_no when 'RI' then isnull(((real_qty+isnull(send_qty,0))*(-1)),0) else (real_qty+isnull(send_qty,0)) end,0) as sale_qnty \r\n                                         from t_wm_sheet_detail A inner join t_wm_sheet_master B on A.sheet_no=B.sheet_no       left join t_bd_branch_info C on left(B.branch_no,4)=C.branch_no  \r\n                                   \r\n             ");
            stkSql.Append(" where 1=1 ");
            // Only approved 'RI' and 'SO' sheets count, dated by the master's work_date.
            stkSql.Append(" and B.work_date between @adt_from and @adt_to and B.approve_flag='1' and B.trans_no in ('RI','SO') ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                stkSql.Append(" and B.branch_no like @as_branch_no ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                stkSql.Append(" and C.branch_clsno like @as_branch_clsno  ");
            }

            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                stkSql.Append(" and A.item_no like @as_item_no ");
            }

            stkSql.Append(" )A");
            stkSql.Append(" where 1=1 ");
            stkSql.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            stkSql.Append(string.Format(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isQueryDisprofit));
            stkSql.Append("  group by A.item_no,left(A.branch_no,4),A.branch_name ");
            stkSql.Append(" )");

            //先执行以下查询
            StringBuilder stkSql2 = new StringBuilder();
            stkSql2.Append("SELECT ");
            stkSql2.Append(" B.item_clsno,C.item_clsname,sum(A.sale_amt) as sale_amt,");
            stkSql2.Append("(sum(A.source_amt)-sum(A.sale_amt)) as profit_amt,sum(A.sale_qnty) as sale_qty,sum(A.source_amt) as source_amt ");
            // The union becomes derived table A; items absent from t_bd_item_info are dropped by
            // the INNER join, and a class without a t_bd_item_cls row gets a null name.
            stkSql2.Append(string.Format(" from {0} A INNER join t_bd_item_info B on A.item_no=B.item_no left join t_bd_item_cls C on  B.item_clsno = C.item_clsno", stkSql));
            // The final string.Format fills this placeholder, so the embedded inner SQL must hold
            // no other brace characters.
            stkSql2.Append(" {0}");
            stkSql2.Append(" GROUP BY B.item_clsno,C.item_clsname");
            

            string baseSql = stkSql2.ToString(); //暂存
            StringBuilder sbWhere = new StringBuilder();


            // The item class, brand and supplier filters test item info B through @as_item_cls,
            // @as_item_brand and @as_sup_no.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" and b.item_clsno like @as_item_cls");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" and b.item_brand like @as_item_brand");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" and b.main_supcust like @as_sup_no");
            }
            // The amount and DisFilter tests run again on per-item, per-branch sums, so retail and
            // wholesale rows that cancel out are dropped before the class total.
            sbWhere.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sbWhere.Append(string.Format(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isQueryDisprofit));

            // The branch text returned here is written into the SQL unchanged, after = for a store
            // or inside IN(...) for an area, so it must already be valid SQL in that form.
            string grantBranch = GetGrantBranch(
                currentOperId,
                currentBranchNo,
                isAreaLogin,
                currentAreaNo,
                true);

            // 0000
            // equal 0000-区域 负责门店
            // 1001 系统管理员
            if (currentOperId != "1001")
            {
                // Operator "1001" gets no branch limit at all. For other operators an empty grant
                // adds AND 1=2, so the report returns no rows.
                if (currentBranchNo != "0000")
                {
                    //当前登录者是门店
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //如果是门店且门店为大店情况   取大店号 + 所有门店的权限
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header store covers every branch whose branch_header is the grant,
                            // plus the granted branch only when its trade_type is '1'.
                            sbWhere.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //区域大仓查询  负责门店的权限，并过滤掉所有批发门店的数据 
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login keeps only the granted branches, and then removes all
                        // branches with trade_type '1'.
                        sbWhere.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranch);
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000") //总仓登录  返回所有的门店权限  同时过滤掉所有批发门店的数据  
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For branch "0000" outside area login the grant is only checked for
                        // emptiness, and branches that have another header or trade_type '1' are
                        // excluded.
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            DataRightType priceGrantValType = default(DataRightType); //价格权限类型
            string grantTypeVal = null; //价格权限值
            bool isUsePriceRight = UsePriceDataAuthorization();
            bool isHasPriceData = CheckDataGrant(currentOperId, out priceGrantValType, out grantTypeVal);

            // If price rights are off nothing is added; if they are on without a grant AND 1=2
            // empties the report, and grant types other than Brand or Class add no test.
            if (isUsePriceRight) //启用
            {
                if (isHasPriceData)
                {
                    if (priceGrantValType == DataRightType.Brand) //按照品牌权限
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Only the value "1" switches to an exact brand match; every other value
                        // uses the prefix test.
                        if (brand_one_level_6bit == "1")
                        {
                            sbWhere.AppendFormat(" AND (B.item_brand IN({0})) ", grantTypeVal);
                        }
                        else // 按照一级二级品牌类别
                        {
                            // Brand rights compare the first two and the first one characters of
                            // item_brand with the granted list, so B2 in the list admits brand
                            // B2071.
                            sbWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", grantTypeVal);
                        }
                    }
                    else if (priceGrantValType == DataRightType.Class) //按照类别权限
                    {
                        // A class grant listing 03 admits item_clsno 030512 through its
                        // two-character prefix.
                        sbWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", grantTypeVal);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            // WHERE 1=1 lets each fragment begin with AND; with the amount tests always appended,
            // the clause is always present.
            string whereClause = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}",sbWhere.ToString()) : "";

            string sql = string.Format(baseSql, whereClause);

            return sql;
        }

    }
}
