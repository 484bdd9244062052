/*
 * Builds the SQL text for a delivery-discount report grouped by item brand, combining retail
 * sale-flow rows with approved wholesale sheets. Each source is first reduced to signed amounts
 * per item and four-character branch, and the two sets are stacked with UNION ALL. The result is
 * then joined to item and brand data and summed per brand, with profit_amt being the source amount
 * minus the sale amount. The outer WHERE is collected separately from the condition filters, the
 * login's branch rights and its price data rights, and is put into a {0} placeholder only at the
 * end.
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
    ///     配送让利-品牌 AppService
    /// </summary>
    public partial class RptTransferProfitBrandAppService : BaseReportAppService<RptTransferProfitBrandDTO>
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
            // The value is later placed between single quotes in three DisFilter tests, so null
            // becomes "" and each quote is doubled to be read as part of the literal. "1" keeps
            // only rows whose source amount differs from the sale amount and "0" keeps all rows;
            // any other value, including a null stored under the key, makes the test false so no
            // rows return.
            isQueryDisprofit = (isQueryDisprofit ?? "").Replace("'", "''");

            StringBuilder stkSql = new StringBuilder();
            stkSql.Append("(");
            // The outer level of the retail part sums the signed row values per item,
            // four-character branch and branch name, and isnull turns an all-null sum into 0.
            stkSql.Append(" SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            stkSql.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            stkSql.Append(" from ( ");
            // Each sale-flow row is signed by sell_way: 'B' negates amount, cost and quantity, and
            // 'C' keeps quantity and cost but counts the sale amount as 0. Example: sell_way 'B',
            // sale_money 30, source_price 12 and sale_qnty 3 give sale_amt -30, source_amt -36 and
            // sale_qnty -3. Branch info is joined on the first four characters, so longer branch
            // numbers roll up to that branch.
            stkSql.Append(" SELECT A.item_no,left(A.branch_no,4) as branch_no,B.branch_name,\r\n                                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,\r\n                                        isnull(case sell_way when 'C' then (source_price*sale_qnty) when 'B' then (source_price*sale_qnty*(-1)) else (source_price*sale_qnty) end,0) as source_amt,\r\n                                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  \r\n                                from t_rm_saleflow A left join t_bd_branch_info B on left(A.branch_no,4)=B.branch_no \r\n                             ");
            stkSql.Append(" where 1=1 ");
            // The caller must bind @adt_from and @adt_to, and each @as_ parameter whose condition
            // below is present.
            stkSql.Append(" and A.oper_date between @adt_from AND @adt_to ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE tests the full sale-flow branch number, while the grouping uses only its
                // first four characters.
                stkSql.Append(" and A.branch_no like @as_branch_no ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Branch info is left-joined, so a row without it has a null branch_clsno and is
                // dropped whenever this filter is present.
                stkSql.Append(" and B.branch_clsno like @as_branch_clsno ");
            }

            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                stkSql.Append(" and item_no like @as_item_no ");
            }

            stkSql.Append(" )A ");
            stkSql.Append(" where 1=1 ");
            // This runs before GROUP BY on single signed rows, so a row whose three values are all
            // zero never reaches the sums, and the DisFilter test here also works row by row.
            stkSql.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            stkSql.Append(string.Format(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isQueryDisprofit));
            stkSql.Append(" group by item_no,left(branch_no,4),branch_name  ");

            //这里需要加上批发订单的处理

            stkSql.Append(" union all ");
            // The wholesale part yields the same columns; UNION ALL keeps both sides, so an item
            // sold both ways gives two rows per branch that the brand query adds together.
            stkSql.Append("SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            stkSql.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            // Wholesale quantity is real_qty plus send_qty, with a null send_qty counted as 0, and
            // trans_no 'RI' negates amount, cost and quantity. Example: an 'SO' line with real_qty
            // 5, send_qty 2, orgi_price 10 and sub_amt 60 gives sale_qnty 7, source_amt 70 and
            // sale_amt 60, later a profit of 10.
            stkSql.Append(" from (\r\n                                        select A.item_no,left(B.branch_no,4) as branch_no,C.branch_name,\r\n                                            isnull(case B.trans_no when 'RI' then isnull((sub_amt*(-1)),0) else sub_amt end,0) as sale_amt,\r\n                                            isnull(case B.trans_no when 'RI' then isnull((orgi_price*(real_qty+isnull(send_qty,0))*(-1)),0) else (orgi_price*(real_qty+isnull(send_qty,0))) end,0) as source_amt,\r\n                                            isnull(case B.trans_no when 'RI' then isnull(((real_qty+isnull(send_qty,0))*(-1)),0) else (real_qty+isnull(send_qty,0)) end,0) as sale_qnty \r\n                                         from t_wm_sheet_detail A inner join t_wm_sheet_master B on A.sheet_no=B.sheet_no       left join t_bd_branch_info C on left(B.branch_no,4)=C.branch_no  \r\n                                   \r\n             ");
            stkSql.Append(" where 1=1 ");
            // Only approved sheets of these two transaction types count, dated by the master's
            // work_date rather than an operation date.
            stkSql.Append(" and B.work_date between @adt_from and @adt_to and B.approve_flag='1' and B.trans_no in ('RI','SO') ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // In this part the branch number comes from the sheet master B, not from the
                // detail rows.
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
            stkSql2.Append("SELECT B.item_brand,C.item_brandname as item_brandname,");
            stkSql2.Append(" sum(A.sale_amt) as sale_amt,");
            stkSql2.Append("(sum(A.source_amt)-sum(A.sale_amt)) as profit_amt,sum(A.sale_qnty) as sale_qty,sum(A.source_amt) as source_amt ");
            // The whole union becomes derived table A; the INNER join drops items missing from
            // t_bd_item_info, and the left brand join leaves the name null when no brand row
            // exists.
            stkSql2.Append(string.Format(" from {0} A INNER join t_bd_item_info B on A.item_no=B.item_no left join t_bd_item_brand C on  B.item_brand = C.item_brand ", stkSql));
            // The placeholder is filled by string.Format at the end, so the embedded inner text
            // must contain no other brace characters.
            stkSql2.Append(" {0}");
            stkSql2.Append(" GROUP BY B.item_brand,C.item_brandname");
           

            string baseSql = stkSql2.ToString(); //暂存
            StringBuilder sbWhere = new StringBuilder();


            // The class, brand and supplier filters test item info B and need parameters named
            // @as_item_cls, @as_item_brand and @as_sup_no.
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

            // These repeat the amount and DisFilter tests on the per-item, per-branch sums, so an
            // item whose retail and wholesale rows cancel out is removed before the brand total.
            sbWhere.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sbWhere.Append(string.Format(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", isQueryDisprofit));

            // The returned branch text goes into the SQL as written, compared with = for a store
            // and placed inside IN(...) for an area login, so it must already be in that SQL form.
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
                // Operator "1001" skips this whole block and sees every branch. For other
                // operators an empty grant adds AND 1=2, which empties the report instead of
                // leaving it unrestricted.
                if (currentBranchNo != "0000")
                {
                    //当前登录者是门店
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //如果是门店且门店为大店情况   取大店号 + 所有门店的权限
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header store sees every branch whose branch_header equals the
                            // grant, plus the granted branch itself only when it has trade_type
                            // '1'.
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
                        // An area login is limited to the granted list, and then every branch with
                        // trade_type '1' is removed.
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
                        // For branch "0000" without area login, grantBranch is only tested for
                        // emptiness; rows go away for branches that have another header or
                        // trade_type '1'.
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

            // With price rights off no filter is added; with them on but no grant the report is
            // emptied, and a grant of a type other than Brand or Class adds nothing.
            if (isUsePriceRight) //启用
            {
                if (isHasPriceData)
                {
                    if (priceGrantValType == DataRightType.Brand) //按照品牌权限
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // With the setting "1" brands must match the granted list exactly; any
                            // other value falls to the prefix test below.
                            sbWhere.AppendFormat(" AND (B.item_brand IN({0})) ", grantTypeVal);
                        }
                        else // 按照一级二级品牌类别
                        {
                            // The first two and the first one characters of item_brand are
                            // compared with the list, so a grant listing A1 admits brand A1023
                            // through its two-character prefix.
                            sbWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", grantTypeVal);
                        }
                    }
                    else if (priceGrantValType == DataRightType.Class) //按照类别权限
                    {
                        // Class rights use the same one- or two-character prefix test on
                        // item_clsno.
                        sbWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", grantTypeVal);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            // WHERE 1=1 lets every fragment start with AND; the amount tests are always appended,
            // so the clause is always present.
            string whereClause = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}",sbWhere.ToString()) : "";

            string sql = string.Format(baseSql, whereClause);

            return sql;
        }

    }
}
