/*
 * Builds the SQL text for a report that totals approved sales (SO) and return (RI) sheet lines per
 * customer and item class. The totals cover quantities, amounts, gift quantities, cost, gross
 * profit, untaxed sales, tax and a profit ratio. GetSqlString starts from a fixed query template
 * whose one placeholder is filled from a StringBuilder. The builder collects fixed filters, an
 * optional filter for each non-blank condition, branch limits tied to the operator and login
 * branch, and price data-right limits. The GROUP BY and the closing of the derived table are
 * appended to that same builder, so template and builder only form valid SQL together. Condition
 * values are referenced as named parameters, while granted branch and area lists are written into
 * the text directly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusClsAppService : BaseReportAppService<RptCustSaleQueryCusClsDTO>
    {
        /// <summary>
        /// Returns the finished query text. The template's inner joins drop detail lines that have
        /// no brand, partner or class row, while the outer apply keeps lines that have no
        /// combination match. sml_qty counts send_qty, but sml_amt does not, so gift quantities
        /// raise the quantity but not the amount; send_amt carries them signed by sheet type.
        /// Example: an SO line with real_qty 2, valid_price 113 and tax 0.13 gives sub_amt_tax
        /// 2*113/1.13 = 200, sml_amt 226 and tax_amt 26.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // profit_per divides avg_amt, which nets returns against sales, by sml_amt, which
            // nets them too. It rounds to two places and returns text. Zero sales give
            // '0' instead of a division error. Example: avg_amt 25 and sml_amt 100 give '0.25'.
            // Cost takes the detail cost_price, or fn_get_avg_cost for the item and branch when
            // that is null. The quantity including gifts is divided by tr1.item_qty, or by 1 when
            // the item is not a combination component. tax_amt is net sales minus net untaxed
            // sales.
            string _backLng = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
                          SELECT	t_bd_supcust_info.supcust_no as sup_no, --客户编码
		                            t_bd_supcust_info.sup_name as sup_name, --客户名称
		                            t_bd_item_info.item_clsno, --类别编码
		                            t_bd_item_cls.item_clsname, --类别名称
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty else 0 end) as real_qty, ---销售数量 
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_qty, --小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty, ---退货数量
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt,  --销售金额
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sml_amt,--小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as return_amt  ,---退货金额
                                    sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,  
		                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty * valid_price,0)) as send_amt,  
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) 
                                            when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                                     sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                                    t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                                    t_wm_sheet_detail.tax) * -1
                                    else 0 end) as sub_amt_tax ,--不含税售价金额
                                   -- profit_per='0.00%',---毛利率
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                                    t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                                    t_wm_sheet_detail.tax) * -1
                                    else 0 end)) as tax_amt --税额 
                           from t_bd_item_info
                                inner join t_bd_item_brand on t_bd_item_info.item_brand=t_bd_item_brand.item_brand
                                inner join t_wm_sheet_detail on t_bd_item_info.item_no=t_wm_sheet_detail.item_no
                                inner join t_wm_sheet_master on t_wm_sheet_master.sheet_no=t_wm_sheet_detail.sheet_no
                                inner join t_bd_supcust_info on t_wm_sheet_master.supcust_no=t_bd_supcust_info.supcust_no
                                inner join t_bd_item_cls on t_bd_item_cls.item_clsno=t_bd_item_info.item_clsno
                                outer apply (  select top 1 tc.item_qty 
                                            from t_bd_item_info ti 
                                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                            where ti.combine_sta='4' and tc.item_no=t_wm_sheet_detail.item_no
                                            ) as tr1 
            {0}";
            // Each fragment begins with AND so that, in any combination, it can follow the WHERE
            // 1=1 prefix added at the end.
            StringBuilder str = new StringBuilder();
            // Only approved SO and RI sheets are counted, and only partners flagged 'C' in
            // t_bd_supcust_info are kept.
            str.Append(" AND (t_wm_sheet_master.trans_no='SO' or t_wm_sheet_master.trans_no='RI')");
            str.Append(" AND t_wm_sheet_master.approve_flag='1'");
            str.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");//销售方为客户
            // Each optional filter is added only when the key exists and its value is non-blank
            // after trimming; the value is not put into the text but referenced as a named
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            // These LIKE filters match exactly when the parameter value has no wildcard characters
            // and match by pattern when it does, e.g. '0101%' for every code starting with 0101.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            //销售方
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_bd_item_info.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                str.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the sheet's branch with branch_no of the
                // branches whose class matches the pattern, e.g. sheet branch 000105 is tested as
                // 0001.
                str.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose partner's customer class matches, looking the class up again
                // among rows flagged 'C'.
                str.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            // grantBranch is written into the SQL text as it stands, so it must already be in SQL
            // literal form. It is a single value in the branch-header and single-branch filters,
            // and a comma-separated list inside IN for area logins.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction; every other operator is limited
            // according to the login branch and the area flag.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant adds 1=2, which makes the query return no rows rather than
                    // every branch.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {

                        // A header branch sees branches whose branch_header equals the granted
                        // value, plus the granted branch itself when its trade_type is '1'. Any
                        // other branch sees only sheets whose four-character branch prefix equals
                        // the granted value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            str.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch
                            + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            str.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        str.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        str.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        str.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        str.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        str.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        str.Append(" AND 1=2");
                    }
                }
            }
            // This default is replaced through CheckDataGrant's out argument before it is
            // compared.
            Domain.Admin.Contract.DataRightType type = new Domain.Admin.Contract.DataRightType();
            string grantArea = null;
            //检查是否启动数据授权功能
            bool unableDataGrant = UsePriceDataAuthorization();
            //检测操作员是否拥有浏览价格的数据权限
            bool hasDataGrant = CheckDataGrant(currentOperId, out type, out grantArea);

            // When price data authorization is on, an operator without a grant gets 1=2 and no
            // rows. When it is off, no brand or class filter is added.
            if (unableDataGrant)
            {
                if (hasDataGrant)
                {
                    // grantArea is written into IN(...) as it stands and must already be a SQL
                    // list. A grant type other than Brand or QualifyKind adds no filter.
                    if (type == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        string result = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Setting "1" compares the whole brand code. Any other value compares the
                        // first two and the first one characters, so brand A305 passes a grant
                        // list holding 'A3' or 'A'.
                        if (result == "1")
                        {
                            str.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", grantArea);
                        }
                        else
                        {
                            str.AppendFormat(@" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantArea);
                        }
                    }
                    else if (type == Domain.Admin.Contract.DataRightType.QualifyKind)
                    {
                        // Item classes use the same two-character and one-character prefix test
                        // against the granted list.
                        str.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantArea);
                    }
                }
                else
                {
                    str.Append(@" AND 1=2");
                }
            }
            // The GROUP BY follows the WHERE filters inside the template's derived table, and ')a'
            // closes and names it. SQL Server requires that alias for the outer select that
            // computes profit_per.
            str.Append("  group by t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name,t_bd_item_info.item_clsno,t_bd_item_cls.item_clsname )a  ");
            // The fixed filters always put text in the builder, so the WHERE 1=1 prefix is always
            // added here.
            string strWhere = str.Length > 0 ? string.Format(" WHERE 1=1 {0}", str.ToString()) : "";
            // _backLng is used as a format string, so any literal brace later added to the
            // template must be doubled, or string.Format throws FormatException.
            string sql = string.Format(_backLng, strWhere);
            return sql;

        }

    }

}
