/*
 * Builds a wholesale report that sums approved sales (SO) and returns (RI) per item, with a totals
 * row, a default sort and the query parameters. GetSqlString produces one grouped query whose {0}
 * placeholder is filled with optional filter clauses, branch grant clauses and data-right clauses.
 * GetParams produces a SqlParameter for each of the same condition keys, using the same blank
 * test. A filter clause is therefore appended exactly when its parameter is added. GetSumSqlString
 * totals the aliases that the grouped query returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
	/// RptWholesaleItemClsQueryItemSummaryAppService.cs 2015-8-12
    /// 进销存查询报表->业务逻辑控制类
	/// </summary>	
	public class RptWholesaleItemClsQueryItemSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryItemSummaryDTO>
	{
        /// <summary>
        /// 获取进销存查询专用sql串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals row for the report. Every numeric column is summed, including the unit price
            // sale_price, so its total is a sum of prices rather than a price.
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt,sum(sale_price) as sale_price,sum(sale_total_price) as sale_total_price";
        }

        /// <summary>
        /// 已审核批发销售（SO）与退货（RI）按商品汇总，算法同批发品牌汇总；零售金额为零售价乘小计数量
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sign factor that nets returns against sales: SO rows count +1 and RI rows -1.
            // Selling 10 of an item and taking 3 back gives sml_real_qty 7. The else branch yields
            // 0, but the WHERE clause admits only SO and RI rows.
            const string so = "case t_wm_sheet_master.trans_no when 'SO' then 1 when 'RI' then -1 else 0 end";
            // Unit cost of a detail row. It is cost_price when that is not null, otherwise
            // dbo.fn_get_avg_cost for the item at the sheet's branch. cost_amt multiplies it by
            // real plus send quantity, and avg_amt subtracts that cost from the row's sub_amt,
            // giving the signed margin.
            const string cost = "isnull(t_wm_sheet_detail.cost_price,dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no))";
            // Quantity sums add send_qty to real_qty, but amount sums use only real_qty times
            // valid_price, so given quantity is counted without an amount. tax is treated as a
            // rate: a gross 113 at 0.13 gives sub_tax_amt 100 and tax_amt 13. real_qty and sub_amt
            // cover SO only; return_qty and return_amt cover RI and are negated, so returning 3
            // gives -3. sale_total_price multiplies the net quantity by a.sale_price, which is
            // allowed because sale_price is grouped on. {0} is a string.Format placeholder, so any
            // literal brace added here must be doubled.
            string sql = @"SELECT a.item_no, a.item_name, a.item_subno, a.item_clsno,
                    (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = a.item_clsno) as item_clsname,
                    a.item_size, a.unit_no, dbo.fn_get_sup_name(a.main_supcust,'S') as main_supcust, a.sale_price,
                    sum((" + so + @")*(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) as sml_real_qty,
                    sum((" + so + @")*(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) * a.sale_price as sale_total_price,
                    sum((" + so + @")*t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price) as sml_sub_amt,
                    sum((" + so + @")*t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax)) as sub_tax_amt,
                    sum((" + so + @")*t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price)
                      - sum((" + so + @")*t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax)) as tax_amt,
                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty else 0 end) as real_qty,
                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price else 0 end) as sub_amt,
                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty,
                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price else 0 end)*-1 as return_amt,
                    sum((" + so + @")*isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,
                    sum((" + so + @")*isnull(t_wm_sheet_detail.send_qty,0) * t_wm_sheet_detail.valid_price) as send_amt,
                    sum((" + so + ")*" + cost + @"*(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) as cost_amt,
                    sum((" + so + ")*(t_wm_sheet_detail.sub_amt - " + cost + @"*(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)))) as avg_amt,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as pro_code1,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6
            FROM t_bd_item_info as a, " + WsmReportSql.Detail + @", t_wm_sheet_master
            WHERE t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no AND a.item_no = t_wm_sheet_detail.item_no
                AND t_wm_sheet_master.trans_no in ('SO','RI') AND t_wm_sheet_master.approve_flag='1' {0}
            GROUP BY a.item_no, a.item_name, a.item_subno, a.item_clsno, a.item_size, a.unit_no, a.main_supcust, a.sale_price,
                a.pro_code1, a.pro_code2, a.pro_code3, a.pro_code4, a.pro_code5, a.pro_code6";
            // Collects the extra WHERE conditions. Each one begins with " AND", so they can follow
            // the approve_flag test directly.
            StringBuilder sb = new StringBuilder();
            // A condition counts only if its key is present and its trimmed text is not empty.
            // GetParams applies this same test, so every @name appended below has a matching
            // parameter.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sb.Append(" AND t_wm_sheet_master.work_date >= @beginDate");
            if (has("endDate")) sb.Append(" AND t_wm_sheet_master.work_date <= @endDate");
            // With the parameter built as a trimmed value plus "%", this matches every branch code
            // that starts with the given text.
            if (has("branch_no")) sb.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            if (has("supcust_no")) sb.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            // Keeps sheets whose customer is a supcust_flag 'C' record whose class code starts
            // with the given prefix.
            if (has("supcust_clsno")) sb.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            if (has("item_no")) sb.Append(" AND a.item_no like @item_no");
            // Compares the first four characters of the sheet's branch with the branches whose
            // class matches the area prefix.
            if (has("branch_area")) sb.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area)");
            if (has("item_clsno")) sb.Append(" AND a.item_clsno like @item_clsno");
            // The brand filter is checked against the item's item_brand column.
            if (has("brand_no")) sb.Append(" AND a.item_brand like @brand_no");
            // Narrows the sheet type within SO and RI, which the base query already limits it to.
            if (has("ddlSheetType")) sb.Append(" AND t_wm_sheet_master.trans_no like @ddlSheetType");
            // Appends grant clauses built from the operator, the branch, the area-login flag and
            // the granted branches. IsBranchHeader is passed as a delegate, so it runs only if
            // AppendGrant invokes it.
            WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo));
            DataRightType rightType;
            string rights;
            // CheckDataGrant reports whether the operator has a data grant, and also returns its
            // right type and rights text.
            bool granted = CheckDataGrant(currentOperId, out rightType, out rights);
            // The data-right clauses use alias "a", so they apply to the item table. The
            // "brand_one_level_6bit" setting is read with "0" as its default.
            WsmReportSql.AppendDataRight(sb, UsePriceDataAuthorization(), granted, rightType, rights, _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"), "a");
            // The collected clauses land in the WHERE clause before GROUP BY. With no filters, the
            // placeholder becomes empty.
            return string.Format(sql, sb.ToString());
        }

        /// <summary>
        /// Used when the request gives no sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // item_no is the column alias of the grouped query.
            return "item_no asc";
        }
        /// <summary>
        /// 用于参数映射 与Query配合使用    
        /// </summary>
        /// <param name="conditions">要转换的参数</param>
        /// <returns>Query中要替换的参数列表</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds one parameter for each non-blank condition, using the keys GetSqlString
            // tests. With no conditions, the list is empty.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A date key that is present but blank adds no parameter, so the query must handle a
            // missing @beginDate. A value that cannot be parsed as a date falls back to
            // 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // A token that does not convert to a date yields null here, which leaves the
                // 1900-01-01 fallback in place.
                DateTime? dtime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime? time1 = new DateTime(1900, 1, 1,0,0,0);
                if (dtime.HasValue) time1 = dtime.Value;
                parameters.Add(new SqlParameter("@beginDate", time1));
            }

            // Blank values are skipped the same way as beginDate; an end value that cannot be
            // parsed becomes 9999-01-01.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                // Parsed like beginDate. Its upper bound then depends on the caller's time
                // argument.
                DateTime? dtime = conditions["endDate"].ToObject<DateTime?>();
                
                DateTime? time1 = new DateTime(9999, 1, 1,0,0,0);
                // Only a parsed date replaces the 9999-01-01 fallback.
                if (dtime.HasValue)
                {
                    // If the end date is today or later and the caller passed a time, that time
                    // becomes the upper bound. Otherwise the bound is stretched to the last second
                    // of the chosen day, e.g. 2015-08-12 gives 2015-08-12 23:59:59.
                    if(DateTime.Compare(dtime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // The bound becomes the caller's time itself, not a time on the chosen
                        // day.
                        time1 = time.Value;
                    }else
                    {
                        // 23:59:59 is added to the parsed value. For a date at midnight, this
                        // lands on the last second of that day.
                        DateTime dttime = dtime.Value;
                        DateTime endTime = dttime.AddHours(23);
                        time1 = endTime.AddMinutes(59).AddSeconds(59);

                    }
                }
                // The parameter is added whether or not the value parsed, because the query text
                // already contains @endDate for any non-blank key.
                parameters.Add(new SqlParameter("@endDate", time1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // Every code filter below is trimmed and given a trailing "%", so it matches as a
                // prefix (branch "01" matches "0101"), assuming the query compares it with LIKE.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            // Customer number becomes a prefix pattern, matching every customer code that starts
            // with it.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<String>().Trim() + "%"));
            }
            // Matched in the subquery against supcust_clsno of customer records.
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<String>().Trim() + "%"));
            }

            // Item number is matched as a prefix against a.item_no.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            // Area prefix, matched against branch_clsno in the branch subquery.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }
            // A class prefix such as "01" matches every class code that begins with "01".
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            // Brand prefix, compared with a.item_brand.
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<String>().Trim() + "%"));
            }
            // The sheet type also becomes a prefix pattern, so a short code matches every sheet
            // type that starts with it.
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<String>().Trim() + "%"));
            }
            // Parameter order does not matter, because each parameter is matched to the query by
            // its name.
            return parameters;
        }
	}
}
