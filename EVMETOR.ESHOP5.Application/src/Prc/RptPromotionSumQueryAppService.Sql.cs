/*
 * Builds the SQL for a promotion sales summary: sale-flow rows are left-joined to plan, rule,
 * item, class, brand, branch and supplier tables, then grouped by branch, item, plan and price
 * pair. GetSqlString fills one {0} slot in the select text with a WHERE clause that collects, in
 * order, a base promotion filter, optional parameterised search filters, a branch-access filter, a
 * price-data-access filter and finally the GROUP BY. GetSumSqlString gives the totals column list
 * over that query's aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class RptPromotionSumQueryAppService : BaseReportAppService<RptPromotionSumQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {


            #region 数据源
            // Returns ('B') count negative in quantity and money, and gifts ('C') move their
            // discount into send_amt instead of pre_amt. Example: source_price 10, sale_price 8,
            // qty 3 gives pre_amt 6 for a normal sale, -6 for a return, and for a gift pre_amt 0
            // and send_amt 6. item_picture uses max() because it is not in the GROUP BY. The
            // pro_code subqueries are allowed because the raw pro_code columns are grouped on.
            // With left joins, a sale row is kept even when it has no plan or item match.
            string strDataSource = @" 
              SELECT 
                        t_bd_branch_info.branch_no,
                        t_rm_saleflow.item_no,
                        t_rm_saleflow.source_price,
                        t_rm_saleflow.sale_price,
                        sum((case t_rm_saleflow.sell_way  when 'B' then  -1 else 1 end) * t_rm_saleflow.sale_qnty) as sale_qnty,
                        sum(case t_rm_saleflow.sell_way when 'B' then -t_rm_saleflow.sale_money else t_rm_saleflow.sale_money end) as sale_money,
                        sum((case t_rm_saleflow.sell_way  when 'B' then  -1 when 'C' then 0 else 1 end)*( t_rm_saleflow.source_price - t_rm_saleflow.sale_price)*t_rm_saleflow.sale_qnty) as pre_amt,
                        sum((case t_rm_saleflow.sell_way  when 'C' then 1 else 0 end)*( t_rm_saleflow.source_price - t_rm_saleflow.sale_price)*t_rm_saleflow.sale_qnty) as send_amt,
                        t_rm_plan_master.rule_no, 
                        t_rm_plan_master.range_flag,
						  ( case t_rm_plan_master.range_flag when 'A' then '全场' when 'B' then '品牌'
                          when 'C' then '类别' when 'I' then '商品' 
                          when 'W' then '类别+品牌' when 'O' then '类别或品牌'   else '商品' end) as range_name,
                        t_rm_plan_rule.rule_describe,
                        t_rm_saleflow.spec_flag,
                        t_rm_saleflow.plan_no,
                      ( case t_rm_saleflow.spec_flag when 'pc' then '议价' when 'pd' then '手工折扣' when 'pv' then '会员价' else (case len(isnull(t_rm_saleflow.plan_no,'')) when 0 then '手工赠送' else '方案促销' end) end) as spec_name,
						t_bd_item_info.item_name,item_picture=max(t_bd_item_info.item_picture),
                        t_bd_item_info.item_clsno,
                        t_bd_item_info.item_brand,
                        t_bd_item_info.item_subno,
                        t_bd_item_info.unit_no,
                        t_bd_item_cls.item_clsname,
                        t_bd_item_brand.item_brandname,
                        t_bd_branch_info.branch_name,
                        --t_bd_item_info.pro_code1,
                        --t_bd_item_info.pro_code2,
                        --t_bd_item_info.pro_code3,
                        --t_bd_item_info.pro_code4,
                        --t_bd_item_info.pro_code5,
                       -- t_bd_item_info.pro_code6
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
                        FROM  t_rm_saleflow left join t_rm_plan_master on t_rm_plan_master.plan_no = t_rm_saleflow.plan_no 
                              left join t_rm_plan_rule on (t_rm_plan_master.rule_no = t_rm_plan_rule.rule_no and t_rm_plan_master.range_flag = t_rm_plan_rule.range_flag )
                              left join t_bd_item_info on t_bd_item_info.item_no = t_rm_saleflow.item_no
                              left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_saleflow.branch_no
                              left join t_bd_item_cls on t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
                              left join t_bd_item_brand on t_bd_item_info.item_brand = t_bd_item_brand.item_brand
                              left join t_bd_supcust_info on (t_bd_item_info.main_supcust = t_bd_supcust_info.supcust_no and t_bd_supcust_info.supcust_flag = 'S')
            {0}";
            #endregion

            #region 查询条件
            StringBuilder strWhere = new StringBuilder();
            // Only promotion-related rows are kept: those with a plan, a spec flag or sell_way
            // 'C'. len() of a NULL column is NULL, so a NULL plan_no or spec_flag fails its test.
            strWhere.Append(" AND ( len(t_rm_saleflow.plan_no) > 0 or len(t_rm_saleflow.spec_flag) > 0 or t_rm_saleflow.sell_way='C')");

            //区间查询
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The text filters use like, so wildcards come from the bound value. A value with
                // no wildcard matches exactly.
                strWhere.Append(" AND t_bd_branch_info.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_plan_master.plan_no like @plan_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.main_supcust like @supcust_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.item_no like @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_subno like @item_subno");
            }

            //门店数据权限、区域登录权限

            var branchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch filter at all. Every other operator is limited by the
            // first four characters of branch_no, and an empty grant string adds 1=2, which
            // returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchs))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // branchs is spliced into the text as-is, so it must already be a
                            // single SQL literal here. For a branch header this matches the
                            // branches whose branch_header equals it, or itself when its
                            // trade_type is '1'.
                            strWhere.Append(" AND left(t_bd_branch_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchs + " or (trade_type = '1' and branch_no =" + branchs + ") )");
                        }
                        else
                        {
                            strWhere.Append(" AND left(t_bd_branch_info.branch_no,4)=" + branchs);
                        }
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchs))
                    {
                        // Here branchs is placed inside IN(...), so it must be a comma-separated
                        // list of SQL literals. trade_type '1' branches are then removed even if
                        // they are listed.
                        strWhere.Append(" AND left(t_bd_branch_info.branch_no,4) IN(" + branchs + ")");
                        strWhere.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");                        
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchs))
                    {
                        // For a plain "0000" login, branchs is only tested for emptiness. The
                        // filter instead drops branches whose header is not "0000", as well as
                        // trade_type '1' branches.
                        strWhere.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }

                }
            }

            DataRightType reightType;
            string dataString;
            bool isPriceAuth = UsePriceDataAuthorization();
            // CheckDataGrant runs even when price authorization is off, but its results are read
            // only inside the isPriceAuth block.
            bool isHaveGrant = this.CheckDataGrant(currentOperId, out reightType, out dataString);
            if (isPriceAuth)
            {

                // With price authorization on, an operator without a grant sees nothing. A grant
                // of a type other than Brand or Cls adds no filter.
                if (isHaveGrant)
                {
                    if (reightType == DataRightType.Brand)
                    {
                        // With setting "1", brands must match the granted codes exactly. Otherwise
                        // a brand passes when its first two or first one characters are granted.
                        // For example, a grant of '01' admits brand '0105'.
                        var oneLevelType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (oneLevelType == "1")
                        {
                            // dataString is placed inside IN(...), so it must already be a list of
                            // SQL literals.
                            strWhere.AppendFormat(" AND (t_bd_item_brand.item_brand IN({0})) ", dataString);
                        }
                        else {
                            strWhere.AppendFormat(" AND (left(t_bd_item_brand.item_brand,2) IN({0}) OR  left(t_bd_item_brand.item_brand,1) IN({0})) ", dataString);
                        }
                    }
                    else if (reightType == DataRightType.Cls)
                    {
                        // Class grants always match on a two- or one-character prefix. There is no
                        // setting for exact matching here.
                        strWhere.AppendFormat(" AND (left(t_bd_item_cls.item_clsno,2) IN({0}) OR left(t_bd_item_cls.item_clsno,1) IN({0})) ", dataString);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }
            #endregion

            #region 分组条件
            // GROUP BY is appended to the same builder as the filters, so any condition added
            // after this point would land after GROUP BY and break the query. plan_no and both
            // prices are grouped, so one item sold at two prices yields two rows.
            strWhere.Append(@" GROUP BY
                        t_bd_branch_info.branch_no, 
                        t_rm_saleflow.item_no,
                        t_rm_saleflow.plan_no,
                        t_rm_saleflow.source_price,
                        t_rm_saleflow.sale_price,
                        t_rm_plan_master.rule_no, 
                        t_rm_plan_master.range_flag,
                        t_rm_plan_rule.rule_describe,
                        t_rm_saleflow.spec_flag,
						t_bd_item_info.item_name,
                        t_bd_item_info.item_clsno,
                        t_bd_item_info.item_brand,
                        t_bd_item_info.item_subno,
                        t_bd_item_info.unit_no,
                        t_bd_item_cls.item_clsname,
                        t_bd_item_brand.item_brandname,
                        t_bd_branch_info.branch_name,
                        t_bd_item_info.pro_code1,
                        t_bd_item_info.pro_code2,
                        t_bd_item_info.pro_code3,
                        t_bd_item_info.pro_code4,
                        t_bd_item_info.pro_code5,
                        t_bd_item_info.pro_code6
              ");
            #endregion
            // strWhere is never empty because the base filter is always added, so WHERE is always
            // present. 1=1 lets every clause start with AND.
            var where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            var sql = string.Format(strDataSource, where);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Uses only aliases from GetSqlString's select list, so renaming sale_qnty,
            // sale_money, pre_amt or send_amt there also requires changing them here.
            var sumSql = @"SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(pre_amt) AS pre_amt,
                     SUM(send_amt) AS send_amt  ";

            return sumSql;
        }

    }
}
