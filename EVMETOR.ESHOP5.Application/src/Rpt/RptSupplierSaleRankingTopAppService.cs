/*
 * Builds a top-N supplier sales ranking as T-SQL. The query sums daily sales per supplier over a
 * date range and filters by request conditions, branch access, supplier grants and data-scope
 * rules. GetSqlString's @-placeholders and conditional clauses must match the parameters GetParams
 * adds under the same keys, and GetSumSqlString gives the totals expression. DtbHanddler then
 * reads the totals row from QuerySum and fills each ranked row's share of quantity and amount.
 * When the current branch trade type is "1", two ways of tying sales to a supplier are combined
 * with UNION ALL and grouped again.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSupplierSaleRankingTopAppService : BaseReportAppService<RptSupplierSaleRankingTopDTO>
    {
     


        /// <summary>
        /// Fills qty_rate and sale_amt_rate on each row as fractions of the overall totals, not of
        /// the shown top N. For example, a row with sale_qty 25 against a qty_sum of 200 gets
        /// 0.125. If ret is null or empty, it returns without running QuerySum.
        /// </summary>
        public override void DtbHanddler(List<RptSupplierSaleRankingTopDTO> ret, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            if (ret != null && ret.Count > 0)
            {
                #region 获取汇总数据
                // The totals row is read by the column names sale_qty and sale_amt, which are the
                // aliases GetSumSqlString produces. If no row comes back, both totals stay 0 and
                // every rate becomes 0.
                var sumRet = this.QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                int qty_sum = 0;
                Decimal amt_sum = 0;
                if (sumRet != null && sumRet.Rows.Count > 0)
                {
                    var v = sumRet.Rows[0];
                    qty_sum = SIConverter.TryInt(v["sale_qty"]);
                    amt_sum = SIConverter.TryDec(v["sale_amt"]);
                }
                #endregion
                foreach (var item in ret)
                {
                    // A zero total gives a rate of 0 instead of a divide-by-zero. A null sale_qty
                    // or sale_amt on the row makes its rate null through nullable decimal
                    // arithmetic.
                    item.qty_rate = qty_sum != 0 ? item.sale_qty / qty_sum : 0;
                    item.sale_amt_rate = amt_sum != 0 ? item.sale_amt / amt_sum : 0;

                }
            }
        }

        /// <summary>
        /// Returns the complete query text. The templates below leave out the SELECT keyword
        /// because the top-N prefix and the ORDER BY are attached at the end. Conditions are
        /// appended to cond in order, and that text is dropped into the {0} slot of each template.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder query = new StringBuilder();
            StringBuilder changeBranch = new StringBuilder();
            StringBuilder changePrice = new StringBuilder();
            StringBuilder defaultOrder = new StringBuilder();


            StringBuilder strChangeTop = new StringBuilder();
            // The "top" key is read with the indexer, so it must be present. A value that
            // int.TryParse cannot read, such as "abc", falls back to TOP 100.
            string topValue = conditions["top"].ToObject<string>();
            int topCount;
            strChangeTop.Append("SELECT  top " + (int.TryParse(topValue, out topCount) ? topCount.ToString() : "100") + " ");
            // Finds the supplier through the item's main_supcust. The inner join drops items whose
            // supplier has no row with supcust_flag 'S'. Sold quantity is so_qty + pos_qty -
            // pos_ret_qty + pos_send_qty, while amount has no send term. avg_rate is 0 when the
            // summed amount is 0. Rows whose quantity and amount fields are all zero are excluded
            // before grouping.
            query.Append(@"  B.supcust_no,
			                 B.sup_name,
                             B.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=B.sale_way) AS sale_wayname,
                             isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0.00) as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) as sale_amt,
                             isnull(sum(A.avg_profit_amt),0.00) as avg_profitamt,
                            --ISNULL(SUM(( A.so_amt + pos_amt - pos_ret_amt ) - ( ISNULL(A.so_qty, 0) + ISNULL(pos_qty, 0)- ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0) )*ISNULL(A.cost_price, 0)), 0) AS avg_profitamt ,
                             case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0.00)/ ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) end as avg_rate  
                        FROM  t_da_jxc_daysum A
                              left join t_bd_item_info  C on   A.item_no = C.item_no
                              inner join t_bd_supcust_info B on C.main_supcust= B.supcust_no and B.supcust_flag='S'
                              left join t_bd_branch_info D on left(A.branch_no,4) =D.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY B.supcust_no,B.sup_name,B.sale_way");

            // Same measures as the main query, but here the supplier comes from the
            // t_pc_branch_price row for the item and the branch. That branch is the first four
            // characters of A.branch_no. This text is only used when the current branch trade type
            // is "1".
            changePrice.Append(@" B.supcust_no,
			                 B.sup_name,
                             B.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=B.sale_way) AS sale_wayname,
                             isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0.00) as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) as sale_amt,
                             isnull(sum(A.avg_profit_amt),0.00) as avg_profitamt,
                             case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0.00)/ ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0.00) end as avg_rate  
                        FROM  t_da_jxc_daysum A
                              left join t_bd_item_info  C on   A.item_no = C.item_no
                              join t_pc_branch_price P on c.item_no=p.item_no and p.branch_no = left(A.branch_no,4)
                              join t_bd_supcust_info B on p.supcust_no= B.supcust_no and B.supcust_flag='S'
                              left join t_bd_branch_info D on left(A.branch_no,4) =D.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY B.supcust_no,B.sup_name,B.sale_way");


            // A sorttype of "0" ranks by quantity and "1" ranks by amount. Any other value, or a
            // missing key, ranks by avg_profitamt.
            if (conditions.ContainsKey("sorttype"))
            {
                if (conditions["sorttype"].ToObject<string>() == "0")
                {
                    defaultOrder.Append(" order by sale_qty desc ");
                }
                else if (conditions["sorttype"].ToObject<string>() == "1")
                {
                    defaultOrder.Append("  order by sale_amt desc ");
                }
                else
                {
                    defaultOrder.Append("  order by avg_profitamt desc ");
                }
            }
            else
            {
                defaultOrder.Append("  order by avg_profitamt desc ");
            }

            // Each filter is added only when its key holds non-blank text, which is the same test
            // GetParams uses before adding the matching parameter. If one side changes without the
            // other, the query names a parameter that was never supplied.
            StringBuilder cond = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                cond.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                cond.Append(" AND C.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                cond.Append(" AND C.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                cond.Append(" AND D.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                cond.Append(" AND  (C.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                cond.Append(" AND  (C.season_no = @season_id)");
            }

            // Restricts suppliers by b.branch_grant for every operator except "1001", based on the
            // current branch's trade_type, branch_header and isSupVisible. If the branch lookup
            // returns null, the clause becomes 1=2 and the report has no rows.
            if (currentOperId != "1001")
            {
                var branchSrv = new BranchService();
                var branchInfo = branchSrv.GetBranchInfo(currentBranchNo);
                if (branchInfo != null)
                {
                    if (branchInfo.trade_type == "1" || branchInfo.branch_header != "0000")
                    {
                        // The grant code is the branch's own number when trade_type is "1", and
                        // otherwise its header branch.
                        var vBranch_No = string.Empty;
                        if (branchInfo.trade_type == "1")
                            vBranch_No = branchInfo.branch_no;
                        else
                            vBranch_No = branchInfo.branch_header;
                        if (branchInfo.trade_type == "1")
                        {
                            cond.AppendFormat(" and ( b.branch_grant = '{0}' ", vBranch_No);
                            if (branchInfo.isSupVisible == "1")
                            {
                                cond.AppendFormat(" or b.branch_grant = '{0}' ", "0000");//显示 群组
                            }
                            cond.Append(" )");
                        }
                        else
                        {
                            // The group starts from the always-false 1=2, so only the ORed grants
                            // below can let a row through. If isSupVisible is not "1", nothing is
                            // visible.
                            cond.AppendFormat(" and ( 1=2 ");
                            if (branchInfo.isSupVisible == "1")
                            {
                                cond.AppendFormat(" or b.branch_grant = '{0}' ", vBranch_No);
                                var branchInfo1 = branchSrv.GetBranchInfo(vBranch_No);
                                // The header branch's own isSupVisible decides whether
                                // "0000"-granted suppliers are also visible.
                                if (branchInfo1.isSupVisible == "1")
                                {
                                    cond.AppendFormat(" or b.branch_grant = '{0}' ", "0000");
                                }
                            }
                            cond.Append(" )");
                        }
                    }
                    else if (branchInfo.isSupVisible == "1" || currentBranchNo == "0000")
                    {
                        cond.AppendFormat(" and b.branch_grant = '{0}' ", "0000");
                    }
                    else
                    {
                        cond.Append(" and 1=2 ");
                    }
                }
                else
                {
                    cond.Append(" and 1=2 ");
                }
            }

            // mGrantBranchList is inserted directly into the SQL below, either as the contents of
            // IN(...) or as the right-hand side of =. An empty result turns each branch case into
            // 1=2.
            string mGrantBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            #region 授权权限
            if (currentOperId != "1001")
            {
                //总部可以看到所有门店的情况 只有区域登陆是看到区域下的门店
                if (currentBranchNo != "0000")
                {
                    //子店看到自己的
                    if (!string.IsNullOrEmpty(mGrantBranchList))
                    {
                        //-----增加归属于此店铺下的二批数据BEGIN,也就是二批没有扣除费用归属于一批的
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch covers its own sub-branches plus a trade_type '1'
                            // branch whose number equals the grant value. Other branches match
                            // only their own four-character prefix.
                            cond.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", mGrantBranchList);
                        }
                        else
                        {
                            cond.AppendFormat(" AND left(a.branch_no,4)={0}", mGrantBranchList);
                        }
                    }
                    else
                    {
                        cond.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //总部但是本身是从区域节点登陆进去的看到区域下所有的门店
                    if (!string.IsNullOrEmpty(mGrantBranchList))
                    {
                        // Area login on "0000" limits rows to the granted branches and then
                        // removes trade_type '1' branches.
                        cond.AppendFormat(" AND left(a.branch_no,4) IN({0})", mGrantBranchList);
                        //去掉归属二批的数据
                        cond.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        cond.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总部看到所有
                    if (!string.IsNullOrEmpty(mGrantBranchList))
                    {
                        // The grant list's content is not used here, only that it is non-empty.
                        // Sales stay limited to branches with header '0000' that are not
                        // trade_type '1'.
                        cond.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        cond.Append(" AND 1=2");
                    }
                }
            }
            #region  数据范围授权
            // CheckDataGrant runs either way, but its outputs are used only when
            // UsePriceDataAuthorization is true. In that case, having no grant adds 1=2 and
            // empties the report.
            DataRightType mDataRightType = DataRightType.Brand;
            string mBrand_id;
            bool u = this.UsePriceDataAuthorization();
            bool isGrant = this.CheckDataGrant(currentOperId, out mDataRightType, out mBrand_id);
            if (u)
            {
                if (isGrant)
                {
                    //数据范围授权 授权代码生效
                    if (mDataRightType == DataRightType.Brand)
                    {
                        //授权品牌权限 考虑品牌是不是四级
                        var brandFourLvl = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the system value brand_one_level_6bit is "1", brands must match the
                        // granted list exactly. Otherwise a brand matches when its first two or
                        // first one characters are in the list.
                        if (brandFourLvl == "1")
                        {
                            cond.AppendFormat(" AND (C.item_brand IN({0})) ", mBrand_id);
                        }
                        else
                        {
                            cond.AppendFormat(" AND (left(C.item_brand,2) IN({0}) OR  left(C.item_brand,1) IN({0})) ", mBrand_id);
                        }

                    }
                    // A type grant reuses the mBrand_id list, matched against the first two or
                    // first one characters of item_clsno.
                    if (mDataRightType == DataRightType.Type)
                    {
                        //授权类型权限
                        cond.AppendFormat(" AND (left(C.item_clsno,2) IN({0}) OR left(C.item_clsno,1) IN({0})) ", mBrand_id);
                    }
                }
                else
                {
                    //数据范围授权 无数据
                    cond.Append(" AND 1=2");
                }
            }

            #endregion
            #endregion

            // For trade type "1", the main-supplier part skips items that have a branch price row
            // for the branch. Those items are counted only by the branch-price part, so each sale
            // is attributed once. change1 is built here in every case but used only in the union
            // branch.
            string change = string.Format(query.ToString(), currentBranchTradeType == "1" ? cond + " AND NOT EXISTS(select 1 from t_pc_branch_price P where P.item_no = A.item_no and P.branch_no = left(A.branch_no,4))" : cond.ToString(), currentBranchNo);
            string change1 = string.Format(changePrice.ToString(), cond, currentBranchNo);
            if (currentBranchTradeType == "1")
            {
                // After UNION ALL, rows are grouped again and avg_rate is recomputed from the
                // summed amounts, not added up from each part. For example, parts with profit 30
                // on 100 and 10 on 100 give 40/200 = 0.2, not 0.4.
                change = string.Format(@"{0} supcust_no,sup_name,sale_way,sale_wayname,SUM(sale_qty) as sale_qty,SUM(sale_amt) as sale_amt,SUM(avg_profitamt) as avg_profitamt,
                                    (case when SUM(sale_amt)=0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate
                                    FROM( SELECT {1} union all SELECT {2})tb  group by supcust_no,sup_name,sale_way,sale_wayname {3} ",
                      strChangeTop.ToString(), change, change1, defaultOrder.ToString());
            }
            else
            {
                // With no union, the TOP prefix, filtered query and ORDER BY are joined into a
                // single statement.
                change = string.Format("{0} {1} {2} ", strChangeTop.ToString(), change, defaultOrder.ToString());
            }

            return change;
        }


        /// <summary>
        /// Gives the totals expression. avg_rate is the overall profit over the overall amount and
        /// is 0 when the summed amount is 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate";
        }


        /// <summary>
        /// Returns an empty default sort. Ordering is instead built into the query text through
        /// defaultOrder.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<System.Data.SqlClient.SqlParameter> ps = new List<System.Data.SqlClient.SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var b = conditions["beginDate"].ToObject<DateTime?>();
                if (b != null)
                {
                    beginDate = b.Value;
                }
            }
            ps.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var e = conditions["endDate"].ToObject<DateTime?>();
                if (e != null)
                {
                    // An end date of today or later is replaced by the supplied time when one is
                    // given. Otherwise day D becomes D 23:59:59, so the whole end day is inside
                    // the range.
                    if (DateTime.Compare(e.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = e.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ps.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending "%" turns these LIKE clauses into prefix matches, so a branch_no of
                // "01" matches every branch number starting with "01".
                ps.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ps.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ps.Add(new System.Data.SqlClient.SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id has no "%" because its clause compares with = rather than LIKE.
                ps.Add(new System.Data.SqlClient.SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
          
            return ps;
        }
    }
}
