/*
 * Builds the SQL and parameters for a line-level report of sales linked to t_rm_gzcustomer payment
 * records. Each row is one sale line, joined with customer, member, salesperson, item, class,
 * brand and supplier data. GetSqlString turns the condition dictionary into a WHERE clause of
 * named placeholders plus branch-permission clauses. GetParams must create a SqlParameter for
 * every placeholder, using the same keys and the same non-blank test. GetGrantBranch and
 * IsBranchHeader come from BaseReportAppService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Its rows map to RptGZDetailQueryDetailDTO, whose property names match the aliases in the
    /// SELECT list below.
    /// </summary>
    public class RptGZDetailQueryDetailAppService : BaseReportAppService<RptGZDetailQueryDetailDTO>
    {
        /// <summary>
        /// sql拼接
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are visible to branch '0000', or to a branch for which
            // GetIsSupVisible returns "1". Otherwise the supplier column is masked through
            // placeholder {1} at the end.
            bool isSupplyVisible = false;
            BranchService branchService = new BranchService();
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupplyVisible = true;//总部才有权查看供应商名称（或者分店被总部设置为显示供应商名称）
            }

            // string.Format fills two placeholders at the end: {0} gets the whole WHERE clause or
            // nothing, and {1} gets the supplier-name expression. The payflow subquery keeps one
            // salesperson per flow_no (the max), so that join cannot multiply sale lines. Every
            // join except the member join is inner, so a line without a payflow, salesperson,
            // class, brand or supplier record is dropped. A sale without a member card keeps null
            // vip columns.
            string orginalSqlString =
@" 
SELECT  d.temp_cust_no ,
dbo.fn_getName_Tel_Show('0',d.cust_name) as cust_name,
        a.flow_no ,
        ( CASE WHEN ISNULL(a.pay_flag, '0') = '0' THEN '未回款' ELSE '已回款' END ) AS repayments_type ,
        e.card_no as vip_no ,
        dbo.fn_getName_Tel_Show('0',e.vip_name) as vip_name,
        g.sale_id as sale_man ,
        g.sale_name ,
        c.item_no ,
        c.item_name ,
        c.item_size,
        c.unit_no,
        b.sale_price,
        b.sale_qnty,
        b.sale_money,
        h.item_clsno,
        h.item_clsname,
        i.item_brand,
        i.item_brandname,
        j.supcust_no,
        {1} as supply_name,
        b.memo
FROM t_rm_gzcustomer a with(nolock)
     inner join t_rm_gzcustomer_temp d with(nolock) on a.temp_cust_no=d.temp_cust_no
     inner join t_rm_saleflow b with(nolock) on a.flow_no=b.flow_no
     inner join t_bd_item_info c with(nolock) on b.item_no=c.item_no
     left join t_rm_vip_info e with(nolock) on b.card_id=e.card_id
     inner join (select flow_no, max(sale_man) as sale_man from t_rm_payflow with(nolock) group by flow_no) f on b.flow_no=f.flow_no
     inner join t_rm_saleman g with(nolock) on f.sale_man=g.sale_id 
     inner join t_bd_item_cls h with(nolock) on c.item_clsno=h.item_clsno
     inner join t_bd_item_brand i with(nolock) on c.item_brand=i.item_brand
     inner join t_bd_supcust_info j with(nolock) on c.main_supcust=j.supcust_no
{0}";

            // A filter is added only when its key exists and its trimmed value is non-blank.
            // GetParams uses the identical test, so a placeholder and its parameter always appear
            // together. Every clause starts with AND because it is appended after WHERE 1=1.
            StringBuilder sbSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both bounds filter the payment date a.pay_date, not the sale time. GetParams
                // works out the bound values, including the end-of-day extension.
                sbSql.Append(" AND a.pay_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND a.pay_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust") && !string.IsNullOrEmpty(conditions["cust"].ToObject<string>().Trim()))
            {
                // The single @cust pattern is tested against both customer number and name.
                // GetParams wraps it in % on both sides, which makes this a contains search.
                sbSql.Append(" AND (d.temp_cust_no LIKE @cust or d.cust_name LIKE @cust) ");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // Because the member join is a left join, a vip_no filter drops every sale without
                // a card: LIKE on a null card_no never matches.
                sbSql.Append(" AND e.card_no LIKE @vip_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sale's branch number are compared, using
                // equality rather than LIKE. The branch_no condition therefore has to be the
                // four-character code itself.
                sbSql.Append(" AND LEFT(a.branch_no,4)=@branch_no ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND g.sale_id LIKE @sale_man ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND c.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("class") && !string.IsNullOrEmpty(conditions["class"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND h.item_clsno LIKE @class ");
            }
            if (conditions.ContainsKey("brand") && !string.IsNullOrEmpty(conditions["brand"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND i.item_brand LIKE @brand ");
            }
            if (conditions.ContainsKey("supply") && !string.IsNullOrEmpty(conditions["supply"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND j.supcust_no LIKE @supply ");
            }

            if (conditions.ContainsKey("repayments_type") && !string.IsNullOrEmpty(conditions["repayments_type"].ToObject<string>().Trim()))
            {
                // GetParams appends a trailing %, so this is a prefix match on the stored flag.
                // Rows whose pay_flag is NULL display the '0' label but do not match a '0' filter.
                sbSql.Append(" AND a.pay_flag LIKE @repayments_type ");
            }

            #region 门店权限过滤

            // The result is only tested for emptiness, and in some branches it is spliced directly
            // into the SQL text. It must therefore already be valid SQL there: a single value in
            // the branch cases, and a list inside IN(...) for area logins.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true); //门店权限过滤

            // Operator '1001' gets no branch restriction. If no optional filter is set either,
            // sbSql stays empty and the query has no WHERE clause.
            if (currentOperId != "1001")//不是系统管理员
            {
                if (currentBranchNo != "0000")//分店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A heading branch sees sales from every branch whose branch_header equals
                        // the granted branch. It also sees the granted branch itself when that
                        // branch's trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))//是低级品牌总部
                        {
                            sbSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbSql.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // An empty grant adds an always-false clause, so the report returns no
                        // rows instead of falling back to all branches. The two other empty-grant
                        // cases below do the same.
                        sbSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//总部区域总经理
                {
                    // Area managers logged in at '0000' are limited to the granted list. Within
                    // that list, branches with trade_type '1' are removed.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        sbSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部
                {
                    // For plain head-office logins the grant text is checked for emptiness but not
                    // otherwise used. The clause keeps sales whose branch prefix is not listed
                    // with a non-'0000' header or with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
            }

            #endregion

            // WHERE 1=1 lets every collected clause begin with AND. When nothing was collected,
            // the {0} slot gets an empty string.
            string whereCondi = sbSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSql.ToString()) : "";
            // Argument order matters: whereCondi fills {0} and the supplier expression fills {1}.
            // When suppliers are hidden, every row shows the literal '****', while j.supcust_no is
            // still returned.
            string sqlString = string.Format(orginalSqlString,
                                                whereCondi, isSupplyVisible ? "j.sup_name" : "'****'");
            return sqlString;
        }


        /// <summary>
        /// Totals cover only quantity and money; sale_price is not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Ordering by flow_no places the lines of one sale next to each other.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            #region 参数处理
            //日期过滤
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the lower bound falls back to the fixed year-1900
                // value, so the filter is effectively open.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    beginDate = (DateTime)dt;
                }
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    // If the end day is today or later and time is supplied, time itself becomes
                    // the bound. An earlier day is extended to 23:59:59 so that <= includes the
                    // whole day; for example, yesterday at midnight becomes yesterday 23:59:59. If
                    // dt is null, the year-9999 fallback stays.
                    if (DateTime.Compare((DateTime)dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("cust") && !string.IsNullOrEmpty(conditions["cust"].ToObject<string>().Trim()))
            {
                // Customer text becomes %text%, a contains match. The filters below append only a
                // trailing %, making them prefix matches. For example, item_no "123" matches "123"
                // and "12345" but not "0123".
                paramList.Add(new SqlParameter("@cust", "%" + conditions["cust"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // No wildcard is added because the SQL compares with = against the four-character
                // prefix.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("class") && !string.IsNullOrEmpty(conditions["class"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@class", conditions["class"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("brand") && !string.IsNullOrEmpty(conditions["brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@brand", conditions["brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supply") && !string.IsNullOrEmpty(conditions["supply"].ToObject<string>().Trim()))
            {
                //供应商名字有两种显示方式：supcust_no[sup_name],supcust_no；
                string tmpOperId = conditions["supply"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is read as a bracketed code. The
                // text between the leading '[' and the first ']' is passed without %, so it must
                // equal supcust_no exactly; for example, "[S01]Name" gives "S01". Any other value
                // becomes a prefix pattern, so "S01" gives "S01%".
                if (tmpOperId.IndexOf('[') == 0 && tmpOperId.Contains('[') && tmpOperId.Contains(']'))
                {
                    tmpOperId = tmpOperId.Substring(1, tmpOperId.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@supply", tmpOperId));
                }
                else
                {
                    paramList.Add(new SqlParameter("@supply", tmpOperId + "%"));
                }
            }

            if (conditions.ContainsKey("repayments_type") && !string.IsNullOrEmpty(conditions["repayments_type"].ToObject<string>().Trim()))
            {
                // The value is compared with the stored pay_flag, not with the displayed repayment
                // label.
                paramList.Add(new SqlParameter("@repayments_type", conditions["repayments_type"].ToObject<string>().Trim() + "%"));
            }

            #endregion
            return paramList;
        }

    }

}
