/*
 * Builds the SQL for a sales analysis report that totals daily item sales per branch and per
 * two-character item-class prefix, then trims subtotal rows from the result. GetSqlString fills a
 * fixed template with two placeholders: {0} takes a WHERE clause and {1} the class-prefix length.
 * The WHERE clause is assembled from optional request filters, branch permission rules keyed on
 * the current operator and branch, and optional price-authorization limits by brand or class.
 * Query runs the base report query and then, unless subtotals are requested, drops rows flagged as
 * subtotals.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleAnalysisBigClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                 string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query sums t_rm_daysum per branch and class prefix, and the outer query
            // derives the totals. For sale_qty 10, ret_qty 2 and giv_qty 1, sum_qty is 9. For
            // sale_amt 100, ret_amt 20 and chg_amt 0.5, sum_amt is 80 and real_amt is 79.5.
            // not_tax_amt divides the net amount by 1 + sale_tax, so a net of 113 at sale_tax 0.13
            // gives 100 and tax_amt 13. The chg subquery totals change amounts from 'CHG' pay rows
            // per branch, item, barcode and day, with the day written as a 10-character date
            // string.
            var SqlString = @"select 
                               cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                           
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
                               (cls.sale_amt - cls.ret_amt ) as sum_amt,
                                cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt,                 --税额    
                                cls.chg_amt ,                --抹零金额
                                (cls.sale_amt - cls.ret_amt-cls.chg_amt ) as real_amt --实收金额
                        FROM
                        ( SELECT 
                               t_bd_branch_info.branch_clsno,
                               ba.branch_clsname,
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               left(t_bd_item_info.item_clsno,{1}) as item_clsno, 
                               item_clsname = dbo.fn_get_cls_name(left(t_bd_item_info.item_clsno,{1})),                          
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                                isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt,
                                isnull(sum(isnull(chg.chg_amt,0.00)),0.00) as chg_amt  
                          FROM t_rm_daysum left join t_bd_item_info on t_rm_daysum.item_no = t_bd_item_info.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            left join (
SELECT saleflow.branch_no,saleflow.item_no,saleflow.item_barcode,CONVERT(VARCHAR(10),saleflow.oper_date,120) oper_date,
sum(dbo.fn_get_chg(saleflow.flow_no, payflow.sale_amount, payflow.pay_amount, payflow.sell_way, saleflow.sell_way, payflow.voucher_no, saleflow.sale_money)) AS chg_amt
FROM t_rm_saleflow saleflow
INNER JOIN t_rm_payflow payflow ON saleflow.flow_no = payflow.flow_no
WHERE payflow.pay_way = 'CHG'
group by saleflow.branch_no,saleflow.item_no,saleflow.item_barcode,CONVERT(VARCHAR(10),saleflow.oper_date,120)
) chg on t_rm_daysum.branch_no = chg.branch_no and t_rm_daysum.item_no = chg.item_no and t_rm_daysum.item_barcode = chg.item_barcode and t_rm_daysum.oper_date = chg.oper_date
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                left(t_bd_item_info.item_clsno,{1}) 
                        ) cls";


            // Collects filter fragments that each begin with " AND ", so they can follow "WHERE
            // 1=1" in any combination.
            var sb = new StringBuilder();
            // A key whose value is empty or only whitespace is treated as absent. Date and code
            // values go in as named parameters, not as text in the SQL.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE matches exactly when the supplied value has no wildcards, and matches a
                // pattern when it does.
                sb.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType key only switches this clause on. The filter compares
                // the first four characters of the branch number with branches of the @trade_type
                // parameter.
                sb.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // otherWhere is pasted straight into the SQL: as a single value after "=" or
            // "branch_header =", and as a list inside IN(...) for area logins.
            string otherWhere = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //进行机构数据权限控制
            if (currentOperId != "1001")
            {
                // The permission rules run only for operators other than "1001", who see every
                // branch. The first case is a login from a branch other than "0000".
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(otherWhere))
                    {
                        // A header branch sees branches whose branch_header equals the granted
                        // value, plus the trade_type '1' branch with that number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + otherWhere + " or (trade_type = '1' and branch_no =" + otherWhere + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(t_rm_daysum.branch_no,4)=" + otherWhere);
                        }
                    }
                    else
                    {
                        // "1=2" makes the report return no rows when the operator has no granted
                        // branches.
                        sb.Append(" AND 1=2");

                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // An area login at "0000" is limited to the granted branch list, with
                    // trade_type '1' branches removed.
                    if (!string.IsNullOrEmpty(otherWhere))
                    {
                        sb.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + otherWhere + ")");
                        sb.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(otherWhere))
                    {
                        // A plain "0000" login excludes branches that have a non-"0000" header or
                        // trade_type '1'. Here otherWhere is only checked for being empty and is
                        // not inserted.
                        sb.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }

            }

            #region 根据进价售价区分大小类
            DataRightType dataRightType;
            string grantCodes;
            // Brand or class limits apply only when price data authorization is turned on.
            bool isUsePriceMgr = UsePriceDataAuthorization();

            // CheckDataGrant fills dataRightType and grantCodes, and those are read only when it
            // returns true.
            bool hasgrant = CheckDataGrant(currentOperId, out dataRightType, out grantCodes);
            if (isUsePriceMgr)
            {
                if (hasgrant)
                {
                    if (dataRightType == DataRightType.品牌)
                    {
                        // The setting defaults to "0". With "1", the full item_brand must be in
                        // the grant list. Otherwise its first two or first one characters are
                        // matched.
                        string isBrand6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (isBrand6Bit == "1")
                        {
                            // grantCodes is placed unchanged inside IN(...), so it has to be a
                            // ready SQL value list.
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantCodes);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantCodes);
                        }
                    }
                    else if (dataRightType == DataRightType.商品分类)
                    {
                        // Class grants match the first two or the first one characters of
                        // item_clsno, so a grant of "01" covers class "0105". Other right types
                        // add no filter.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantCodes);
                    }

                }
                else
                {
                    // Authorization is on but no grant was found, so the query returns no rows.
                    sb.Append(" AND 1=2");
                }
            }
            #endregion
            // With no fragments collected, {0} becomes empty and the statement has no WHERE at
            // all.
            var WhereString = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // "2" fills every {1}, so items are grouped by the first two characters of item_clsno,
            // and the class name comes from that same prefix: "0105" groups as "01".
            var whereSql = string.Format(SqlString, WhereString, "2");

            return whereSql;
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId,
                   string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The base query runs the statement and maps the rows into DTOs, and the subtotal
            // filtering below works on what it returns.
            var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo,
                    currentBranchTradeType, isAreaLogin, currentAreaNo, time);


            // If hasSum is missing or null, subtotals are kept. Any value other than "1", such as
            // "0", removes them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // Subtotal rows are recognised by the marker text "小计" in either branch_no or
                // branch_clsno. The null checks skip rows that have no value in the field being
                // tested.
                list.RemoveAll(t => { return t.branch_no != null && t.branch_no.Contains("小计"); });
                list.RemoveAll(t => { return t.branch_clsno != null && t.branch_clsno.Contains("小计"); });
            }

            return list;
        }
    }
}
