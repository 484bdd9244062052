/*
 * Builds the SQL and parameters for a per-sheet summary of approved wholesale sales (SO) and
 * return (RI) sheets, with quantities, amounts, cost, gross profit and a split of tax.
 * GetSqlString joins sheet masters to detail lines and maps component items onto their combined
 * item. It groups the rows by sheet and appends the optional filters and a branch-access clause
 * based on the logged-in operator. GetParams supplies values for the same optional filters,
 * testing the same condition keys so that every @name in the SQL has a matching parameter.
 * GetSumSqlString and GetDefaultSort give the totals-row aggregates and the default sheet_no
 * order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售单综合查询(单据汇总)的应用服务
    /// </summary>
    public class RptWholesaleItemClsQuerySheetSummaryAppService : BaseReportAppService<RptWholesaleItemClsQuerySheetSummaryDTO>
    {
        /// <summary>
        /// 查询数据的SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                                                            bool isAreaLogin, string currentAreaNo)
        {
           
            // The text ends in a {0} placeholder that string.Format fills with the WHERE and GROUP
            // BY tail, so any literal brace added here must be doubled. A detail line is rescaled
            // only when t_bd_item_combsplit links its item to a combined item with combine_sta
            // '4'. In that case quantities are divided by item_qty, the price is multiplied by it
            // and item_no becomes the combined item, which keeps the line amount: with item_qty 6,
            // a line of 12 at price 5 becomes 2 at 30, still 60. With no such link the divisor is
            // 1.
            string strSql = @" 
             SELECT   c.sheet_no,c.voucher_no,c.branch_no,
                                branch_name=(select top 1 branch_name from t_bd_branch_info where branch_no= c.branch_no),
                                c.oper_id,
                                oper_name=(select top 1 oper_name from t_sys_operator where oper_id=c.oper_id), 
                                c.oper_date,c.confirm_man,
                                confirm_manname=(select top 1 oper_name from t_sys_operator where oper_id=c.confirm_man),  
                                c.work_date,c.supcust_no,
                                supcust_name=( SELECT top 1 sup_name FROM t_bd_supcust_info WHERE  c.supcust_no=supcust_no and  supcust_flag='C'),
                                c.memo, '已审核' as approve_flag, 
                                isnull((select top 1 paid_sheetno from t_fm_recpay_flow where voucher_no = c.sheet_no),'') as paid_sheetno,
                                isnull((select pay_name from t_bd_payment_info where pay_flag = '2' and pay_way = isnull((select top 1 pay_way from t_fm_recpay_flow where voucher_no = c.sheet_no),'')),'') as pay_way,
		                        sum(case c.trans_no when 'SO' then b.real_qty else 0 end) as real_qty,---销售数量  
		                        sum(case c.trans_no when 'SO' then isnull(b.send_qty,0) else isnull(b.send_qty,0)*-1 end) as send_qty,---赠送数量  
		                        sum(case c.trans_no when 'SO' then isnull(b.send_qty,0) * b.valid_price  else isnull(b.send_qty,0)*b.valid_price *-1  end ) as send_amt,  --赠送金额
		                        (sum(case c.trans_no when 'SO' then (b.real_qty + isnull(b.send_qty,0)) else 0 end)- 
		                        sum(case c.trans_no when 'RI' then (b.real_qty + isnull(b.send_qty,0)) else 0 end)) as sml_real_qty, --小计数量  
		                        sum(case c.trans_no when 'RI' then b.real_qty else 0 end)*-1 as return_qty, ---退货数量  
		                        sum(case c.trans_no when 'SO' then b.real_qty * b.valid_price  else 0 end ) as sub_amt,  --销售金额
		                        sum(case c.trans_no when 'SO' then (isnull((b.cost_price), dbo.fn_get_avg_cost(b.item_no,c.branch_no) ) *(b.real_qty + isnull(b.send_qty,0)))
		                         when 'RI' then -(isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) *(b.real_qty + isnull(b.send_qty,0))) else 0 end ) as cost_amt,  --成本金额 
		                        sum((case c.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (b.sub_amt - isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) 
		                        *(b.real_qty + isnull(b.send_qty,0))) ) as avg_amt, 
	                           (sum(case c.trans_no when 'SO' then b.real_qty * b.valid_price  else 0 end )-
		                        sum(case c.trans_no when 'RI' then b.real_qty * b.valid_price  else 0 end )) as sml_sub_amt,--小计金额
		                        sum(case c.trans_no when 'RI' then b.real_qty * b.valid_price  else 0 end )*-1 as return_amt  ,---退货金额 
		                        sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price  / (1 + b.tax)
		                          when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
		                          when c.trans_no ='CO' and left(c.voucher_no,2)='SO' then b.real_qty * b.valid_price/ (1 + b.tax)
		                          when c.trans_no ='CO' and left(c.voucher_no,2)='RI' then b.real_qty * b.valid_price / 
		                          (1 + b.tax) * -1 else 0 end) as sub_tax_amt,---不含税金额
	                          ((sum(case c.trans_no when 'SO' then b.real_qty * b.valid_price  else 0 end )-
		                        sum(case c.trans_no when 'RI' then b.real_qty * b.valid_price  else 0 end ))-
	                          ( sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price  / (1 + b.tax)
				                        when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
				                        when c.trans_no ='CO' and left(c.voucher_no,2)='SO' then b.real_qty * b.valid_price  / (1 + b.tax)
				                        when c.trans_no ='CO' and left(c.voucher_no,2)='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
				                        else 0 end))) as tax_amt
                             FROM 
                                --t_wm_sheet_detail b,   
(select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,
                      w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
                      w.sale_price,
                      w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,
                      w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
                      isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no
                    		where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w) b,
                             t_wm_sheet_master c
            {0}";
            //添加查询条件
            StringBuilder builderWhere = new StringBuilder();
            // The detail-to-master join is a WHERE condition rather than a JOIN clause, so it has
            // to stay in builderWhere. In the cost and profit columns, a line whose cost_price is
            // null is costed with dbo.fn_get_avg_cost for its item and branch.
            builderWhere.Append(" AND b.sheet_no = c.sheet_no ");
            // Since every group is one sheet and each sheet has a single trans_no, an RI sheet
            // shows real_qty 0 and negative return, send, cost and profit figures. For an SO sheet
            // of 113 at tax 0.13, sub_tax_amt is 113 / 1.13 = 100 and tax_amt is 113 - 100 = 13.
            builderWhere.Append(" AND ( c.trans_no = 'SO' or c.trans_no = 'RI' )");
            // Only approved sheets pass, which is why the SELECT can emit approve_flag as a fixed
            // label.
            builderWhere.Append(" AND c.approve_flag='1'");//only 已审核的单据
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty. GetParams repeats exactly this test, so changing one side without the
            // other leaves an undeclared or unused parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builderWhere.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The @endDate value carries a time of day (see GetParams), so this inclusive
                // bound covers the whole of the chosen last day.
                builderWhere.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to this value, so the match is by prefix: "01" matches
                // both "01" and "0105".
                builderWhere.Append(" AND c.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // isnull lets sheets with no customer compare as an empty string instead of
                // dropping out of the LIKE.
                builderWhere.Append(" AND (isnull(c.supcust_no,'') like @supcust_no)");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // The customer-class match considers only t_bd_supcust_info rows with supcust_flag
                // 'C', the same flag used to look up supcust_name.
                builderWhere.Append(" AND c.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno) ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sheet's branch_no are compared with
                // branch_info rows whose class starts with the given prefix.
                builderWhere.Append(" AND left(c.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                builderWhere.Append(" AND c.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                // The type filter is a prefix match on top of the fixed SO/RI restriction, so it
                // can only narrow the result to one of those two.
                builderWhere.Append(" AND c.trans_no like @ddlSheetType");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // EXISTS keeps each sheet at most once even when it has several receipt flow rows,
                // so the grouped sums are not multiplied.
                builderWhere.Append(" AND EXISTS (select 1 from t_fm_recpay_flow r where r.voucher_no = c.sheet_no and r.pay_way like @pay_way)");
            }
            #region 根据登录人账号,以及所授权的可以访问的门店,来查看报表数据

            //获取当前登录门店的授权范围
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 skips this whole block and is not limited by branch. Every other
            // operator gets one of three clauses, chosen by login branch and area flag.
            if (currentOperId != "1001")//只有不是1001,才需要考虑授权
            {
                // A login outside "0000" sees only its own granted branch. An empty grant adds
                // 1=2, which returns no rows.
                if (currentBranchNo != "0000")//不等于总部,只能看自己的数据
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //查看自己的数据时,需要判断是不是具有二级管理编码的门店
                        if (IsBranchHeader(currentBranchNo))//具有二级管理编码
                        {
                            // When IsBranchHeader is true for the login branch, rows from any
                            // branch whose branch_header equals the grant are kept, and also the
                            // grant branch itself when its trade_type is '1'. grantBranch is
                            // written into the text as it stands, so it must already be a valid
                            // SQL value.
                            builderWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else//不具有二级管理编码
                        {
                            // Without that header status, the first four characters of the sheet's
                            // branch must equal the grant exactly.
                            builderWhere.Append(" AND left(c.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        builderWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)//是大区经理
                {

                    if (!string.IsNullOrEmpty(grantBranch))//授权门店不为空
                    {

                        // For an area login at "0000", grantBranch is used as an IN list, and rows
                        // of branches with trade_type '1' are then removed.
                        builderWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");

                        //只查询自营店
                        builderWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        builderWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")//普通总部人员
                {
                    if (!string.IsNullOrEmpty(grantBranch))//授权门店不为空
                    {
                        // For an ordinary "0000" login the grant only decides between all and
                        // nothing. Rows are kept unless their branch is listed with a
                        // branch_header other than '0000' or with trade_type '1'.
                        builderWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        builderWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            // GROUP BY is appended after every filter because it must follow the last WHERE
            // condition.
            builderWhere.Append(@"  group by c.sheet_no,c.voucher_no,c.branch_no,c.branch_no,c.oper_id,c.oper_date,
                                           c.confirm_man,c.work_date,c.supcust_no,c.memo");

            // builderWhere always holds the join and approval conditions, so the tail always
            // starts "WHERE 1=1", which lets every clause begin with AND.
            string strWhere = builderWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", builderWhere.ToString()) : "";
            string sqlString = string.Format(strSql, strWhere);
            return sqlString;
        }

        /// <summary>
        /// 要算总和的字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The totals are SUMs over the column aliases of the main query. sml_real_qty and
            // sml_sub_amt are already net of returns per sheet.
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // sheet_no is the grouping key, so this order is unique per row.
            return "sheet_no asc";
        }

        /// <summary>
        /// 获取sql参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Each block mirrors a condition test in GetSqlString, adding a parameter exactly when
            // that method adds its clause.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<System.DateTime?>();
                // If the supplied value converts to null, the lower bound falls back to a date far
                // in the past, so no row is excluded.
                System.DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                {
                    beginDate = begin.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<System.DateTime?>();
                // A value that converts to null leaves a bound far in the future.
                System.DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {                   
                    // An end date of today or later, when a snapshot time is supplied, is replaced
                    // by that time. Otherwise the bound becomes 23:59:59 of the chosen day; for
                    // example, yesterday becomes yesterday 23:59:59.
                    if (System.DateTime.Compare(end.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        var temp = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        endDate = temp;
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each text filter is trimmed and given a trailing "%" to match the LIKE prefix
                // matching in GetSqlString.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

    }
}
