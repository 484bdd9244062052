/*
 * Builds the SQL for a sales report that totals daily summary rows (t_rm_daysum) per item class
 * and brand, then derives net quantity and amount in an outer select. GetSqlString collects every
 * WHERE fragment in one StringBuilder in a fixed order: request filters, then branch-scope limits,
 * then data-right limits. It then splices them into the {0} placeholder of the query template. The
 * filters use named parameters such as @beginDate whose values are not set in this code.
 * GetSumDictionary and GetDefaultSort refer to the outer select's column aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品牌销售分析报表【品牌大类】
    /// </summary>
    public partial class RptBrandSaleAnalysisClassBrandAppService : BaseGroupReportAppService<RptBrandSaleAnalysisClassBrandDTO>
    {
        /// <summary>
        /// 根据条件获取Sql语句
        /// </summary>
        /// <param name="conditions">过滤条件</param>
        /// <returns>返回结果Sql语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
          string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {



            // The {0} placeholder sits before GROUP BY, so filters act on single daysum rows
            // before they are summed. The left joins keep daysum rows with no matching item,
            // class, brand or branch, and group them under null keys. In the outer select, sum_qty
            // adds gift quantity but sum_amt leaves out giv_amt: sale_qty 10, ret_qty 2, giv_qty 1
            // gives 9, while sale_amt 100 and ret_amt 20 give 80.
            var sqlString = @"
                select         cls.item_clsno,
                               cls.item_clsname,                                                     
	                           cls.item_brand,
                               cls.item_brandname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,             
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt                                                        
                        FROM
                        ( SELECT                                                          
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,       
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,                       
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt                                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname,       
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname
                        ) cls";

            #region 查询条件

            // Every fragment begins with " AND" because the fragments are later chained after
            // "WHERE 1=1".
            StringBuilder condition = new StringBuilder();
            // A filter is added only when its key exists and its trimmed value is non-empty, so a
            // value of only spaces adds no filter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Wildcards for LIKE must be inside the bound @branch_no value; without any, LIKE
                // acts as an exact match.
                condition.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting brand_one_level_6bit is read with a default of "0". Only "1" gives
                // exact brand equality; any other value uses LIKE matching.
                var number = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (number == "1")
                {
                    condition.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    condition.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }                
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The request key is season_id, but it is compared with the season_no column, by
                // equality rather than LIKE.
                condition.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            #endregion

            #region 机构权限范围
            // Branch-scope limits are skipped entirely when the operator id is "1001". Otherwise
            // the case depends on whether currentBranchNo is "0000" and on isAreaLogin.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranch is placed into the SQL text as-is, so here it must
                            // already be one valid SQL value. Only the first four characters of
                            // the daysum branch number are compared.
                            condition.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            condition.Append(" AND left(t_rm_daysum.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // "1=2" makes the whole WHERE false, so an operator with no granted
                        // branches gets an empty report.
                        condition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In this case grantBranch sits inside IN(...), so it must be a
                        // comma-separated list of SQL values. Branches with trade_type '1' are
                        // then removed.
                        condition.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + grantBranch + ")");
                        condition.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        condition.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 数据权限            

            DataRightType dataType;
            string dataRightCode;
            // CheckDataGrant is always called, but its result only counts when
            // UsePriceDataAuthorization returns true. Otherwise no data-right filter is added at
            // all.
            var usePriceDataAuthorization = this.UsePriceDataAuthorization();
            var result = CheckDataGrant(currentOperId, out dataType, out dataRightCode);

            if (usePriceDataAuthorization)
            {
                if (result)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        var number = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (number == "1")
                        {
                            // dataRightCode is formatted straight into IN(...), so it must be a
                            // list of SQL literals.
                            condition.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightCode);
                        }
                        else
                        {
                            // The {0} slot is used twice, for a prefix match on the first two or
                            // first one characters of the brand code. For example, brand "A105"
                            // matches a list holding 'A1' or 'A'.
                            condition.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightCode);
                        }

                    }
                    else if (dataType == DataRightType.Class)
                    {
                        // Classes always use the same two- or one-character prefix rule, without
                        // reading the brand setting. Any other dataType adds no filter.
                        condition.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightCode);
                    }
                }
                else
                {
                    // A failed data-grant check empties the report in the same way as the branch
                    // checks.
                    condition.Append(" AND 1=2");
                }
            }
            #endregion


            // When condition is empty, no WHERE clause is added and every daysum row is summed.
            string whereString = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            // string.Format treats braces in the template as format items, so any literal brace
            // added to the SQL would have to be written doubled.
            var sqlString1 = string.Format(sqlString, whereString);

            return sqlString1;
        }


        /// <summary>
        /// 合计项
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Each expression sums an outer-select alias, so a key must match a column that query
            // returns. sum_qty and sum_amt are totals of the per-group net values.
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},

            };
        }


        protected override string GetDefaultSort()
        {
            // Default ordering is by class number, which is a column of the outer select.
            return "item_clsno";
        }

    }
}
