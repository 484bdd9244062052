/*
 * Builds the SQL for a sales summary by item category, adding up quantities, amounts, cost and
 * profit from t_da_jxc_daysum rows for items and their categories. GetSqlString collects filter
 * fragments, branch scope, price data rights and a GROUP BY into one builder. It then wraps that
 * builder in "Where 1=1" and places the result into the {0} slot of the SELECT. GetDefaultSort
 * gives the order for the result. Each @name used here must be bound by a SqlParameter guarded by
 * the same presence test.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSaleClsSummaryAppService : BaseReportAppService<RptSaleClsSummaryDTO>
    {
        /// <summary>
        /// Returns the full statement. The WHERE and GROUP BY clauses both come from the {0} slot.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder queryBaseSql = new StringBuilder();
            // Category codes split into levels by length: 0102 gives grandfather 01, father 0102
            // and item_clsno '', since the code is shorter than six characters. avg_rate is profit
            // over sale amount, and 0 when the sale sum is 0, which avoids dividing by zero. The
            // right join keeps items with no category row, and the inner join keeps only items
            // with day rows.
            queryBaseSql.Append(@" SELECT 
                                    substring(c.item_clsno, 1, 2) as item_clsno_grandfather,
                                    (case len(substring(c.item_clsno, 1, 4)) when 4 then substring(c.item_clsno, 1, 4) else '' end) as item_clsno_father,
                                    (case len(substring(c.item_clsno, 1, 6)) when 6 then substring(c.item_clsno, 1, 6) else '' end) as item_clsno,
                                    b.item_clsname,   
                                    sum(a.so_qty+pos_qty+pos_send_qty-pos_ret_qty) as sale_qty,   
                                    sum(a.so_amt+pos_amt-pos_ret_amt) as sale_amt,   
                                    sum(a.avg_cost_amt) as avg_cost_amt,   
                                    sum(a.avg_profit_amt) as avg_profit_amt,
                                    (case sum(a.so_amt+pos_amt-pos_ret_amt) when 0 then 0 else (sum(a.avg_profit_amt)/sum(a.so_amt+pos_amt-pos_ret_amt)) end) as avg_rate  
                                    FROM    
                                    t_bd_item_cls b right join t_bd_item_info c on b.item_clsno = c.item_clsno  inner join
	                                t_da_jxc_daysum a on a.item_no=c.item_no
                        {0} ");

            StringBuilder queryWhereSql = new StringBuilder();
            // Always appended first, so only rows with some sale or return activity are summed.
            queryWhereSql.Append(" AND (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date tests here compare oper_date directly, with no conversion. Each test is
                // added only when its date is given.
                queryWhereSql.Append(" AND a.oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The LIKE fragments expect their values to carry any wildcard; this method binds
                // no parameters.
                queryWhereSql.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND c.main_supcust like @sup_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND isnull(c.item_brand,'''') like @item_brand");
            }

            #region 分支机构
            string grantBranch = GetGrantBranch(
                                             currentOperId,
                                             currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch fragment.
            if (currentOperId != "1001")
            {
                //4-总部  1-直营店  2-加盟店    currentBranchTradeType 当前登录分支机构经营业态信息
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //如果是登录是直营店【只能查看当前分支】, 加盟店   
                        queryWhereSql.AppendFormat(" AND left(A.branch_no,4)={0}", grantBranch);
                    }
                    else
                    {
                        queryWhereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // A "0000" login without area login adds no branch fragment, so all branches
                    // are summed.
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            queryWhereSql.AppendFormat(" AND left(A.branch_no,4) IN({0})", grantBranch);
                        }
                        else
                        {
                            // 1=2 is false for every row, so an area login without a grant returns
                            // nothing.
                            queryWhereSql.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion

            #region 价格数据权限

            // The out arguments of CheckDataGrant overwrite both values before use.
            var dataRightType = DataRightType.Brand;
            string dataRigths = string.Empty;
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            //检测登录账号是否有商品采购价或商品售价的数据权限,true有权限,false没有权限; dataRigths-物品的品牌或物品类型
            bool dataRight = CheckDataGrant(currentOperId, out dataRightType, out dataRigths);
            if (usePriceDataAuthorization)
            {
                if (dataRight)
                {
                    //商品品牌权限
                    if (dataRightType == DataRightType.Brand)
                    {
                        // "1" requires an exact brand match. Any other value matches on the first
                        // two or the first one characters.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            queryWhereSql.AppendFormat(" AND (c.item_brand IN({0})) ", dataRigths);
                        }
                        else
                        {
                            queryWhereSql.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", dataRigths);
                        }
                    }
                    //商品分类权限
                    else if (dataRightType == DataRightType.Class)
                    {
                        // The category prefix test reads B, the category table. The brand test
                        // above reads c, the item table.
                        queryWhereSql.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataRigths);
                    }
                }
                else
                {
                    // Price authorization on with no right granted empties the summary.
                    queryWhereSql.Append(" AND 1=2");
                }
            }
            #endregion

            // GROUP BY must stay the last fragment appended, since anything added after it would
            // follow GROUP BY in the SQL.
            queryWhereSql.Append("  GROUP BY c.item_clsno,b.item_clsname   ");
            // "Where 1=1" lets the first fragment start with AND.
            var whereSql = queryWhereSql.Length > 0 ? string.Format("Where 1=1 {0}", queryWhereSql.ToString()) : "";

            string resultSql = string.Format(queryBaseSql.ToString(), whereSql);
            return resultSql;
        }

        /// <summary>
        /// Sorts by the item_clsno output column, the six-character level, in ascending order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno asc";
        }

    }


}
