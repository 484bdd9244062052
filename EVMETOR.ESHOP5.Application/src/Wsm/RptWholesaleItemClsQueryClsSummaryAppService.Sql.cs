/*
 * Builds the SQL text and parameter list for a wholesale report that totals approved sales (SO)
 * and returns (RI) per item class and customer. GetSqlString fills one SELECT template with a
 * WHERE clause made from the request conditions, the operator's branch grants and the price
 * data-right settings, then closes it with GROUP BY. GetParams reads the same condition keys,
 * using the same non-empty test, and builds the matching SqlParameters. A placeholder such as
 * @beginDate is only written when its key has a value, so the two methods must keep their key
 * tests in step.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Wsm
{
	public partial class RptWholesaleItemClsQueryClsSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryClsSummaryDTO>
	{
		/// <summary>
		/// Returns a complete statement: the template below with its {0} replaced by "WHERE 1=1",
		/// the appended AND clauses and the GROUP BY. The per-branch and data-right clauses depend
		/// on the operator, branch and area arguments.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			#region sql
			// The template passes through string.Format, so any brace added to it must be doubled.
			// Return columns flip the sign of RI sums, and the sml_ columns subtract RI totals
			// from SO totals. Costs use cost_price, or dbo.fn_get_avg_cost when it is null. The
			// tax-free SO amount divides by (1 + tax): qty 2 at 11.3 with tax 0.13 gives 22.6 /
			// 1.13 = 20, and tax_amt = 22.6 − 20 = 2.6. The derived detail table reports a split
			// item under its comb_item_no. It divides the quantities by item_qty and multiplies
			// the price by it, so 12 at 2 with item_qty 6 becomes 2 at 12, still 24.
			string sql = @" 
              SELECT item_clsno as item_clsno, 
					
                    (select item_clsname from t_bd_item_cls 
                    where t_bd_item_cls.item_clsno = a.item_clsno) as item_clsname,---类别名称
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


			#endregion


			// The FROM list uses comma joins, so these two equality clauses are what join detail
			// to master and item. Without them every row would pair with every other row.
			StringBuilder whereSqlBuilder = new StringBuilder();
			whereSqlBuilder.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
			whereSqlBuilder.Append(" AND a.item_no = t_wm_sheet_detail.item_no");
			// Only approved sheets of the two types SO and RI are counted.
			whereSqlBuilder.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI') ");
			whereSqlBuilder.Append(" AND t_wm_sheet_master.approve_flag='1'");

			//日期区间
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// The value comes from GetParams, which uses 1900-01-01 when the token does not
				// parse to a date.
				whereSqlBuilder.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				// The value comes from GetParams, which widens a past end day to its last second.
				whereSqlBuilder.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
			}

			//机构
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// GetParams appends "%" to the value, so this is a prefix match: "01" matches
				// branch "0101".
				whereSqlBuilder.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
			}

			//客户
			if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
			{
				// This is a prefix match on the customer code, because the parameter ends in "%".
				whereSqlBuilder.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
			}
			//客户分类
			if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
			{
				// Restricts the report to customers (supcust_flag 'C') whose class code starts
				// with the given value.
				whereSqlBuilder.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
			}

			//区域分类
			if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
			{
				// Only the first four characters of the sheet's branch are compared with branches
				// whose class starts with the given value.
				whereSqlBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
			}
			//商品品类
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				// Filters on the item table's class, the same column the report groups by.
				whereSqlBuilder.Append(" AND a.item_clsno like @item_clsno");
			}

			//单据类型
			if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
			{
				// The value gets a trailing "%". It can only narrow the SO/RI restriction already
				// applied above.
				whereSqlBuilder.Append(" AND t_wm_sheet_master.trans_no like @ddlSheetType");
			}


			// This result is written into the SQL text as it stands, not as a parameter, in the
			// branch rules below.
			string sGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


			// Operator "1001" gets no branch restriction at all.
			if (currentOperId != "1001")
			{
				//默认情况
				if (currentBranchNo != "0000")
				{
					// An empty grant makes the whole query return no rows, through "1=2".
					if (!string.IsNullOrEmpty(sGrantBranch))
					{
						// For a header branch, the report covers every branch headed by the
						// granted branch, plus that branch itself when its trade_type is '1'.
						if (IsBranchHeader(currentBranchNo))
						{
							whereSqlBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + sGrantBranch + " or (trade_type = '1' and branch_no =" + sGrantBranch + ") )");
						}
						else
						{
							// For a branch that is not a header, the report covers only the
							// granted branch's four-character code.
							whereSqlBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + sGrantBranch);
						}
					}
					else
					{
						// Without any granted branch, the report returns nothing.
						whereSqlBuilder.Append(" AND 1=2");
					}
				}
				else if (currentBranchNo == "0000" && isAreaLogin != false)
				{
					// Head office under an area login sees only the granted branches, minus those
					// with trade_type '1'.
					if (!string.IsNullOrEmpty(sGrantBranch))
					{
						whereSqlBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + sGrantBranch + ")");
						//去掉加盟  
						whereSqlBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
					}
					else
					{
						// An area login with no grant returns no rows.
						whereSqlBuilder.Append(" AND 1=2");
					}
				}
				else if (currentBranchNo == "0000")
				{
					// Here the grant is only tested for emptiness. The filter keeps branches
					// headed by "0000" and drops those with trade_type '1'.
					if (!string.IsNullOrEmpty(sGrantBranch))
					{
						//总部组织机构 去掉加盟 
						whereSqlBuilder.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
					}
					else
					{
						// A head-office login with no grant returns no rows.
						whereSqlBuilder.Append(" AND 1=2");
					}
				}
			}

			//数据权限
			DataRightType type;
			// Filled by CheckDataGrant with the list text that is placed inside the IN(...)
			// clauses below.
			string dataRightContent;

			// When price data authorization is off, the data-right result is ignored and no brand
			// or class filter is added.
			bool isUsePriceDataAuthorization = UsePriceDataAuthorization();
			// This call runs every time, even when the result is not used.
			bool checkResult = CheckDataGrant(currentOperId, out type, out dataRightContent);
			if (isUsePriceDataAuthorization)
			{
				// A failed grant check empties the report when authorization is on.
				if (checkResult)
				{
					// Only Brand and ItemCls rights add a filter. Any other type leaves the rows
					// unrestricted.
					if (type == DataRightType.Brand)
					{
						// The system setting defaults to "0" when it is absent.
						string flagType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
						if (flagType == "1")
						{
							// With the setting "1", the full brand code must be in the granted
							// list.
							whereSqlBuilder.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightContent);
						}
						else
						{
							// Otherwise the first two or the first character of the brand is
							// matched, so the granted list may hold one- or two-character
							// prefixes. {0} is filled twice.
							whereSqlBuilder.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightContent);
						}

					}
					else if (type == DataRightType.ItemCls)
					{
						// Class rights match the first one or two characters of the item class
						// code.
						whereSqlBuilder.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightContent);

					}

				}
				else
				{
					whereSqlBuilder.Append(" AND 1=2");
				}
			}


			// The GROUP BY must stay the last thing appended; any clause added after it would fall
			// outside the WHERE. Its keys match the two non-aggregated columns, and the name
			// subqueries only use those keys.
			whereSqlBuilder.Append(@"  group by a.item_clsno,
                         t_wm_sheet_master.supcust_no");

			// The builder is never empty here, so "WHERE 1=1" is always added. It lets every
			// clause begin with AND.
			string whereSql = whereSqlBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSqlBuilder.ToString()) : "";
			// Fills the template's {0} with the WHERE clause and GROUP BY.
			string reportSql = string.Format(sql, whereSql);

			return reportSql;
		}

		/// <summary>
		/// Builds named parameters, so their order does not matter. time, when given, serves as the
		/// cutoff for a current or future end date.
		/// </summary>
		protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
		{
			List<SqlParameter> sqlPara = new List<SqlParameter>();

			//日期区间
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// The token is read once as a string for the empty test, then again as a nullable
				// date.
				DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
				// 1900-01-01 is kept when the value does not give a date.
				DateTime tempBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate.HasValue)
				{
					tempBeginDate = beginDate.Value;
				}
				// The parameter is added whenever the key is non-empty, which matches the
				// @beginDate clause in GetSqlString.
				sqlPara.Add(new SqlParameter("@beginDate", tempBeginDate));
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
				// 9999-01-01 is the upper bound used when the end value gives no date.
				DateTime tempEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate.HasValue)
				{
					// An end day of today or later, with time given, uses time exactly, so rows
					// after that moment are left out.
					if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
					{
						tempEndDate = time.Value;
					}
					else {

						// A past end day D becomes D 23:59:59, so the whole of that day is
						// included.
						tempEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
					}
				}
				// The parameter is added whenever the key is non-empty, which matches the @endDate
				// clause.
				sqlPara.Add(new SqlParameter("@endDate", tempEndDate));
			}

			//机构
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// The trimmed value plus "%" makes the LIKE a prefix match.
				sqlPara.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}

			//客户
			if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
			{
				// Uses the same trim-and-prefix form as branch_no.
				sqlPara.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
			}

			//客户分类
			if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
			{
				// The customer class prefix is used inside the subquery filter.
				sqlPara.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
			}

			//商品
			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				sqlPara.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
			}
			//区域分类
			if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
			{
				// The area class prefix is matched against t_bd_branch_info.branch_clsno.
				sqlPara.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
			}
			//商品品类
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				// The item class prefix is matched against a.item_clsno.
				sqlPara.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
			}


			//品牌
			if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
			{
				sqlPara.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
			}
			//单据类型
			if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
			{
				// The sheet type prefix is given a trailing "%" for LIKE.
				sqlPara.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<string>().Trim() + "%"));
			}

			// The list may be empty when no condition has a value. The SQL then contains no
			// placeholders.
			return sqlPara;
		}


	}
}
