/*
 * Builds the SQL text for a sales report that totals daily sales records by brand and by item
 * class, where the class comes from the first six characters of the item's class code.
 * GetSqlString starts from a fixed query with a {0} slot. It collects AND fragments from the
 * request conditions, the operator's branch scope and the data-right settings, then wraps them in
 * one WHERE clause and formats that into the slot. RowSql passes its arguments straight to
 * GetSqlString. The DTO adds class code and class name fields to the report row type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Rtm
{ 
	public partial class RptBrandSaleAnalysisBrandClassSAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassSDTO> 
    {         
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query sums each measure per brand and six-character class, and isnull
            // turns empty sums into 0. The outer query derives the totals: sale_qty 10, ret_qty 2
            // and giv_qty 1 give sum_qty 9, while sale_amt 100 and ret_amt 20 give sum_amt 80,
            // because the gift amount is not counted. The only brace pair in this text is {0},
            // which string.Format at the end replaces with the WHERE clause.
            string strSql = @"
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
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,6)
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            StringBuilder strAppendWhere = new StringBuilder();
            // This fragment is always added first, so the clause is never empty. Because Len of a
            // NULL class code is NULL, it also drops rows whose item found no t_bd_item_cls match
            // through the left join, so that join acts as a filter.
            strAppendWhere.Append(" and Len(t_bd_item_cls.item_clsno)>=6 ");

            // The date bounds are both inclusive, and either one may be given without the other.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE lets the caller pass a pattern; a value with no wildcard behaves as an
                // equality test.
                strAppendWhere.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This matches the item's full class code, whereas the grouping uses only its
                // first six characters.
                strAppendWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // Only the value "1" of the brand_one_level_6bit setting selects an exact brand
                // match; any other value uses LIKE.
                if (brand_one_level_6bit == "1")
                {
                    strAppendWhere.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    strAppendWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }                
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The season_id condition is compared by equality with the item's season_no
                // column.
                strAppendWhere.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            // The branch grant is fetched once and used in three shapes below: as a single value
            // after "=", as a list inside IN(...), and in the last case only tested for being
            // empty.
            string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips this whole branch-scoping block, so its results cover every
            // branch the other filters allow.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        // Header branches see the branches whose branch_header equals the granted
                        // value, plus a trade_type '1' branch with that number. Other branches see
                        // only rows whose four-character branch prefix equals it.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") )");
                        }
                        else
                        {
                            strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4)=" + grantBranchSql);
                        }
                    }
                    else
                    {
                        // When no branch grant exists, this always-false condition returns no rows
                        // instead of dropping the restriction.
                        strAppendWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + grantBranchSql + ")");
                        strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strAppendWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strAppendWhere.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType;
            string grantData;
            // Data rights apply only when price data authorization is on. In that case an operator
            // without a data right gets no rows, and a right of any type other than Brand or
            // ItemClass adds no filter.
            bool isPriceAuth = UsePriceDataAuthorization();
            bool hasDataRight = CheckDataGrant(currentOperId, out dataRightType, out grantData);
            if (isPriceAuth)
            {
                if (hasDataRight)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // grantData goes into the IN list as it stands, so it has to be a
                            // comma-separated list of SQL literals already.
                            strAppendWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantData);
                        }
                        else
                        {
                            // Without the six-character brand setting, a granted code matches
                            // items whose brand starts with it in the first two or the first one
                            // characters. For example, grant '1' matches brand '123' through
                            // left(...,1). Both {0} slots take grantData.
                            strAppendWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantData);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        // Class codes follow the same prefix rule, matched on the first two or the
                        // first one character.
                        strAppendWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantData);
                    }
                }
                else
                {
                    strAppendWhere.Append(" AND 1=2");
                }
            }
            // The leading 1=1 lets every fragment begin with AND.
            string whereSql = strAppendWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strAppendWhere.ToString()) : "";

            string resultSql = string.Format(strSql, whereSql);
           
            return resultSql;
        }

        /// <summary>
        /// 本报表的行查询，品牌中类报表（RptBrandSaleAnalysisBrandClassM）按 4 位类别取同一查询
        /// </summary>
        internal string RowSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // RowSql adds nothing of its own, so any change to GetSqlString changes its result
            // too.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

	}

	public partial class RptBrandSaleAnalysisBrandClassSDTO : BaseReportDTO	
	{	 
        /// <summary>
        /// 商品类别
        /// </summary>	
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>	
        public string item_clsname { get; set; }
      
	}	
}
