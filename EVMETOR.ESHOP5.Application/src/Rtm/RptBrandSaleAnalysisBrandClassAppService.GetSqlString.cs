/*
 * Builds the SQL text for a sales report grouped by item brand and item class. It sums daily sale
 * rows and prices the sold quantity at a branch price, so each group also gets a ratio of its
 * actual sales amount to that priced amount. Request filters, a branch data-permission filter and
 * an optional brand or class price-authorization filter are each appended to one StringBuilder as
 * an " AND ..." fragment. These fragments then fill the template's {0} slot behind " WHERE 1=1".
 * Request values stay as named @ parameters and must be bound under those names when the query
 * runs, while permission values are written straight into the text.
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
    public partial class RptBrandSaleAnalysisBrandClassAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassDTO>
    {
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each inner sum is wrapped in isnull, so a group reports 0 rather than null. The
            // outer select derives totals: sale_qty 10, ret_qty 2 and giv_qty 1 give sum_qty 9,
            // and sale_amt 40 minus ret_amt 8 gives sum_amt 32. amt prices each row's sale_qty at
            // the sale_price stored for the first four characters of its branch number (branch
            // "000102" uses "0001"), with a missing price counting as 0. With amt 50, per is 40 /
            // 50 = 0.8, and the CASE gives 0 instead of dividing by zero. Rows with no matching
            // item, brand or class still count, under a null group.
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
                               (cls.sale_qty - cls.ret_qty+cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.amt,
                              per = (CASE cls.amt WHEN 0 THEN 0 ELSE cls.sale_amt / cls.amt END)                        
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
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                               isnull(sum(isnull(t_rm_daysum.sale_qty,0)*isnull(t_pc_branch_price.sale_price,0)),0) as amt                                             
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no 
                            left join t_pc_branch_price on t_rm_daysum.item_no=t_pc_branch_price.item_no  and t_pc_branch_price.branch_no=LEFT(t_rm_daysum.branch_no,4)                                      
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            // Every fragment added below starts with " AND", so their order does not matter and
            // they only need the "1=1" head added at the end.
            StringBuilder sqlWhere = new StringBuilder();
            // A filter is added only when its key is present and its trimmed value is non-empty.
            // Both date bounds are inclusive.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            // LIKE uses the bound value itself as the pattern, so whether this matches exactly or
            // by prefix depends on the wildcards the caller puts in the value. The same holds for
            // the class, branch class and year filters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting brand_one_level_6bit is read with a default of "0". Only the value
                // "1" switches the brand filter to exact equality.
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
                // Unlike year, the season filter is an exact match, and its key season_id maps to
                // the column season_no.
                sqlWhere.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            #region 数据权限处理

            // The granted branch is fetched before the operator check, yet operator "1001" skips
            // this whole branch restriction. In each case below, an empty branchId appends "1=2",
            // which yields no rows rather than all rows.
            var branchId = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, isContainRunHo: true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(branchId))
                    {
                        // For a branch that IsBranchHeader reports as a header, rows come from
                        // branches whose branch_header equals branchId, plus branchId itself when
                        // its trade_type is '1'. Any other branch sees only rows whose first four
                        // branch characters equal branchId.
                        if (IsBranchHeader(currentBranchNo))
                            sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchId + " or (trade_type = '1' and branch_no =" + branchId + ") )");
                        else
                            sqlWhere.Append(" AND left(t_rm_daysum.branch_no,4)=" + branchId);
                    }
                    else sqlWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)/*如果是总部门店类型，且登陆用户为区域负责人，需要根据权限数据查询，没有权限的返回空列表*/
                {
                    // Here branchId forms the body of an IN list, so it may hold several branch
                    // numbers. Branches with trade_type '1' are then dropped even when listed.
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
                    // This case is reached only when isAreaLogin is false. Only whether branchId
                    // is empty matters here, not its value. Branches with a header other than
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

            // CheckDataGrant runs even when price authorization is off, but its grant type and
            // areaId are used only when UsePriceDataAuthorization returns true. With authorization
            // on and no grant, the query returns nothing.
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
                            // With the setting at "1", areaId is spliced in as an exact IN list of
                            // brand codes.
                            sqlWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", areaId);
                        }
                        else
                        {
                            // Otherwise a brand passes when its first two or first one characters
                            // appear in areaId. If areaId held 'A1','B', brand "A105" passes
                            // through "A1" and brand "B77" passes through "B".
                            sqlWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", areaId);
                        }
                    }
                    else if (getDataGrantTypeResult == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ItemClass)
                    {
                        // Class grants use the same one- or two-character prefix test on
                        // item_clsno. Any other grant type adds no filter.
                        sqlWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", areaId);
                    }
                }
                else
                {
                    sqlWhere.Append(" AND 1=2");
                }
            }
            #endregion
            // With no fragments, the slot is filled with an empty string and the query has no
            // WHERE at all.
            var sql = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            var result = string.Format(sqlTemplate, sql);
            return result;
        }


    }
}
