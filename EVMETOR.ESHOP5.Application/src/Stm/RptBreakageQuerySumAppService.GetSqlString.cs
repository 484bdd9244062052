/*
 * Builds the T-SQL text for a per-item summary of approved JO sheets whose work_date falls between
 * @beginDate and @endDate. Optional request conditions become LIKE filters. A branch scope based
 * on the login and a brand or category data-right filter follow, all in one StringBuilder whose
 * text fills the {0} slot of the query template. Only sheet lines whose master db_no is '-' add to
 * quantity and amount, and other items still appear with zeros.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损单查询
    /// </summary>
    public partial class RptBreakageQuerySumAppService : BaseReportAppService<RptBreakageQuerySumDTO>
    {

      
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // The CASE keeps non-'-' lines in the group with 0, so an item with a '-' line of qty
            // 3 at 2.50 and a '+' line of qty 5 gives real_qty 3 and sub_amt 7.50. The text goes
            // through string.Format, so any literal brace added to it must be doubled.
            sb.Append(@"SELECT 
                        a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                        SUM(case when m.db_no='-' then (a.real_qty) else 0 end) as real_qty, --出库数量
                        SUM(case when m.db_no='-' then (a.real_qty*(a.valid_price)) else 0 end) as sub_amt --出库金额
                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
	                          a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'JO' and
	                          m.work_date between @beginDate and @endDate 
                              {0}
                              group by A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no ");
            //{0}数据权限标记

            StringBuilder sbFilter = new StringBuilder();

            // Each filter must be guarded exactly like its parameter in GetParams, or the query
            // names a parameter that was never added. A key present with a JSON null value adds no
            // filter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The SQL adds no % wildcard itself, so partial matching depends on the bound
                // value.
                sbFilter.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND m.order_man like @order_man ");
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND b.item_clsno like @item_clsno ");
            }


            // Computed for every caller but used only in the area-login case, where it is pasted
            // verbatim inside IN(...), so it must already be a comma-separated SQL list.
            string grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes lets the branch number sit inside a quoted literal, e.g. A'1
            // becomes A''1; a null branch becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

            // Operator 1001 gets no branch scope. Every other operator gets exactly one branch
            // filter, tested in order, so an area login with branch 0000 takes the area case.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)//区域登录只能查询本区域的数据
                {
                    // Sheets are matched on the first four characters of branch_no, so branch
                    // 00010203 counts under 0001.
                    sbFilter.Append(" AND left(m.branch_no,4) IN(" + grantBranchNos + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    sbFilter.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                }
                else if (this.IsBranchHeader(currentBranchNo)) //查询当前往来单位的数据
                {
                    // Covers branches headed by the current one, plus the current branch itself
                    // when its trade_type is '1'.
                    sbFilter.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else
                {
                    sbFilter.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }

            //数据权限过滤
            DataRightType dataRightType;
            string brandOrCats;
            bool userPriceDataAuth = UsePriceDataAuthorization();
            bool hasDataAuth = CheckDataGrant(currentOperId, out dataRightType, out brandOrCats);
            if (userPriceDataAuth)
            {
                if (hasDataAuth)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId(Admin.Contract.SysArgument.brand_one_level_6bit.ToString(), "0");
                        if (brand_one_level_6bit == "1")
                        {
                            sbFilter.AppendFormat(" AND (b.item_brand IN({0})) ", brandOrCats);
                        }
                        else
                        {
                            // Matches the granted codes against a one- or two-character brand
                            // prefix, so a granted 1 takes every brand beginning with 1.
                            sbFilter.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brandOrCats);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                            sbFilter.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brandOrCats);
                    }
                }
                else
                {
                    // Price data authorization is on but the operator has no grant, so 1=2 returns
                    // no rows.
                    sbFilter.Append(" AND 1=2");
                }
            }
            // Every fragment starts with AND, so the filters chain onto the WHERE; with none, {0}
            // becomes empty and GROUP BY follows the date range.
            string sql = string.Format(sb.ToString(), sbFilter);

            return sql;
        }


    }
}
