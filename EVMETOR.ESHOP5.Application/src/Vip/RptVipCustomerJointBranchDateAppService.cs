/*
 * Builds the SQL text, summary expression, default sort and parameters for a report. For each
 * card, four-character branch prefix and day, the report counts distinct receipts, nets sale
 * quantities and divides them by totals over the whole filtered range. GetSqlString and GetParams
 * read the same conditions dictionary with identical presence tests, so every placeholder the SQL
 * names gets exactly one SqlParameter. Date and permission filters apply to both the per-card rows
 * and the single totals row. Card, mobile, salesperson and branch filters narrow only the per-card
 * rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip {
	/// <summary>
	/// 客户联单占比统计AppService
	/// </summary>
	public class RptVipCustomerJointBranchDateAppService : BaseReportAppService<RptVipCustomerJointBranchDateDTO> {
		/// <summary>
		/// 获取查询的SQL语句
		/// </summary>
		/// <param name="conditions">条件</param>
		/// <param name="currentOperId">当前操作员</param>
		/// <param name="currentAreaNo">当前区域</param>
		/// <returns></returns>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
			// Subquery a groups saleflow rows per card, branch prefix and yyyy-mm-dd day. Subquery
			// b aggregates without GROUP BY, so it yields one totals row that the comma join
			// attaches to every a row. qty_rate multiplies the integer COUNT values by 1.00 so 3
			// receipts of 12 give 0.25 rather than 0. Each rate is 0 when its divisor is 0 or
			// null. {0} sits in both subqueries, but {1} sits only in a, because b joins only
			// t_rm_vip_info and lacks the t_rm_saleman and t_bd_branch_info columns that {1}
			// filters name.
			string sql = @" 
                    SELECT  a.card_id ,
                            a.card_no ,
                            dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name ,
                            a.card_type ,
                            a.type_name ,
                            dbo.fn_getName_Tel_Show('1',a.mobile) as mobile ,
                            a.sale_id ,
                            a.sale_name ,
                            a.branch_no ,
                            a.branch_name ,
                            a.branch_clsno ,
                            ( SELECT TOP 1
                                        branch_clsname
                              FROM      t_bd_branch_area
                              WHERE     branch_clsno = a.branch_clsno
                            ) AS branch_clsname ,
                            a.oper_date ,
                            a.pos_qty ,
                            b.sum_qty AS sum_qty ,
                            ( CASE ISNULL(b.sum_qty, 0)
                                WHEN 0 THEN 0
                                ELSE ( a.pos_qty * 1.00 ) / ( b.sum_qty * 1.00 )
                              END ) AS qty_rate ,
                            a.sale_qty ,
                            b.sum_sale_qty ,
                            ( CASE ISNULL(b.sum_sale_qty, 0)
                                WHEN 0 THEN 0
                                ELSE a.sale_qty / b.sum_sale_qty
                              END ) AS sale_qty_rate ,
                            ( CASE ISNULL(a.pos_qty, 0)
                                WHEN 0 THEN 0
                                ELSE a.sale_qty / a.pos_qty
                              END ) AS joint_rate
                    FROM    ( SELECT    t_rm_saleflow.card_id ,
                                        t_rm_vip_info.card_no ,
                                        t_rm_vip_info.vip_name ,
                                        t_rm_vip_info.card_type ,
                                        t_rm_vip_type.type_name ,
                                        t_rm_vip_info.mobile ,
                                        t_rm_vip_info.sale_id ,
                                        t_rm_saleman.sale_name ,
                                        LEFT(t_rm_saleflow.branch_no, 4) AS branch_no ,
                                        t_bd_branch_info.branch_name ,
                                        t_bd_branch_info.branch_clsno ,
                                        CONVERT(VARCHAR(10), t_rm_saleflow.oper_date, 120) AS oper_date ,
                                        SUM(CASE sell_way
                                              WHEN 'A' THEN sale_qnty
                                              WHEN 'B' THEN -sale_qnty
                                              ELSE 0
                                            END) AS sale_qty ,
                                        COUNT(DISTINCT flow_no) AS pos_qty
                              FROM      t_rm_saleflow WITH ( NOLOCK )
                                        LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id
                                        LEFT JOIN t_rm_vip_type WITH ( NOLOCK ) ON t_rm_vip_type.type_id = t_rm_vip_info.card_type
                                        LEFT JOIN t_rm_saleman ON t_rm_vip_info.sale_id = t_rm_saleman.sale_id
                                        LEFT JOIN t_bd_branch_info WITH ( NOLOCK ) ON ( t_bd_branch_info.branch_no = LEFT(t_rm_saleflow.branch_no,
                                                                                    4) )
                                        {0}{1}
                              GROUP BY  t_rm_saleflow.card_id ,
                                        t_rm_vip_info.card_id ,
                                        t_rm_vip_info.card_no ,
                                        t_rm_vip_info.vip_name ,
                                        t_rm_vip_info.card_type ,
                                        t_rm_vip_type.type_name ,
                                        t_rm_vip_info.mobile ,
                                        t_rm_vip_info.sale_id ,
                                        t_rm_saleman.sale_name ,
                                        LEFT(t_rm_saleflow.branch_no, 4) , 
                                        t_bd_branch_info.branch_name ,
                                        t_bd_branch_info.branch_clsno ,
                                        CONVERT(VARCHAR(10), t_rm_saleflow.oper_date, 120)
                            ) a ,
                            ( SELECT    SUM(CASE sell_way
                                                WHEN 'A' THEN sale_qnty
                                                WHEN 'B' THEN -sale_qnty
                                                ELSE 0
                                            END) AS sum_sale_qty ,
                                        COUNT(DISTINCT flow_no) AS sum_qty
                                FROM    t_rm_saleflow WITH ( NOLOCK )
                                        LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id
                                        {0}
                            ) b";
			// sqlWhere1 holds filters on t_rm_saleflow columns only, which are valid in both
			// subqueries. sqlWhere2 holds filters that may name t_rm_saleman or t_bd_branch_info,
			// so it goes only into subquery a.
			StringBuilder sqlWhere1 = new StringBuilder();
			StringBuilder sqlWhere2 = new StringBuilder();
			// A filter is added only when its key exists and its trimmed value is non-empty.
			// GetParams repeats each test, so changing one side without the other leaves a
			// referenced parameter undeclared or a declared one unused.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
				sqlWhere1.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
				sqlWhere1.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
			}
			// These text filters use LIKE with a value that GetParams suffixes with %, making each
			// one a prefix match: card_no 88 matches 8801.
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_rm_vip_info.card_id LIKE @card_id");
			}
			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
			}
			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
			}
			if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_rm_vip_info.mobile LIKE @mobile");
			}
			// The condition key is sale_man, but the column compared is t_rm_saleman.sale_id.
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
				sqlWhere2.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
			}
			#region 权限
			// GetGrantBranch's result is spliced into the SQL text as is, so it must already be
			// literal SQL: a single value in the branch case and an IN list in the area case.
			// Operator 1001 skips every permission filter below.
			string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
			if (currentOperId != "1001") {
				// For a branch other than 0000, an empty grant string adds 1=2, so the query
				// returns no rows.
				if (currentBranchNo != "0000") {
					if (!string.IsNullOrEmpty(branchNoStr)) {
						// Header branches see the branches whose branch_header equals the grant
						// value, plus the grant branch itself when its trade_type is '1'. Other
						// branches see only their own four-character prefix.
						if (IsBranchHeader(currentBranchNo)) {
							sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoStr + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )");
						} else {
							sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4)=" + branchNoStr);
						}
					} else {
						sqlWhere1.Append(" AND 1=2");
					}
				} else if (currentBranchNo == "0000" && isAreaLogin != false) {
					if (!string.IsNullOrEmpty(branchNoStr)) {
						sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + branchNoStr + ")");
						sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
					} else {
						sqlWhere1.Append(" AND 1=2");
					}
				} else if (currentBranchNo == "0000") {
					if (!string.IsNullOrEmpty(branchNoStr)) {
						sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
					} else {
						sqlWhere1.Append(" AND 1=2");
					}
				}
			}
			#endregion
			// The WHERE keyword and the card_id check are always emitted, so sqlWhere2's leading
			// " AND" attaches to this WHERE.
			string branchSqlWhere = string.Format(" WHERE 1=1 AND ISNULL(t_rm_saleflow.card_id,'')<>'' {0}", sqlWhere1.ToString());
			// This is empty when no narrowing filter was set, so {1} disappears from subquery a.
			string sqlWhere = sqlWhere2.Length > 0 ? string.Format(" {0}", sqlWhere2.ToString()) : "";
			// {0} appears twice in the template, so the same WHERE reaches both subqueries and the
			// totals share the rows' date and permission scope.
			string sqlStr = string.Format(sql, branchSqlWhere, sqlWhere);
			return sqlStr;
		}

		/// <summary>
		/// The summary row recomputes joint_rate from summed totals instead of averaging the row
		/// rates. Rows 10/4 and 20/6 give 30/10 = 3, not the mean of 2.5 and 3.33.
		/// </summary>
		protected override string GetSumSqlString() {
			return "SUM(pos_qty) AS pos_qty,SUM(sale_qty) as sale_qty,(case SUM(pos_qty) when 0 then 0 else SUM(sale_qty) / SUM(pos_qty) end)  as joint_rate";
		}

		protected override string GetDefaultSort() {
			return "card_id";
		}
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
			List<SqlParameter> sqlParams = new List<SqlParameter>();
			// If the conversion yields null, 1900-01-01 is bound so that the @beginDate referenced
			// by the SQL still has a value.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
				DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
				DateTime begin_date = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate != null) {
					begin_date = beginDate.Value;
				}
				sqlParams.Add(new SqlParameter("@beginDate", begin_date));
			}
			// A null conversion binds 9999-01-01. An end date of today or later, with a
			// caller-supplied time, uses that moment as the upper bound. Otherwise 23:59:59 is
			// added so the whole end day is included; a midnight end date covers rows up to one
			// second before the next midnight.
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
				DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
				DateTime end_date = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate != null) {
					if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null) {
						end_date = (time.Value);
					} else {
						end_date = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
					}
				}
				sqlParams.Add(new SqlParameter("@endDate", end_date));
			}
			// Values are trimmed and suffixed with % to pair with the LIKE tests in GetSqlString.
			// The same presence test decides whether the parameter exists at all.
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
			}
			return sqlParams;
		}
	}
}
