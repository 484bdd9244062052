/*
 * Builds the SQL text for a brand and class sales report in which each item is rolled up to the
 * class whose number equals the first two characters of its own class number. Unlike a per-class
 * price report, it has no price join and no ratio column. Request filters, branch data permissions
 * and optional brand or class price authorization are collected as " AND ..." fragments, then
 * placed into the template's {0} slot behind " WHERE 1=1". A second override maps each summable
 * output column to a SUM expression.
 */
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptBrandSaleAnalysisBrandClassLAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassLDTO>
    {
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sums are wrapped in isnull, so an empty group reports 0. The outer select derives
            // totals: sale_qty 10, ret_qty 2 and giv_qty 1 give sum_qty 9, and sale_amt 40 minus
            // ret_amt 8 gives sum_amt 32. The class join uses left(item_clsno,2), so items of
            // class "0103" and "0107" both fall into the row for class "01". An item whose
            // two-character class is not found, or whose brand is not found, still counts, under a
            // null group. The template passes through string.Format, so {0} must be its only
            // brace.
            string sqlTemplate = @"
                select         cls.item_brand,
                               cls.item_brandname,
                               cls.item_clsno,
                               cls.item_clsname,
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
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,                                
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt                                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            // Each fragment below begins with " AND", so the order of appends does not change the
            // result.
            StringBuilder sqlWhere = new StringBuilder();
            // A filter is added only when the key exists and its trimmed value is non-empty. The
            // date bounds are inclusive on both ends.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            // The bound value is the LIKE pattern, so any prefix matching comes from the wildcards
            // the caller supplies. The same applies to the class, branch class and year filters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            // This filter tests the full class number, while grouping uses its first two
            // characters. A narrow pattern therefore limits which rows are summed, but they still
            // appear under the two-character class.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // brand_one_level_6bit defaults to "0". Only "1" turns the brand filter into an
                // exact match.
                var brandOneLevel6Bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brandOneLevel6Bit == "1")
                {
                    sqlWhere.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    sqlWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }

            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //年份
            if (conditions.ContainsKey("year_no") && !String.IsNullOrWhiteSpace(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }
            //季节
            if (conditions.ContainsKey("season_id") && !String.IsNullOrWhiteSpace(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is matched exactly against season_no, while year above uses LIKE.
                sqlWhere.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            #region 数据权限处理

            // The granted branch is looked up before the operator check, although operator "1001"
            // bypasses every branch restriction. In each case below, an empty branchId appends
            // "1=2" so that no rows come back.
            var branchId = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, isContainRunHo: true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(branchId))
                    {
                        // A header branch sees branches whose branch_header equals branchId, plus
                        // branchId itself when its trade_type is '1'. A non-header branch sees
                        // only rows whose first four branch characters equal branchId.
                        if (IsBranchHeader(currentBranchNo))
                            sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchId + " or (trade_type = '1' and branch_no =" + branchId + ") )");
                        else
                            sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4)=" + branchId);
                    }
                    else sqlWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)/*如果是总部门店类型，且登陆用户为区域负责人，需要根据权限数据查询，没有权限的返回空列表*/
                {
                    // branchId becomes an IN list here, so it can name several branches. Branches
                    // with trade_type '1' are removed from that list.
                    if (!String.IsNullOrEmpty(branchId))
                    {
                        //区域门店
                        sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + branchId + ")");
                        sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sqlWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000") /*不是区域权限*/
                {
                    // This case is reached only when isAreaLogin is false. branchId only has to be
                    // non-empty, and its value is not used. Branches with a header other than
                    // "0000", or with trade_type '1', are excluded.
                    if (!String.IsNullOrEmpty(branchId))
                        //总部特殊经营门店
                        sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    else
                        sqlWhere.Append(" AND 1=2");
                }
            }
            #endregion

            #region 价格授权（厂商、品牌、分类）

            // CheckDataGrant is called even when UsePriceDataAuthorization is false, in which case
            // its result is ignored. When authorization is on, a missing grant empties the report.
            var getDataGrantTypeResult = default(DataRightType);
            string areaId;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool isHaveDataAuthority = CheckDataGrant(currentOperId, out getDataGrantTypeResult, out areaId);
            if (usePriceDataAuth)
            {
                if (isHaveDataAuthority)
                {
                    if (getDataGrantTypeResult == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)
                    {
                        var brandOneLevel6Bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")
                        {
                            // With the setting at "1", areaId is inserted as an exact IN list of
                            // brand codes.
                            sqlWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", areaId);
                        }
                        else
                        {
                            // Otherwise a brand passes when its two- or one-character prefix is in
                            // areaId. If areaId held 'A1','B', brand "A105" passes via "A1" and
                            // brand "B77" via "B".
                            sqlWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", areaId);
                        }
                    }
                    else if (getDataGrantTypeResult == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ItemClass)
                    {
                        // Class grants apply the same prefix test to item_clsno. Grant types other
                        // than Brand and ItemClass add nothing.
                        sqlWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", areaId);
                    }
                }
                else
                {
                    sqlWhere.Append(" AND 1=2");
                }
            }
            #endregion
            // With no fragments, {0} becomes empty and the query has no WHERE. Otherwise "1=1"
            // gives the leading AND fragments something to follow.
            var sql = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            var result = string.Format(sqlTemplate, sql);
            return result;
        }


        /// <summary>
        /// Keys are the outer select's column aliases, each mapped to a SUM of that column. Brand
        /// and class names and numbers are not summable and are left out.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // A new dictionary is built on every call. Adding an output column to the template
            // needs a matching entry here for it to be totalled.
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"ret_qty", new SumExpression("SUM(ret_qty)")},
                {"ret_amt", new SumExpression("SUM(ret_amt)")},
                {"giv_qty", new SumExpression("SUM(giv_qty)")},
                {"giv_amt", new SumExpression("SUM(giv_amt)")},
                {"pre_amt", new SumExpression("SUM(pre_amt)")},
                {"sum_qty", new SumExpression("SUM(sum_qty)")},
                {"sum_amt", new SumExpression("SUM(sum_amt)")}
            };
        }

    }
}
