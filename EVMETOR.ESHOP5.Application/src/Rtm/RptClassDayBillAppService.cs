/*
 * Produces the SQL and parameters for a per-class, per-branch sales summary, filling
 * RptClassBillDTO. Sales, returns and gifts go into separate columns rather than into separate
 * rows by sale type. GetSqlString builds the WHERE clause from the conditions and the caller's
 * branch rights and splices it into a fixed query. GetParams supplies the parameters named there
 * under the same tests. GetSumSqlString totals every numeric output column for a summary.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 分类销售统计报表
    /// </summary>
    public class RptClassDayBillAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptClassBillDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId = "", string currentBranchNo = "", string currentBranchTradeType = "", bool isAreaLogin = false, string currentAreaNo = "")
        {
            // Each sell_way feeds different columns. Money rows A 100, B 30 and C 10 give
            // sale_money 100, ret_money 30 and all_money 100 - 30 + 0 = 70. Quantities A 5, B 2
            // and C 1 give sale_qty 5, ret_qty 2, giv_qty 1 and all_qty 5 - 2 + 1 = 4. Codes other
            // than A, B and C reach only all_money and all_qty. chg_amt and real_amt use the same
            // CHG share as the class report. {0} must be the only brace pair that string.Format
            // sees.
            string tempSql = @" 
                        SELECT t.item_clsno,ta.branch_clsno,tb.branch_no,tb.branch_name, ta.branch_clsname, 
		                (select i.item_clsname from t_bd_item_cls i where i.item_clsno=t.item_clsno)as item_clsname,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_money ELSE 0 END) AS sale_money ,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_qnty ELSE 0 END) AS sale_qty , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_money ELSE 0 END) AS ret_money , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_qnty ELSE 0 END) AS ret_qty , 
                        SUM(CASE a.sell_way WHEN 'C' THEN a.sale_qnty ELSE 0 END) AS giv_qty ,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) AS all_money ,
                        SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS all_qty ,
                        SUM(round((CASE WHEN isnull(payflow.sale_amount,0.00) = 0.00 THEN 0.00 else a.sale_money / payflow.sale_amount end) * isnull(payflow.pay_amount,0.00),4)) AS chg_amt,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) - 
                        SUM(round((CASE WHEN isnull(payflow.sale_amount,0.00) = 0.00 THEN 0.00 else a.sale_money / payflow.sale_amount end) * isnull(payflow.pay_amount,0.00),4)) as real_amt
                        FROM    t_rm_saleflow a with(nolock)
                        inner join t_bd_item_info t on t.item_no=a.item_no
                        left join t_bd_branch_info tb on tb.branch_no=a.branch_no
                        left join t_bd_branch_area ta on ta.branch_clsno=tb.branch_clsno
                        left JOIN (select flow_no,sale_amount,sum(pay_amount) as pay_amount from t_rm_payflow where pay_way='CHG' group by flow_no,sale_amount) payflow  ON a.flow_no=payflow.flow_no
                        {0}
                        GROUP BY t.item_clsno,ta.branch_clsno,ta.branch_clsname, tb.branch_no,tb.branch_name
                            ";
            StringBuilder sb = new StringBuilder();
            // oper_date is reduced to its yyyy-mm-dd text, which compares against the datetime
            // parameter as midnight of that day, so the bounds select whole days.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sb.Append(" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sb.Append(" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
            }
            // Only the first four characters of branch_no are matched, against the prefix pattern
            // set in GetParams.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                sb.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("class_id") && !String.IsNullOrEmpty(conditions["class_id"].ToObject<String>().Trim()))
            {
                sb.Append(" AND t.item_clsno LIKE @class_id");
            }
            // The grant string goes into the SQL text directly. For operators other than "1001",
            // an empty result makes every permission branch below add AND 1=2, and the report
            // comes back empty.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            //非超级管理员
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    //商户管理员
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches headed by grantBranch, plus
                        // grantBranch itself when its trade_type is '1'. Any other branch sees
                        // only its own code.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(a.branch_no,4)=" + grantBranch + "");
                        }

                    }

                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                //总部管理员，并且是区域登录
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //配送中心所有管理员
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In area login the branch must be both in the granted IN list and outside
                        // trade_type '1'.
                        sb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        //超市管理员
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }

                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                //配送中心管理员
                else if (currentBranchNo == "0000")
                {
                    //商户管理员
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // The grant value only gates access here. Rows are dropped when their
                        // branch has a header other than '0000' or a trade_type of '1'.
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }

                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }

            }
            // 1=1 lets each fragment begin with AND; no fragments means no WHERE at all.
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sqlString = string.Format(tempSql, strWhere);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Totals each output alias of the main query, including the split return and gift
            // columns.
            return string.Format("SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(ret_qty) AS ret_qty,SUM(ret_money) AS ret_money,SUM(giv_qty) AS giv_qty,SUM(all_qty) AS all_qty,SUM(all_money) AS all_money,SUM(chg_amt) as chg_amt,SUM(real_amt) as real_amt");
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            // Parameters are added under the same key checks as the WHERE fragments; a mismatch
            // leaves a named parameter unsupplied.
            List<System.Data.SqlClient.SqlParameter> DBPAram = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))   //(1)开始日期
            {
                DateTime? d1 = conditions["beginDate"].ToObject<DateTime?>();
                // A token that converts to null leaves a fixed early begin bound, so nothing is
                // excluded on that side.
                DateTime db1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d1.HasValue)
                {
                    db1 = d1.Value;
                }
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@beginDate", db1));  //开始日期
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))   //(1)结束日期
            {
                DateTime? d1 = conditions["endDate"].ToObject<DateTime?>();
                // Without a usable end value a far-future bound is kept.
                DateTime db1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d1.HasValue)
                {
                    //若查询的是2019.10.25,实际查询2019.10.25 23:59:59 的销售数据
                    if (DateTime.Compare(d1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // When time is given, any end day from today onward is replaced by it, so
                        // a future end date stops at that moment.
                        db1 = time.Value; //2019.10.25 23:59:59
                    }
                    else
                    {
                        db1 = d1.Value; //2019.10.25
                    }
                }
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@endDate", db1));  //结束日期
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))   //(2)商户编码
            {
                // The trimmed code plus % makes the prefix pattern, so 12 matches any
                // four-character code starting with 12.
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));  //商户编码
            }
            if (conditions.ContainsKey("class_id") && !String.IsNullOrEmpty(conditions["class_id"].ToObject<String>().Trim()))   //(3)商品分类
            {
                // class_id becomes a prefix pattern on item_clsno in the same way.
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@class_id", conditions["class_id"].ToObject<String>().Trim() + "%"));  //商品分类
            }
            return DBPAram;
        }
    }
}
