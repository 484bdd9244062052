/*
 * Builds a member sales report with one row per card, store and day, where the store is the first
 * four characters of the store number. The row holds net sales, distinct receipts and average
 * receipt value, and compares the row with totals over all cards in the same dates and permitted
 * stores. GetSqlString puts together the query text from the date filters, the store permission
 * rules and the per-customer filters. GetParams supplies the values for every @name that text
 * refers to. GetSumSqlString gives the footer aggregates and GetDefaultSort gives the default
 * order column, both for the base report class.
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
	/// 客户消费统计AppService
	/// </summary>
	public class RptVipCustomerConsumeBranchDateAppService : BaseReportAppService<RptVipCustomerConsumeBranchDateDTO> {
		/// <summary>
		/// 获取查询的SQL语句
		/// </summary>
		/// <param name="conditions">条件</param>
		/// <param name="currentOperId">当前操作员</param>
		/// <param name="currentAreaNo">当前区域</param>
		/// <returns></returns>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
			// In {0} sits the date and permission WHERE shared by both subqueries, and in {1} sit
			// the per-customer filters used only in subquery a. So b's sum_amt and sum_qty are
			// totals across all cards, and amt_rate and qty_rate are each row's share of them.
			// avg_price is the amount per receipt. Lines with sell_way 'B' subtract, so that
			// figure can be negative.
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
                            a.pos_amt ,
                            b.sum_amt AS sum_amt ,
                            ( CASE ISNULL(b.sum_amt, 0)
                                WHEN 0 THEN 0
                                ELSE a.pos_amt / b.sum_amt
                              END ) AS amt_rate ,
                            ( CASE ISNULL(a.pos_qty, 0)
                                WHEN 0 THEN 0
                                ELSE a.pos_amt / a.pos_qty
                              END ) AS avg_price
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
                                              WHEN 'A' THEN sale_money
                                              WHEN 'B' THEN -sale_money
                                              ELSE 0
                                            END) AS pos_amt ,
                                        COUNT(DISTINCT flow_no) AS pos_qty
                              FROM      t_rm_saleflow WITH ( NOLOCK )
                                        LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id
                                        LEFT JOIN t_rm_vip_type WITH ( NOLOCK ) ON t_rm_vip_type.type_id = t_rm_vip_info.card_type
                                        LEFT JOIN t_rm_saleman ON t_rm_vip_info.sale_id = t_rm_saleman.sale_id
                                        LEFT JOIN t_bd_branch_info WITH ( NOLOCK ) ON ( t_bd_branch_info.branch_no = LEFT(t_rm_saleflow.branch_no,
                                                                                      4) )
                                        {0}{1}
                              GROUP BY  t_rm_saleflow.card_id ,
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
                                                WHEN 'A' THEN sale_money
                                                WHEN 'B' THEN -sale_money
                                                ELSE 0
                                            END) AS sum_amt ,
                                        COUNT(DISTINCT flow_no) AS sum_qty
                                FROM      t_rm_saleflow WITH ( NOLOCK )
                                        LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id
                                        {0}
                            ) b ";
			// Date and permission terms collect here. Each is written with a leading " AND" so it
			// can follow the fixed WHERE built at the end.
			StringBuilder sqlWhere1 = new StringBuilder();
			// These terms name t_rm_saleman and t_bd_branch_info. Subquery b joins neither table,
			// so they can only go into slot {1}.
			StringBuilder sqlWhere2 = new StringBuilder();
			// The date terms here must stay in step with GetParams, which adds @beginDate and
			// @endDate under exactly the same non-empty tests.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
				// A whitespace-only value is trimmed to empty and adds no term, just as GetParams
				// then adds no @beginDate.
				sqlWhere1.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
				// The inclusive <= works with GetParams, which moves a past end date to 23:59:59
				// so that day's sales are counted.
				sqlWhere1.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
			}
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim())) {
				// t_rm_vip_info is LEFT JOINed, so any filter on its columns drops sales whose
				// card has no t_rm_vip_info row, because LIKE on NULL is not true.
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
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim())) {
				// The salesperson filter matches the sale_id code, not sale_name.
				sqlWhere2.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
				// This compares the full t_rm_saleflow.branch_no, not the four-character prefix
				// used for grouping. With the trailing % added in GetParams, "0101" also matches
				// "010123".
				sqlWhere2.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
				// branch_clsno comes from the store row joined on the four-character prefix, so a
				// sale whose prefix has no t_bd_branch_info row never passes this filter.
				sqlWhere2.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
			}
			#region 权限
			// The result is used in two ways. It is spliced raw into SQL in the first two branches
			// below, and only tested for emptiness in the last one.
			string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
			// Operator "1001" skips the store restriction entirely.
			if (currentOperId != "1001") {
				// This chooses one of three rule sets: a store login, an area login at "0000", or
				// a plain "0000" login.
				if (currentBranchNo != "0000") {
					if (!string.IsNullOrEmpty(branchNoStr)) {
						// IsBranchHeader decides whether the login store sees the stores it heads
						// or only its own prefix.
						if (IsBranchHeader(currentBranchNo)) {
							// branchNoStr goes straight into the SQL text, so it has to be quoted
							// in SQL form already. A header store sees itself and the stores it
							// heads.
							sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoStr + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )");
						} else {
							// A store that is not a header sees only sales whose four-character
							// prefix equals branchNoStr.
							sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4)=" + branchNoStr);
						}
					} else {
						// When nothing is granted, 1=2 returns no rows rather than every store.
						sqlWhere1.Append(" AND 1=2");
					}
				} else if (currentBranchNo == "0000" && isAreaLogin != false) {
					// isAreaLogin != false is the same as isAreaLogin being true. The plain "0000"
					// case is handled in the next branch.
					if (!string.IsNullOrEmpty(branchNoStr)) {
						// An area login sees only the granted stores, and stores with trade_type
						// '1' are removed from that list.
						sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + branchNoStr + ")");
						sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
					} else {
						sqlWhere1.Append(" AND 1=2");
					}
				} else if (currentBranchNo == "0000") {
					if (!string.IsNullOrEmpty(branchNoStr)) {
						// This keeps only stores headed by "0000" that are not trade_type '1'. The
						// content of branchNoStr plays no part beyond being non-empty.
						sqlWhere1.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
					} else {
						sqlWhere1.Append(" AND 1=2");
					}
				}
			}
			#endregion
			// sqlWhere2 starts with " AND", so it needs this WHERE, which is always present.
			string branchSqlWhere = string.Format(" WHERE 1=1 AND ISNULL(t_rm_saleflow.card_id,'')<>'' {0}", sqlWhere1.ToString());
			// With no customer filters, slot {1} gets an empty string and subquery a filters
			// exactly like b.
			string sqlWhere = sqlWhere2.Length > 0 ? string.Format(" {0}", sqlWhere2.ToString()) : "";
			// {0} appears twice, so a and b get the same WHERE text. The SQL literal must hold no
			// other braces, because string.Format throws FormatException on a stray one.
			string sqlStr = string.Format(sql, branchSqlWhere, sqlWhere);
			return sqlStr;
		}
		/// <summary>
		/// The total average is the summed amount divided by the summed receipts, not the mean of
		/// the row values. For example, 100 over 2 receipts and 50 over 3 receipts gives 150 / 5 =
		/// 30.
		/// </summary>
		protected override string GetSumSqlString() {
			// Only these three columns are totalled. The rate columns have no footer value, and a
			// zero receipt total gives an average of 0 rather than a divide error.
			return "SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,(case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price";
		}
		protected override string GetDefaultSort() {
			return "card_id";
		}
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
			List<SqlParameter> sqlParams = new List<SqlParameter>();
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
				DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
				// This fallback applies only when the text is non-empty but converts to a null
				// DateTime. The bound of 1900-01-01 then admits every practical date.
				DateTime begin_date = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate != null) {
					begin_date = beginDate.Value;
				}
				sqlParams.Add(new SqlParameter("@beginDate", begin_date));
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
				DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
				// If the conversion yields null, 9999-01-01 is used and no real upper limit
				// applies.
				DateTime end_date = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate != null) {
					// An end date of today or later with a supplied time is cut off at that time.
					// Any other end date runs to 23:59:59 of that day.
					if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null) {
						// For example, an end date of today with time at 14:30 today gives
						// @endDate of 14:30, so later sales today are left out.
						end_date = (time.Value);
					} else {
						// The hours are added to whatever time endDate holds. For example,
						// 2021-03-10 00:00 becomes 2021-03-10 23:59:59, but 2021-03-10 08:00 would
						// become 2021-03-11 07:59:59.
						end_date = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
					}
				}
				// A value is always added once the test passes, even when the fallback is used,
				// because GetSqlString has already emitted the term.
				sqlParams.Add(new SqlParameter("@endDate", end_date));
			}
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim())) {
				// A trailing % turns each text filter into a prefix match.
				sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim())) {
				// The input is not escaped, so a % or _ typed by the user keeps its LIKE wildcard
				// meaning. For example, "12_4" matches "1234" and "12A4...".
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
				// This value is matched against the full store number in the flow table, so a
				// four-character store code also matches every longer number that starts with it.
				sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
				sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
			}

			// SqlParameter binds by name, so the order of this list does not affect the query.
			return sqlParams;
		}
	}
}
