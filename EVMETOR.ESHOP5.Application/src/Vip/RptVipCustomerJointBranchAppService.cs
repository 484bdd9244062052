/*
 * Builds the SQL and parameters for a VIP sales report split per card and per branch. Branches are
 * taken from the first four characters of t_rm_saleflow.branch_no. Each row counts distinct
 * flow_no values (pos_qty) and nets sale_qnty by sell_way for one card at one branch prefix. The
 * row also carries the branch name and class from t_bd_branch_info, plus a class name looked up in
 * t_bd_branch_area. GetSqlString picks the WHERE text from the conditions and the caller's branch
 * rights. GetParams must supply a parameter for exactly each placeholder written, so both methods
 * run the same key and trim tests.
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
    /// VIP客户连带率分析表(门店分类)
    /// </summary>
    public class RptVipCustomerJointBranchAppService : BaseReportAppService<RptVipCustomerJointBranchDTO>
    {
        /// <summary>
        /// Two filter sets are built. strBWhere (dates and branch rights) enters both subqueries
        /// through {0}, and strVWhere (card, type, mobile, sales, branch and class filters) enters
        /// only the grouped subquery a through {1}.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, 
            string currentOperId, string currentBranchNo, string currentBranchTradeType, 
            bool isAreaLogin, string currentAreaNo)
        {
            // Subquery a groups flows by card and by four-character branch prefix. The same prefix
            // joins t_bd_branch_info, so a prefix with no branch row keeps null name and class.
            // branch_clsname comes from a TOP 1 lookup per row, so it is null when no
            // t_bd_branch_area row matches. Subquery b is one row of totals, filtered only by {0},
            // and the comma join repeats it on every row. qty_rate is therefore the row's share of
            // all carded flows in scope: 5 of 250 gives 0.02. The 1.00 factors make that count
            // division decimal, and each CASE gives 0 on a null or zero divisor.
            string strBase = @" 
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
                                            SUM(CASE t_rm_saleflow.sell_way
                                                  WHEN 'A' THEN sale_qnty
                                                  WHEN 'B' THEN -sale_qnty
                                                  ELSE 0
                                                END) AS sale_qty ,
                                            COUNT(DISTINCT t_rm_saleflow.flow_no) AS pos_qty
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
                                            t_bd_branch_info.branch_clsno 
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
            // These are the filters that must not reach the totals subquery, including the branch
            // and class filters.
            StringBuilder strVWhere = new StringBuilder();

            // A clause is added only when the key exists and its trimmed text is non-blank.
            // GetParams uses the identical test, so a placeholder never appears without its
            // parameter.
            if (conditions.ContainsKey("beginDate")
               && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strBWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }

            // The bound is inclusive, and GetParams chooses the exact time it stands for.
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            // The card, type and mobile filters are LIKE tests whose values GetParams ends with %,
            // so each is a prefix match.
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

            // Matches the joined t_rm_saleman.sale_id rather than t_rm_vip_info.sale_id.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
            }

            // This tests the full t_rm_saleflow.branch_no, not its four-character prefix used for
            // grouping. Because the value ends with %, "01" keeps every flow whose branch_no
            // starts with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }

            // This tests the class on the joined t_bd_branch_info row, so flows whose prefix has
            // no branch row never match it.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strVWhere.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }

            //获取授权部门信息
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. Every other operator gets one of the
            // three filters below, chosen by currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                // Outside branch "0000", visibility depends on grantBranch and on whether
                // currentBranchNo is a header branch.
                if (currentBranchNo != "0000")
                {
                    // No grant adds 1=2 below, which yields an empty report rather than an
                    // unrestricted one.
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        //如果是传部-包含门店，如果是管理员-只能看自己的
                        //判断是否传部
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees branches whose branch_header equals
                            // grantBranch, plus that branch itself when its trade_type is '1'.
                            // grantBranch is placed into the SQL as text.
                            strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only flows whose branch prefix equals
                            // grantBranch.
                            strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // This condition is always false, so nothing is returned.
                        strBWhere.Append(" AND 1=2");
                    }
                }
                // 如果是区域登陆，则取所有门店的数据之和
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // For area login, grantBranch becomes the body of an IN list of allowed
                    // prefixes. The following clause still removes any prefix whose branch has
                    // trade_type '1'.
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + grantBranch + ")");
                        strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // Area login without a grant returns no rows.
                        strBWhere.Append(" AND 1=2");
                    }
                }
                //否则，取总部和所有门店之和
                else if (currentBranchNo == "0000")
                {
                    // Here the grant only decides whether anything is shown at all; the prefix
                    // filter itself does not use it.
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        // This keeps prefixes that are not listed in t_bd_branch_info with a
                        // branch_header other than '0000' or with trade_type '1'. A prefix missing
                        // from t_bd_branch_info therefore stays in.
                        strBWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strBWhere.Append(" AND 1=2");
                    }
                }
            }
            
            // The non-empty card_id test is always present, so rows without a card never enter
            // either subquery. The appended branch and date clauses each begin with AND and rely
            // on this WHERE.
            string strWhere = string.Format(" WHERE 1=1 AND ISNULL(t_rm_saleflow.card_id,'')<>'' {0}", strBWhere.ToString());
            // The space separates strVWhere's first AND from the WHERE text; with no such filters,
            // {1} is empty.
            string strVip = strVWhere.Length > 0 ? string.Format(" {0}", strVWhere.ToString()) : "";

            // {0} fills two places, so subqueries a and b share one WHERE, while {1} fills only a.
            var resultSql = string.Format(strBase, strWhere, strVip);

            #endregion

            return resultSql;
        }

        
        #region 进行本类对象化

        protected override string GetSumSqlString()
        {
            // Totals recompute joint_rate from summed columns rather than adding row rates. Rows
            // of 2 flows with 6 items and 3 flows with 3 items total 9 over 5, not 3 plus 1.
            return "SUM(pos_qty) AS pos_qty,SUM(sale_qty) as sale_qty,(case SUM(pos_qty) when 0 then 0 else SUM(sale_qty) / SUM(pos_qty) end)  as joint_rate";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }
        
        #endregion


        #region 创建Sql访问参数
        /// <summary>
        /// Each block mirrors one test in GetSqlString. Adding or renaming a filter in one method
        /// without the other leaves a placeholder without a value or a value without a placeholder.
        /// time matters only for the end bound.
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
                        // When the end date is today or later and time is supplied, the bound
                        // becomes that moment instead of the end of the day.
                        endTime = time.Value;
                    }
                    else
                    {
                        // Otherwise the date is moved to 23:59:59 of the same day, so a date sent
                        // at midnight includes that day's flows.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter { ParameterName = "@endDate", Value = endTime });
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed text plus % forms a prefix pattern: "88" becomes "88%". Every LIKE
                // parameter below is built the same way.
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

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This becomes a prefix of the full branch_no, so "01" yields "01%".
                parameters.Add(new SqlParameter { ParameterName = "@branch_no", Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The same prefix rule applies to the class code, so "1" matches every class
                // beginning with 1.
                parameters.Add(new SqlParameter { ParameterName = "@branch_clsno", Value = conditions["branch_clsno"].ToObject<string>().Trim() + "%" });
            }
            
            #endregion

            // The list follows the order of the checks above; SqlParameter names, not positions,
            // bind each value to its placeholder.
            return parameters;
        }

        #endregion
    }
}
