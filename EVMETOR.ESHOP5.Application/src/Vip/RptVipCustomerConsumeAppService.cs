/*
 * Builds the SQL for a member consumption report that lists, for each member card, net sales,
 * receipt count, average receipt value and that member's share of all member sales in scope, with
 * no store breakdown. GetSqlString assembles the query text with @-placeholders. GetParams
 * supplies values for exactly the placeholders that the same conditions switched on, and
 * GetSumSqlString gives the summary columns. Store visibility depends on the operator, the login
 * store and whether it is an area login. It is written into the shared WHERE clause, so both the
 * member rows and the totals obey it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Derives from BaseReportAppService with RptVipCustomerConsumeDTO and declares no fields, so
    /// each call builds its result from its arguments alone.
    /// </summary>
    public class RptVipCustomerConsumeAppService
        : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipCustomerConsumeDTO>
    {
        /// <summary>
        /// Member rows come from subquery a, one per card with its member, type and salesperson
        /// details, and are cross-joined to the single-row totals in b. Multiplying by 1.00 makes
        /// qty_rate a decimal: 3 receipts out of 12 give 0.25, where integer division would give 0.
        /// A sale of 100 and a return of 30 on separate receipts give pos_amt 70 and pos_qty 2,
        /// since return receipts are counted too.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Same query as the per-store report without the store columns: {0} is the WHERE
            // clause, used in both a and b, and {1} holds the member filters, used in a only.
            // Returns are subtracted, receipts are counted per distinct flow_no, and each ratio is
            // 0 when its divisor is 0.
            string sql = @" 
                     SELECT a.card_id ,
                            a.card_no ,
                            dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name ,
                            a.card_type ,
                            a.type_name ,
                            dbo.fn_getName_Tel_Show('1',a.mobile) as mobile ,
                            a.sale_id ,
                            a.sale_name ,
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
                            FROM 
                            (
                                SELECT  t_rm_saleflow.card_id ,
                                        t_rm_vip_info.card_no ,
                                        t_rm_vip_info.vip_name ,
                                        t_rm_vip_info.card_type ,
                                        t_rm_vip_type.type_name ,
                                        t_rm_vip_info.mobile ,
                                        t_rm_vip_info.sale_id ,
                                        t_rm_saleman.sale_name ,
                                        SUM(CASE sell_way
                                                WHEN 'A' THEN sale_money
                                                WHEN 'B' THEN -sale_money
                                                ELSE 0
                                            END) AS pos_amt ,
                                        COUNT(DISTINCT flow_no) AS pos_qty
                                FROM    t_rm_saleflow WITH ( NOLOCK )
                                        LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id
                                        LEFT JOIN t_rm_vip_type WITH ( NOLOCK ) ON t_rm_vip_type.type_id = t_rm_vip_info.card_type
                                        LEFT JOIN t_rm_saleman WITH ( NOLOCK ) ON t_rm_vip_info.sale_id = t_rm_saleman.sale_id
					                    {0}{1}
                                GROUP BY  t_rm_saleflow.card_id ,
                                        t_rm_vip_info.card_no ,
                                        t_rm_vip_info.vip_name ,
                                        t_rm_vip_info.card_type ,
                                        t_rm_vip_type.type_name ,
                                        t_rm_vip_info.mobile ,
                                        t_rm_vip_info.sale_id ,
                                        t_rm_saleman.sale_name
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
                            ) b";    



            // sbWhere applies to both subqueries. sbVip narrows only the per-member rows, so the
            // totals in b stay at all member sales.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbVip = new StringBuilder();
            #region vip信息过滤条件
            // Dates go into sbWhere, so the totals in b cover the same period as the member rows,
            // and each share is measured within that period.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            // This filter tests the t_rm_vip_info column. Because of the LEFT JOIN, a sale whose
            // card has no vip_info row drops out as soon as any member filter is set.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // The filter matches the stored t_rm_vip_info.mobile, not the value shown after
                // dbo.fn_getName_Tel_Show.
                sbVip.Append(" AND t_rm_vip_info.mobile LIKE @mobile");
            }
            // t_rm_saleman is joined only in subquery a, so this condition could not work in
            // sbWhere, which b also uses.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
            } 
            #endregion

            //增加门店过滤条件
            string grantBranchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Store visibility works as in the per-store report. Operator "1001" is unrestricted,
            // and an empty grant adds "1=2" so no rows come back.
            if (currentOperId != "1001")
            {
                // The branches below are chosen by login store: any store other than "0000", then
                // "0000" with an area login, then "0000" without one.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNoStr))
                    {
                        //如果是门店各主，权限级别不再是门店级，提高为连锁级。
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranchNoStr is spliced into the SQL as a literal, not passed as
                            // a parameter.
                            sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNoStr + " or (trade_type = '1' and branch_no =" + grantBranchNoStr + ") )");
                        }
                        else
                        {
                            // An ordinary store sees only sales whose first four characters of
                            // branch_no equal the grant value.
                            sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4)=" + grantBranchNoStr);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchNoStr))
                    {
                        
                        // Here the grant string serves as an IN list, so it may hold several
                        // values. Stores with trade_type '1' are then removed even if they were
                        // granted.
                        sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + grantBranchNoStr+")");
                        sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");

                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNoStr))
                    {
                        // The grant value is not inserted here and only decides between this
                        // filter and no rows. Stores whose branch_header is not '0000' or whose
                        // trade_type is '1' are excluded. Store numbers missing from
                        // t_bd_branch_info are not excluded.
                        sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");

                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }


            // The WHERE clause is always emitted, so vipStr's " AND" follows it even when sbWhere
            // is empty.
            string whereStr = string.Format(" WHERE 1=1 AND ISNULL(t_rm_saleflow.card_id,'')<>'' {0}", sbWhere.ToString());
            // With no member filters, {1} becomes empty. Otherwise the leading space keeps the
            // first AND apart from the end of whereStr.
            string vipStr = sbVip.Length > 0 ? string.Format(" {0}", sbVip.ToString()) : "";

            


            // string.Format fills {0} twice, so any literal braces in the SQL template must be
            // doubled.
            string result = string.Format(sql, whereStr, vipStr);


            // The text still holds @beginDate, @endDate and the LIKE placeholders, so GetParams
            // must be called with the same conditions to bind them.
            return result;
        }
        /// <summary>
        /// For example, one card with 60 over 1 receipt and another with 120 over 4 give 180/5 =
        /// 36, not 45, the mean of their per-row averages.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The summary avg_price is total amount divided by total receipts, and 0 when there
            // are no receipts.
            return "SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,(case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price";
        }
        protected override string GetDefaultSort()
        {
			return "card_id";
        }

        /// <summary>
        /// time is used only for the end bound. Each parameter is added under the same check that
        /// made GetSqlString emit its placeholder, so a condition that holds only spaces produces
        /// neither the placeholder nor the parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? paraValue = conditions["beginDate"].ToObject<DateTime?>();
                // If the conversion yields no value, the bound falls back to the fixed early value
                // built here.
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (paraValue.HasValue)
                {
                    beginDt = paraValue.Value;
                }

                // A date without a time part starts at midnight, so the whole first day is
                // included.
                parameters.Add(new SqlParameter("@beginDate", beginDt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? paraValue = conditions["endDate"].ToObject<DateTime?>();
                // An unreadable end date gives the 9999-01-01 bound. An end date of today or later
                // uses the supplied time, and any other end date becomes 23:59:59 of that day.
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (paraValue.HasValue)
                {
                    // The comparison uses the server clock. Without a time argument, even an end
                    // date of today takes the 23:59:59 path.
                    if (DateTime.Compare(paraValue.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDt = time.Value;
                    }
                    else
                    {
                        // The hours are added to whatever time the value already carries. Midnight
                        // becomes 23:59:59 the same day, but a value at 10:00 would become
                        // 09:59:59 the next day.
                        endDt = paraValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDt));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The text filters are prefix LIKE matches on the trimmed input. They are added
                // under exactly the same conditions as their placeholders in GetSqlString.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            // sale_man is matched against the salesperson's sale_id, not against a name.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // With no usable conditions the list is empty, which matches a query that then holds
            // no @-placeholders.
            return parameters;
        }
    }
}
