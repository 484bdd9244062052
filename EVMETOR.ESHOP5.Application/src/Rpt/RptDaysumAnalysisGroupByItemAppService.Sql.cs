/*
 * Builds the SQL text for a per-item stock movement report over a date range, plus the list of
 * totals for its numeric columns. GetSqlString starts from a fixed query template with two
 * placeholders: {0} receives the outer WHERE clause built from the request conditions and the
 * operator's data rights, and {1} receives an optional branch filter copied into each subquery
 * that reads movement data. The template sums daily records per item over the range, takes opening
 * quantity from the first day and closing stock from each branch's latest record, then adds item
 * master data and lookup names. GetSumSqlString totals columns by the aliases that query produces,
 * so the two methods must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptDaysumAnalysisGroupByItemAppService : BaseReportAppService<RptDaysumAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql
            // Several columns are derived in the template: mi_qty and mi_amt add the di columns,
            // mo_qty and mo_amt add the do columns, and sale_total is so_amt plus pos_amt minus
            // pos_ret_amt. compute_settle_amt subtracts a recomputed balance from d's range sum of
            // settle_amt; for example settle_amt 500, init_amt 300, pi_amt 400, avg_cost_amt 250,
            // mi+di 50, mo+do 20 and oo_amt 10 give 500 - (300+400-250+50-20+10) = 10.
            // nosettle_amt divides g's closing amount by 1 plus purchase_tax, so 113 at 0.13 gives
            // 100; pi_amt_notax wraps the tax in isnull, so a null tax divides by 1 there.
            StringBuilder sql = new StringBuilder();
            // Subquery d drives the report, so only items with at least one daily record between
            // @beginDate and @endDate appear. f adds opening quantity from records dated exactly
            // on the begin day, e adds giveaway value from sales flow rows with sell_way 'C' as
            // source_price times sale_qnty, and g takes, for each item and branch, the row at its
            // latest oper_date on or before the end day and sums those rows across branches.
            // Because f, e and g are left joins, an item with no record on the begin day gets a
            // null init_qty.
            sql.Append(@"  SELECT d.item_no,       
                                 f.init_qty,   
                                 d.init_amt,   
                                 d.init_amt2,   
                                 d.avg_cost_amt,   
                                 d.avg_profit_amt,   
                                  t_bd_item_info.year_no,
                                season_no=(select season_name from t_bd_season_code where t_bd_season_code.season_id = t_bd_item_info.season_no),
                                 isnull(d.pi_qty,0) as pi_qty,   
                                 isnull(d.pi_amt,0) as pi_amt,   
                                 isnull (d.so_qty,0) as so_qty,   
                                 isnull(d.so_amt,0) as so_amt,   
                                 isnull(d.mi_qty,0) + isnull(d.di_qty,0) as mi_qty,   
                                 isnull(d.mi_amt,0) + isnull(d.di_amt,0) as mi_amt,   
                                 isnull(d.mo_qty,0) + isnull(d.do_qty,0)  as mo_qty,   
                                 isnull(d.mo_amt,0) + isnull(d.do_amt,0) as mo_amt,   
                                 isnull(d.pos_qty,0) as pos_qty,   
                                 isnull(d.pos_amt,0) as pos_amt,   
                                 isnull(d.pos_ret_qty,0) as pos_ret_qty,   
                                 d.pos_ret_amt,   
                                 isnull(d.pos_send_qty,0) as pos_send_qty,   
                                 isnull(e.giv_amt,0)  as  pos_send_amt,   
                                 isnull(d.oo_qty,0) as oo_qty,   
                                 d.oo_amt,   
                                  isnull(g.settle_qty,0) as settle_qty,
                                  isnull(d.cost_change_amt,0) as cost_change_amt,   
                                 g.settle_amt,   
                                 g.settle_amt2, 
                                compute_settle_amt=d.settle_amt- (d.init_amt+d.pi_amt - d.avg_cost_amt 
                                +(isnull(d.mi_amt,0) + isnull(d.di_amt,0))- (isnull(d.mo_amt,0) + isnull(d.do_amt,0)) + d.oo_amt),  
                                (g.settle_amt) /(1+t_bd_item_info.purchase_tax) as nosettle_amt,--不含税结存成本金额
                                 t_bd_item_info.sale_price,   
                                 t_bd_item_info.item_name,   
                                 t_bd_item_info.main_supcust,
                                 sup_name = (select sup_name from t_bd_supcust_info where supcust_flag='S' and t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust),
                                 t_bd_item_info.item_clsno ,
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno),
                                 t_bd_item_info.purchase_tax ,t_bd_item_info.item_picture,
                                 isnull(d.pi_amt,0)/(1+isnull(t_bd_item_info.purchase_tax,0)) as pi_amt_notax,
			                     t_bd_item_info.item_brand,
                                 brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),
                                 --t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=t_bd_item_info.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=t_bd_item_info.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=t_bd_item_info.pro_code6) as pro_code6     
                ,sale_total = (ISNULL(d.so_amt,0) + ISNULL(d.pos_amt,0) - ISNULL(d.pos_ret_amt,0))  --销售合计列
                            FROM t_bd_item_info,
			                         (select item_no,
                                 SUM(ISNULL(t_da_jxc_daysum.pi_qty,0)) as pi_qty,
                                 SUM(ISNULL(t_da_jxc_daysum.so_qty,0)) as so_qty,
                                 SUM(ISNULL(t_da_jxc_daysum.mi_qty,0)) as mi_qty,
                                 SUM(ISNULL(t_da_jxc_daysum.mo_qty,0)) as mo_qty,
                                    SUM(ISNULL(t_da_jxc_daysum.pos_qty,0)) as pos_qty,
                                     SUM(ISNULL(t_da_jxc_daysum.pos_ret_qty,0)) as pos_ret_qty,
                                      SUM(ISNULL(t_da_jxc_daysum.pos_send_qty,0)) as pos_send_qty,
                                       --SUM(ISNULL(t_da_jxc_daysum.settle_qty,0)) as settle_qty,
                                        SUM(ISNULL(t_da_jxc_daysum.oo_qty,0)) as oo_qty,
                                         SUM(ISNULL(t_da_jxc_daysum.di_qty,0)) as di_qty,
                                          SUM(ISNULL(t_da_jxc_daysum.do_qty,0)) as do_qty,
                                           SUM(ISNULL(t_da_jxc_daysum.init_amt,0)) as init_amt,
                                           SUM(ISNULL(t_da_jxc_daysum.init_amt2,0)) as init_amt2,
                                           SUM(ISNULL(t_da_jxc_daysum.avg_cost_amt,0)) as avg_cost_amt,
                                           SUM(ISNULL(t_da_jxc_daysum.avg_profit_amt,0)) as avg_profit_amt,
                                           SUM(ISNULL(t_da_jxc_daysum.pi_amt,0)) as pi_amt,
                                             SUM(ISNULL(t_da_jxc_daysum.so_amt,0)) as so_amt,
                                               SUM(ISNULL(t_da_jxc_daysum.mi_amt,0)) as mi_amt,
                                                 SUM(ISNULL(t_da_jxc_daysum.di_amt,0)) as di_amt, 
                                                  SUM(ISNULL(t_da_jxc_daysum.mo_amt,0)) as mo_amt,
                                                 SUM(ISNULL(t_da_jxc_daysum.do_amt,0)) as do_amt,
                                                   SUM(ISNULL(t_da_jxc_daysum.pos_amt,0)) as pos_amt,
                                                     SUM(ISNULL(t_da_jxc_daysum.pos_ret_amt,0)) as pos_ret_amt,
                                                       SUM(ISNULL(t_da_jxc_daysum.oo_amt,0)) as oo_amt,
                                                         SUM(ISNULL(t_da_jxc_daysum.settle_amt,0)) as settle_amt,
                                                         SUM(ISNULL(t_da_jxc_daysum.cost_change_amt,0)) as cost_change_amt,
                                                         SUM(ISNULL(t_da_jxc_daysum.settle_amt2,0)) as settle_amt2
                                       
                             from  t_da_jxc_daysum where oper_date>=@beginDate and oper_date <= @endDate {1} group by item_no) d
left join 
(select item_no,
                                SUM(ISNULL(t_da_jxc_daysum.init_qty,0)) as init_qty   
                             from  t_da_jxc_daysum where oper_date=convert(char(10),@beginDate,120) {1} group by item_no) f on  f.item_no = d.item_no 
                              left join  
			                        (
				                        select item_no,sum(source_price * sale_qnty) giv_amt
				                        from t_rm_saleflow
				                        where sell_way = 'C'
                                        and oper_date>=@beginDate and oper_date <= @endDate {1}
				                        group by item_no
			                        ) e 
			                         on d.item_no = e.item_no 

                            left join 
                             (
                             select 
item_no, SUM(ISNULL(settle_qty,0)) as settle_qty , 
SUM(ISNULL(settle_amt,0)) as settle_amt ,
 SUM(ISNULL(settle_amt2,0)) as settle_amt2 
                             from t_da_jxc_daysum 
                                where exists  
                             ( select * from (select item_no,branch_no,MAX(oper_date) as oper_date
                                from t_da_jxc_daysum where  oper_date<=convert(char(10),@endDate,120)                                
                                {1} group by item_no,branch_no )a   where a.item_no= t_da_jxc_daysum.item_no
                                and a.branch_no=t_da_jxc_daysum.branch_no and a.oper_date=t_da_jxc_daysum.oper_date)
                               group by item_no
                             )g on  g.item_no = d.item_no


                        {0} ");
            #endregion

            // The outer conditions are collected separately because they are inserted at {0},
            // after the whole FROM list.
            var whereSql = new StringBuilder();
            // The FROM clause lists t_bd_item_info and d separated by a comma, so this predicate
            // is the join condition; without it every item would pair with every summary row.
            whereSql.Append(" AND d.item_no = t_bd_item_info.item_no");
            //类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                // Each optional filter is added only when its key exists and the trimmed value is
                // non-empty, so a whitespace-only value adds nothing. The comparison uses LIKE, so
                // any wildcards have to come from the bound parameter value.
                whereSql.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            //商品
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                // Filtering the master row also narrows d, through the join predicate above.
                whereSql.Append(" AND t_bd_item_info.item_no like @item_no");
            }
            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                // main_supcust is the same column the sup_name lookup reads, so the filter and the
                // displayed supplier refer to the same code.
                whereSql.Append(" AND t_bd_item_info.main_supcust like @sup_no");
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.year_no like @year_no");
            }
            //季节
            if (conditions.ContainsKey("season_no") && !string.IsNullOrEmpty(conditions["season_no"].ToObject<string>()?.Trim()))
            {
                // The filter compares the code stored on the item, while the output season_no
                // column shows the name looked up from t_bd_season_code, so the filter value must
                // be a code.
                whereSql.Append(" AND t_bd_item_info.season_no like @season_no");
            }
            //大类
            if (conditions.ContainsKey("pro_code1") && !string.IsNullOrEmpty(conditions["pro_code1"].ToObject<string>()?.Trim()))
            {
                // Likewise the filter compares the stored code, whereas the output pro_code1
                // column holds code_name from t_bd_base_code with type S1.
                whereSql.Append(" AND t_bd_item_info.pro_code1 like @pro_code1");
            }
            //中类
            if (conditions.ContainsKey("pro_code2") && !string.IsNullOrEmpty(conditions["pro_code2"].ToObject<string>()?.Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.pro_code2 like @pro_code2");
            }

            //价格级别权限
            // CheckDataGrant runs even when the setting is off; its result is only used inside the
            // useDataRight branch.
            DataRightType right;
            string dataGrantString;
            // When this setting is off, the block below adds nothing and rows are returned
            // regardless of brand or category grants.
            var useDataRight = this._sysSetSrv.UsePriceDataAuthorization();
            // right and dataGrantString are read only when hasDataRight is true.
            var hasDataRight = this.CheckDataGrant(currentOperId, out right, out dataGrantString);
            if (useDataRight)
            {
                //有数据权限
                if (hasDataRight)
                {
                    #region 有数据权限
                    // A right other than Brand or Category adds no restriction even though
                    // hasDataRight is true.
                    if (right == DataRightType.Brand)
                    {
                        //有品牌权限                        
                        var v = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");                        
                        //品牌编码是单层6位
                        if (v == "1")
                        {
                            // dataGrantString is placed verbatim inside IN(...), so it has to
                            // already be a comma-separated list of SQL literals; the same string
                            // fills both IN lists in the branches below.
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataGrantString);
                        }
                        //品牌编码是3层，每层为2位
                        else
                        {
                            // A grant matches when it equals the brand's first two or first one
                            // characters, so grant 'AB' admits brand 'AB0102', while a grant
                            // longer than two characters never matches.
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrantString);
                        }
                    }
                    else if (right == DataRightType.Category)
                    {
                        //有类别权限
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantString);
                    }

                    #endregion
                }
                //没有数据权限
                else
                {
                    // An always-false predicate keeps the query valid but returns no rows when
                    // authorization is required and the operator has no grant.
                    whereSql.Append(" AND 1=2");
                }
            }

            // Since the join predicate is always appended, the length is never zero here and the
            // WHERE clause is always emitted; "1=1" lets every appended condition start with AND.
            var whereSqlStr = whereSql.Length > 0 ? string.Format("Where 1=1 {0}", whereSql.ToString()) : "";
            // {1} appears in the d, f and e subqueries and inside g's latest-date lookup; g's
            // outer rows are tied to that lookup by item, branch and date, so they follow the same
            // branch filter.
            var branchSql = conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()) ? " and branch_no like @branch_no" : "";
            // string.Format fills every {0} and {1}; any other brace added to the template would
            // make it throw a FormatException.
            var sqlStr = string.Format(sql.ToString(), whereSqlStr, branchSql);

            return sqlStr;
        }

        /// <summary>
        /// Returns a bare select list of SUM expressions over column aliases of GetSqlString's
        /// query, with no SELECT or FROM.
        /// </summary>
        protected override string GetSumSqlString()
        {
            #region sql
            // Each SUM names an alias from the report query, so renaming a column there needs the
            // same change here; init_amt2, settle_amt2, nosettle_amt and pi_amt_notax get no total
            // from this list.
            var sumSql = @"SUM(init_qty) AS init_qty,
                     SUM(init_amt) AS init_amt,
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(settle_qty) AS settle_qty,
                     SUM(settle_amt) AS settle_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total ";
            #endregion

            return sumSql;
        }

    }
}
