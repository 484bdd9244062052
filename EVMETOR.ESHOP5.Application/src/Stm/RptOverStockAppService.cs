/*
 * Builds the overstock report query and its parameters for the report base class. GetSqlString
 * fills the template's {0} slot with three kinds of clauses: optional filters, a branch scope
 * chosen from the login, and data-grant clauses. GetParams binds a value for each placeholder
 * those clauses use. The two methods share _loginBranchNo: GetSqlString records it and GetParams
 * sends it as @login_branch_no, so GetSqlString has to run first for the scope clauses to see the
 * real login branch. @an_day and @an_qty are always bound because the template uses them whatever
 * filters are given.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Overstock report: finds slow-moving items within an analysis window, with limits set by an
    /// analysis day count and a quantity.
    /// </summary>
    public class RptOverStockAppService : Core.BaseReportAppService<RptOverStockDTO>
    {
        /// <summary>登录门店：GetSqlString 记下，GetParams 以 @login_branch_no 传给 SQL</summary>
        private string _loginBranchNo;

        /// <summary>
        /// 门店库存（按前四位门店汇总）大于 0，且库存 / 近 @an_day 天销量（进销存日结）不小于 @an_qty（无销量时按 @an_qty 计）的商品；
        /// 带最近销售日期、数量与最近进货（PI 流水）日期、数量。{0} 为条件。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A row is kept when stock divided by sales in the window reaches @an_qty. With
            // @an_qty 5, stock 100 and sales 10 give 10 and pass, while stock 30 and sales 10 give
            // 3 and drop out. Zero, negative or missing sales put @an_qty itself in the
            // comparison, so such items always pass. The window start is cut to a date string, so
            // @an_day 7 counts from midnight seven days back. Stock and the last PI receipt, taken
            // as the row with the highest flow_id, are grouped by the first four characters of
            // branch_no.
            string sql = @"SELECT g.branch_no, branch_name = dbo.fn_get_branch_name(g.branch_no), g.item_no, i.item_name, g.stock_qty,
                f.sale_qty AS f_sale_qty, CONVERT(nvarchar(10), e.oper_date, 23) AS e_oper_date, e.sale_qty,
                CONVERT(nvarchar(10), d.oper_date, 23) AS oper_date, d.real_qty AS d_pi_qty,
                i.item_subno, i.build_date, i.item_size, i.item_clsno, c.item_clsname, i.item_brand, b.item_brandname,
                s1.code_name as pro_code1, s2.code_name as pro_code2, s3.code_name as pro_code3,
                s4.code_name as pro_code4, s5.code_name as pro_code5, s6.code_name as pro_code6
            FROM (SELECT item_no,left(branch_no,4) as branch_no,sum(stock_qty) as stock_qty FROM t_im_branch_stock group by item_no,left(branch_no,4)) g
            INNER JOIN t_bd_item_info i ON i.item_no = g.item_no
            INNER JOIN t_bd_branch_info info ON info.branch_no = g.branch_no
            LEFT JOIN (select branch_no, item_no, sum(so_qty +pos_qty -pos_ret_qty +pos_send_qty) as sale_qty
                from t_da_jxc_daysum where oper_date >= convert(char(10),dateadd(day,-@an_day,getdate() ),121)
                group by item_no,branch_no) f ON f.branch_no = g.branch_no AND f.item_no = g.item_no
            LEFT JOIN (select y.branch_no, y.item_no, y.oper_date, (so_qty +pos_qty -pos_ret_qty +pos_send_qty) as sale_qty
                from t_da_jxc_daysum y
                where y.oper_date = (select max(oper_date) from t_da_jxc_daysum temp where temp.item_no=y.item_no and temp.branch_no=y.branch_no)
                ) e ON e.branch_no = g.branch_no AND e.item_no = g.item_no
            LEFT JOIN (select a.item_no, a.branch_no, b.oper_date, b.real_qty
                from (select item_no, left(branch_no,4) as branch_no, max(flow_id) as last_flow_id
                      from t_im_flow where trans_no = 'PI' group by item_no, left(branch_no,4)) a
                inner join t_im_flow b on a.last_flow_id = b.flow_id) d ON d.branch_no = g.branch_no AND d.item_no = g.item_no
            LEFT JOIN t_bd_item_cls c ON c.item_clsno = i.item_clsno
            LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
            LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = i.pro_code1
            LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = i.pro_code2
            LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = i.pro_code3
            LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = i.pro_code4
            LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = i.pro_code5
            LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = i.pro_code6
            WHERE i.item_stock = '1' AND g.stock_qty > 0
                AND (case when isnull(f.sale_qty, 0) <= 0 then @an_qty else g.stock_qty / f.sale_qty end) >= @an_qty {0}";

            // Each placeholder clause here must be added only when GetParams binds its parameter,
            // because a placeholder with no bound parameter makes SQL Server reject the query as
            // an undeclared variable.
            StringBuilder strWhere = new StringBuilder();
            // 与 GetParams 的判断一致
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND g.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            // This is recorded before the scope check, so @login_branch_no is bound even when
            // operator "1001" skips every scope clause.
            _loginBranchNo = currentBranchNo;
            // Operator "1001" gets no branch scope. Area logins are limited to the granted branch
            // list, and login branch "0000" to branches headed by "0000" with trade_type not '1'.
            // A login branch for which IsBranchHeader is true sees the branches it heads, plus
            // itself when its trade_type is '1'; any other branch sees only itself.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // GetGrantBranch's result is placed inside IN(...) as text, so it must already
                    // be valid SQL list text.
                    strWhere.Append(" AND info.branch_no IN(" + GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true) + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    strWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    strWhere.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                }
                else
                {
                    strWhere.Append(" and info.branch_no = @login_branch_no ");
                }
            }

            DataRightType dataRight;
            string grantedObject;
            // CheckDataGrant runs for every operator, but its result filters rows only when
            // UsePriceDataAuthorization is on.
            bool grantCheck = CheckDataGrant(currentOperId, out dataRight, out grantedObject);
            if (UsePriceDataAuthorization())
            {
                if (!grantCheck)
                {
                    // A failed grant check appends an always-false condition, so the report
                    // returns no rows.
                    strWhere.Append(" AND 1=2");
                }
                else if (dataRight == DataRightType.Brand)
                {
                    // With brand_one_level_6bit set to "1", the full brand code must be in the
                    // granted list. Otherwise a brand passes when its first two characters or its
                    // first character are listed, so a grant of 01 admits brand 0123.
                    if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                    {
                        strWhere.AppendFormat(" AND (i.item_brand IN({0})) ", grantedObject);
                    }
                    else
                    {
                        strWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", grantedObject);
                    }
                }
                else if (dataRight == DataRightType.Class)
                {
                    // Classes pass on their first two characters or first character, so a grant of
                    // 03 admits class 0305.
                    strWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", grantedObject);
                }
            }
            // The template's only braces are {0}, so Format puts all the clauses there; any
            // literal brace added to the SQL would need doubling.
            return string.Format(sql, strWhere);
        }
        protected override string GetSumSqlString()
        {
            // The totals row sums stock and the sale and receipt quantities. Dates and text
            // columns are not summed.
            return "SUM(stock_qty) AS stock_qty,SUM(f_sale_qty) AS f_sale_qty,SUM(sale_qty) AS sale_qty,SUM(d_pi_qty) AS d_pi_qty";
        }
        protected override string GetDefaultSort()
        {
            // Default sort is by item number.
            return "item_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();//参数

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("an_day") && !string.IsNullOrEmpty(conditions["an_day"].ToObject<string>().Trim()))
            {

                // Convert.ToInt32 throws when the day value is not a whole number, so a bad filter
                // fails the request.
                parameters.Add(new SqlParameter("@an_day", Convert.ToInt32(conditions["an_day"].ToObject<string>())));
            }
            else
            {
                // With no day filter, the analysis window defaults to 30 days.
                parameters.Add(new SqlParameter("@an_day", 30));
            }
            if (conditions.ContainsKey("an_qty") && !string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {

                // As with @an_day, a fractional quantity such as 2.5 makes Convert.ToInt32 throw
                // rather than round.
                parameters.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"].ToObject<string>())));
            }
            else
            {
                // With no quantity filter, the quantity threshold defaults to 5.
                parameters.Add(new SqlParameter("@an_qty", 5));
            }
            // The value is empty when GetSqlString has not stored a login branch or was given
            // null.
            parameters.Add(new SqlParameter("@login_branch_no", _loginBranchNo ?? string.Empty));




            return parameters;
        }
    }
}
