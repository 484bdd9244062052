/*
 * Builds the T-SQL text for a wholesale report that totals approved sales (SO) and return (RI)
 * sheet lines per item season and customer. The fixed SELECT holds a {0} slot. The method builds a
 * WHERE clause from optional query conditions. It then narrows that clause by the operator's
 * branch grant (from GetGrantBranch and IsBranchHeader) and by brand or item-class data rights
 * (from UsePriceDataAuthorization and CheckDataGrant). The GROUP BY goes into the same builder, so
 * it lands after every filter, and the finished text fills the slot.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 后台销售商品类别汇总表应用程序
    /// </summary>
    public partial class RptWholesaleItemClsQuerySeasonSummaryAppService : BaseReportAppService<RptWholesaleItemClsQuerySeasonSummaryDTO>
    {
        /// <summary>
        /// 获取 SQL 语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员 ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店的交易类型</param>
        /// <param name="isAreaLogin">是否是地区总部登录</param>
        /// <param name="currentAreaNo">当前操作员登录的地区</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns count against sales: return_qty and return_amt are multiplied by -1, and
            // send_qty, send_amt, cost_amt and avg_amt flip sign for RI lines. The derived detail
            // table maps a component to its combined item (combine_sta '4'): it divides real_qty
            // and send_qty by item_qty and multiplies valid_price by it, so 12 units at 2.00 with
            // item_qty 6 become 2 units at 12.00, still 24.00. tax_amt is net sales minus the
            // tax-free amount: 10 units sold at 11.30 with tax 0.13 give 113.00 - 100.00 = 13.00.
            string sql = @" 
              SELECT season_no as season_no, 
					
                    (select season_name from t_bd_season_code 
                    where t_bd_season_code.season_id = a.season_no) as season_name,---季节名称
                    t_wm_sheet_master.supcust_no as supcust_no,---客户编码
                    (select sup_name from t_bd_supcust_info 
                    where t_bd_supcust_info.supcust_no = t_wm_sheet_master.supcust_no and supcust_flag='C') as sup_name,---客户名称
                    sum(case t_wm_sheet_master.trans_no when 'SO' 
                    then t_wm_sheet_detail.real_qty else 0 end) as real_qty,  ----销售数量 
                    (sum(case t_wm_sheet_master.trans_no when 'SO' 
                    then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                    sum(case t_wm_sheet_master.trans_no when 'RI'
                    then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_real_qty, --小计数量
                    sum(case t_wm_sheet_master.trans_no when 'RI'
                    then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty,   ---退货数量
                    sum(case t_wm_sheet_master.trans_no 
                    when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt, ---销售金额 
                    (sum(case t_wm_sheet_master.trans_no 
                    when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                    sum(case t_wm_sheet_master.trans_no 
                    when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )) as sml_sub_amt, ---小计金额

                    sum(case t_wm_sheet_master.trans_no 
                    when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as 
                    return_amt  ,---退货数量
                    sum(case t_wm_sheet_master.trans_no when 'SO' then isnull(t_wm_sheet_detail.send_qty,0) else isnull(t_wm_sheet_detail.send_qty,0)*-1 end) as send_qty,---赠送数量  
                    sum(case t_wm_sheet_master.trans_no when 'SO' then isnull(t_wm_sheet_detail.send_qty,0) * t_wm_sheet_detail.valid_price  else isnull(t_wm_sheet_detail.send_qty,0)*t_wm_sheet_detail.valid_price *-1  end ) as send_amt,  --赠送金额
                    
                    sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) else 0 end ) as cost_amt,  --成本金额
                    sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) ) as avg_amt, 
                 

                    sum(case when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO' 
                    then t_wm_sheet_detail.real_qty else 0 end ) as reverse_so_qty ,
                    sum(case when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO'
                    then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as reverse_so_amt ,
                    sum(case when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='RI' 
                    then t_wm_sheet_detail.real_qty else 0 end )*-1 as reverse_ri_qty, 
                    sum(case when t_wm_sheet_master.trans_no ='CO'
                     and left(t_wm_sheet_master.voucher_no,2)='RI' then 
                    t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as reverse_ri_amt, 
                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax) * -1
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax) * -1
                    else 0 end) as sub_tax_amt,----不含税售价金额
                    ((sum(case t_wm_sheet_master.trans_no 
                    when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                    sum(case t_wm_sheet_master.trans_no 
                    when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ))-
                    (sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax) * -1
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax) * -1
                    else 0 end))) as tax_amt---税额
                    FROM t_bd_item_info as a,
(select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,
                      w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
                      w.sale_price,
                      w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,
                      w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
                      isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no
                    		where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w) t_wm_sheet_detail,   
                    --t_wm_sheet_detail,   
                    t_wm_sheet_master  
            {0}";

            // The first two conditions turn the comma-separated FROM list into inner joins (detail
            // to master by sheet_no, item master to the possibly remapped detail item_no); without
            // them the tables would cross-multiply. Only approved sheets of type SO or RI are
            // summed.
            StringBuilder where = new StringBuilder();
            where.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            where.Append(" AND a.item_no = t_wm_sheet_detail.item_no");
            where.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI') ");
            where.Append(" AND t_wm_sheet_master.approve_flag='1'");

            // Each optional filter is added only when its key exists and its value, read as a
            // string, is neither null nor blank after trimming; a JSON null becomes "" and is
            // skipped. The text names the @-parameter, never the value itself.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty((conditions["beginDate"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            // Uses <=, so the end date bound itself is included.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty((conditions["endDate"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            // LIKE is used, so any wildcard in the bound branch_no value acts as a pattern.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty((conditions["supcust_no"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            // Filters by customer class indirectly: keeps sheets whose customer is a 'C'-flagged
            // supcust_info row with a matching supcust_clsno.
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty((conditions["supcust_clsno"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            // Only the first four characters of the sheet's branch_no are compared with branches
            // whose branch_clsno matches, so longer branch codes fall under their four-character
            // prefix.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty((conditions["branch_area"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            // Filters on item master row a, which is the item after combined-item remapping.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty((conditions["item_clsno"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND a.item_clsno like @item_clsno");
            }

            // The season_id condition is matched against a.season_no, the same column the report
            // groups by.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty((conditions["season_id"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND a.season_no like @season_id ");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty((conditions["year_no"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND a.year_no like @year_no");
            }
            // This can only narrow the SO/RI rule above, since trans_no must still equal one of
            // those two values.
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty((conditions["ddlSheetType"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND t_wm_sheet_master.trans_no like @ddlSheetType");
            }

            #region 当前操作员查询权限
            //权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction; every other operator falls into exactly
            // one of the three cases below.
            if (currentOperId != "1001")
            {
                // At a branch other than "0000", an empty grant adds 1=2 so the query returns no
                // rows rather than all rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is concatenated into the text, so it must already be a valid
                        // SQL value. A header branch sees every branch it heads, plus itself when
                        // its trade_type is '1'; any other branch sees only its own four-character
                        // prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            where.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For an area login at "0000", grantBranch becomes the contents of IN(...), so
                    // it must be a comma-separated list; branches with trade_type '1' are then
                    // removed.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        where.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Without an area login, grantBranch is only checked for being non-empty. Its
                    // value is not used, and the filter drops every branch whose header is not
                    // '0000' or whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 查询数据权限商品分类或者品牌管理
            // rightType and dataGrant are filled by CheckDataGrant and read only when data
            // authorization is on and the check succeeds.
            Domain.Admin.Contract.DataRightType rightType = default(Domain.Admin.Contract.DataRightType);
            string dataGrant = null;
            bool userDataAuthorization = UsePriceDataAuthorization();//启用数据权限管理
            // CheckDataGrant runs whether or not authorization is enabled; its result matters only
            // inside the block below.
            bool checkResult = CheckDataGrant(currentOperId, out rightType, out dataGrant);
            if (userDataAuthorization)//启用数据权限管理
            {
                // With authorization on and no data grant for the operator, 1=2 empties the
                // report.
                if (checkResult)//如果是捆绑业务员
                {
                    // In both branches dataGrant is inserted verbatim inside IN(...), so it must
                    // already be a list of SQL literals. Goods rights match the first two or first
                    // one characters of item_clsno. A rightType other than BrandRight or Goods
                    // adds no filter.
                    if (rightType == Domain.Admin.Contract.DataRightType.BrandRight)//如果是品牌管理
                    {
                        string brandLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When brand_one_level_6bit is "1", brands must appear in the list
                        // exactly. Otherwise a brand matches on its first two or first one
                        // characters, e.g. brand "0312" passes a grant of '03' or '0'.
                        if (brandLevel6bit == "1")
                        {
                            where.AppendFormat(" AND (a.item_brand IN({0})) ", dataGrant);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataGrant);
                        }
                    }
                    else if (rightType == Domain.Admin.Contract.DataRightType.Goods)//如果是商品分类管理
                    {
                        where.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataGrant);
                    }
                }
                else//如果不是捆绑业务员
                {
                    where.Append(" AND 1=2");
                }
            }
            #endregion

            where.Append(@"  group by a.season_no,
                         t_wm_sheet_master.supcust_no");
            // The join conditions are always appended, so where is never empty and the WHERE form
            // is always used; the leading 1=1 lets every clause start with AND. Because the
            // builder ends with GROUP BY, any new filter must be appended before that line.
            var whereSql = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";

            // string.Format treats braces in sql as placeholders, so any literal { or } added to
            // the SELECT text must be doubled.
            var reSql = string.Format(sql, whereSql);
            return reSql;
        }

    }
}
