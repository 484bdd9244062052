/*
 * Builds the SQL and parameters for a per-card report over t_rm_saleflow rows that carry a
 * card_id. For each card it counts distinct flow_no values (pos_qty) and nets sale_qnty by
 * sell_way, then sets both against totals over the same date and branch scope. GetSqlString fills
 * the query template from the request conditions and the caller's branch rights. GetParams must
 * add a parameter for exactly each placeholder GetSqlString wrote, using the same key and trim
 * tests. GetSumSqlString and GetDefaultSort give the base report class its totals columns and sort
 * key.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP客户连带率分析表
    /// </summary>
    public class RptVipCustomerJointAppService : BaseReportAppService<RptVipCustomerJointDTO>
    {
        /// <summary>
        /// Collects two filter sets. strBWhere holds the dates and branch rights and goes into both
        /// subqueries through {0}. strVWhere holds the card, type, mobile and sales filters and
        /// goes only into subquery a through {1}.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, 
            string currentOperId, string currentBranchNo, string currentBranchTradeType, 
            bool isAreaLogin, string currentAreaNo)
        {
            // Subquery a groups sale flows per card, and subquery b is a single row of totals, so
            // the comma join attaches those totals to every card row. Because b sees only {0},
            // card filters narrow the rows but not the totals: a card with pos_qty 4 against
            // sum_qty 200 gets qty_rate 0.02. COUNT yields integers, so pos_qty is multiplied by
            // 1.00 to divide in decimal. Each CASE returns 0 when its divisor is null or 0.
            // joint_rate is net quantity per distinct flow_no, so 9 over 3 gives 3.
            string strBase = @" 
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
                                                WHEN 'A' THEN sale_qnty
                                                WHEN 'B' THEN -sale_qnty
                                                ELSE 0
                                            END) AS sale_qty ,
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
                                              WHEN 'A' THEN sale_qnty
                                              WHEN 'B' THEN -sale_qnty
                                              ELSE 0
                                            END) AS sum_sale_qty ,
                                        COUNT(DISTINCT flow_no) AS sum_qty
                              FROM      t_rm_saleflow WITH ( NOLOCK )
                                        LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id
                                        {0}
                            ) b";

            
            #region 根据传入条件拼接SQL
            //基础信息查询条件判定
            StringBuilder strBWhere = new StringBuilder();
            // Card-level filters are kept apart from strBWhere because they must not reach the
            // totals subquery.
            StringBuilder strVWhere = new StringBuilder();

            // Each key adds its clause only when it is present and non-blank after trimming.
            // GetParams runs the same test, so a clause and its @ parameter always appear
            // together.
            if (conditions.ContainsKey("beginDate")
               && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strBWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }

            // The upper bound is inclusive, and GetParams decides which time of day it stands for.
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            // card_id, card_no, card_type and mobile all use LIKE with a value that GetParams
            // suffixes with %, so each one is a prefix match.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_vip_info.card_id LIKE @card_id");
            }
            
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_vip_info.mobile LIKE @mobile");
            }

            // The sales filter tests the joined t_rm_saleman.sale_id, not t_rm_vip_info.sale_id.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
            }

            //获取授权部门信息
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips all the branch restriction below. Every other operator gets
            // one of three branch filters, picked by currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                // For any branch other than "0000", rows are matched on the first four characters
                // of t_rm_saleflow.branch_no.
                if (currentBranchNo != "0000")
                {
                    // An empty grantBranch appends 1=2, so the query returns no rows instead of
                    // running unfiltered.
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        //如果是传部-包含门店，如果是管理员-只能看自己的
                        //判断是否传部
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees every branch whose branch_header equals
                            // grantBranch, plus the branch equal to grantBranch when its
                            // trade_type is '1'. grantBranch is joined in as SQL text, not as a
                            // parameter.
                            strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only flows whose first four characters
                            // equal grantBranch.
                            strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // This condition is always false, so having no grant yields an empty
                        // report.
                        strBWhere.Append(" AND 1=2");
                    }
                }
                // 如果是区域登陆，则取所有门店的数据之和
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch supplies the contents of an IN list. The next line then
                        // drops any branch with trade_type '1', even if it is listed.
                        strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + grantBranch + ")");
                        strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // Area login with no grant also yields no rows.
                        strBWhere.Append(" AND 1=2");
                    }
                }
                //否则，取总部和所有门店之和
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        // With branch "0000" and no area login, the grant only decides whether
                        // anything is shown. Kept prefixes are those not listed in
                        // t_bd_branch_info with a branch_header other than '0000' or with
                        // trade_type '1'.
                        strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strBWhere.Append(" AND 1=2");
                    }
                }
            }
            
            // WHERE and the non-empty card_id test are always written. Any card filter in {1}
            // starts with AND, so it needs this WHERE in front of it.
            string strWhere = string.Format(" WHERE 1=1 AND ISNULL(t_rm_saleflow.card_id,'')<>'' {0}", strBWhere.ToString());
            // The leading space separates the first AND from the text before it. With no card
            // filters, {1} is empty.
            string strVip = strVWhere.Length > 0 ? string.Format(" {0}", strVWhere.ToString()) : "";

            // {0} appears twice in the template, so the same WHERE lands in both subqueries.
            var resultSql = string.Format(strBase, strWhere, strVip);

            #endregion

            return resultSql;
        }

        
        #region 进行本类对象化

        protected override string GetSumSqlString()
        {
            // joint_rate is recomputed from the summed columns rather than by adding row rates.
            // Cards with 2 flows and 6 items and 3 flows and 3 items give 9 over 5, not 3 plus 1.
            return "SUM(pos_qty) AS pos_qty,SUM(sale_qty) as sale_qty,(case SUM(pos_qty) when 0 then 0 else SUM(sale_qty) / SUM(pos_qty) end)  as joint_rate";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }
        
        #endregion


        #region 创建Sql访问参数
        /// <summary>
        /// Each block repeats its key and blank test from GetSqlString, so adding a filter means
        /// changing both methods in step. time is used only for the end bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            #region 从请求参数中创建访问参数

            var parameters = new List<SqlParameter>();

            

            if (conditions.ContainsKey("beginDate")
               && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This is the lower bound kept when the token converts to null.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter { ParameterName = "@beginDate", Value = beginTime });
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // This is the upper bound kept when the token converts to null.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    //销售明细取POS当前时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // When the end date is today or later and time is given, the bound becomes
                        // that moment rather than the end of the day.
                        endTime = time.Value;
                    }
                    else
                    {
                        // An earlier end date, or a missing time, becomes 23:59:59 on that day, so
                        // a date given at midnight covers the whole day.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter { ParameterName = "@endDate", Value = endTime });
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed input plus % makes a prefix pattern: "88" becomes "88%" and matches
                // card_id values beginning with 88. The same applies to the filters below.
                parameters.Add(new SqlParameter { ParameterName = "@card_id", Value = conditions["card_id"].ToObject<string>().Trim() + "%" });
            }
            
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter { ParameterName = "@card_no", Value = conditions["card_no"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter { ParameterName = "@card_type", Value = conditions["card_type"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter { ParameterName = "@mobile", Value = conditions["mobile"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter { ParameterName = "@sale_man", Value = conditions["sale_man"].ToObject<string>().Trim() + "%" });
            }
            
            #endregion

            // Parameters come out in the order the conditions are checked; they are tied to the
            // SQL by name, not by position.
            return parameters;
        }

        #endregion
    }
}
