/*
 * Builds the complete delivery-sheet profit query itself instead of relying on the base class's
 * query text, and supplies the matching parameters, aggregates and default sort. Approved DO and
 * DI sheets are read from the sheet master into a derived table that normalizes each sheet to a
 * sender (fbranch_no), a receiver (tbranch_no) and a sign (in_flag). Detail lines are joined and
 * priced at the sender's daily cost for the sheet's work date. GetSqlString emits an @-placeholder
 * only under the same key checks that make GetParams create that parameter, so the two methods
 * must change together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直接送货单毛利报表
    /// </summary>
    public class RptDeliveryProfitSheetAppService : BaseReportAppService<RptDeliveryProfitSheetDTO>
    {
        /// <summary>
        /// Fills two format slots. {0} filters raw master rows inside the derived table, and {1}
        /// filters the outer rows on the computed sender and receiver columns and on operator
        /// permissions.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // For DO and MO sheets the sender is the first four characters of branch_no, the
            // receiver is d_branch_no and in_flag is 1; other types swap the roles and use -1.
            // Example: sub_amt 100, real_qty 10, cost_price 6 gives cost_amt 60, profit_amt 40 and
            // profit_per 40/100 = 0.4. A DI line yields -60 and -40, and the ratio stays 0.4
            // because the signs cancel. A zero sub_amt returns 0 instead of dividing. CONVERT
            // style 121 cut to CHAR(10) keeps only the date part for the daily cost join.
            string sqlStr = @" 
SELECT  a.fbranch_no ,
        fbranch_name = ( SELECT branch_name FROM   dbo.t_bd_branch_info WHERE  branch_no = a.fbranch_no ) ,
        a.tbranch_no ,
        tbranch_name = ( SELECT branch_name FROM   dbo.t_bd_branch_info WHERE  branch_no = a.tbranch_no ) ,
        a.trans_no ,
        a.sheet_no ,
        c.item_no ,
        item_picture=(SELECT item_picture FROM t_bd_item_info  WHERE item_no=c.item_no),
        real_qty = b.real_qty * a.in_flag ,
        sub_amt = b.sub_amt * a.in_flag ,
        c.cost_price ,
        cost_amt = b.real_qty * c.cost_price * a.in_flag ,
        profit_amt = ( b.sub_amt - b.real_qty * c.cost_price ) * a.in_flag ,
        CASE b.sub_amt
          WHEN 0 THEN 0
          ELSE ( b.sub_amt - b.real_qty * c.cost_price ) * a.in_flag
               / ( b.sub_amt * a.in_flag )
        END AS profit_per ,
        a.in_flag
FROM    ( SELECT    trans_no ,
                    sheet_no ,
                    fbranch_no = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN LEFT(branch_no, 4) ELSE LEFT(d_branch_no, 4) END ) ,
                    tbranch_no = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN d_branch_no ELSE branch_no END ) ,
                    in_flag = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN 1 ELSE -1 END ) ,
                    branch_flag ,
                    work_date
          FROM      t_im_sheet_master
          {0}
        ) a
        JOIN t_im_sheet_detail b ON b.sheet_no = a.sheet_no
        JOIN t_da_jxc_daysum c ON c.item_no = b.item_no AND c.oper_date = CONVERT(CHAR(10), a.work_date, 121) AND c.branch_no = fbranch_no
{1}
GROUP BY a.fbranch_no ,a.tbranch_no ,a.trans_no ,a.sheet_no ,c.item_no ,b.real_qty ,a.in_flag ,b.sub_amt ,c.cost_price";

            // Conditions on master-table columns go into tranNoWhere. Conditions on the derived
            // aliases fbranch_no and tbranch_no only exist outside the derived table, so they go
            // into branchWhere.
            StringBuilder tranNoWhere = new StringBuilder();
            StringBuilder branchWhere = new StringBuilder();
            // Only approved sheets are included.
            tranNoWhere.Append(" AND approve_flag = '1'");
            // Only DO and DI rows pass this filter, so in_flag is 1 for DO and -1 for DI.
            tranNoWhere.Append(" AND trans_no IN ( 'DO', 'DI' )");
            // Keeps a sheet only when its receiving side belongs to a branch with trade_type '8'.
            // For DO/MO that side is the prefix of d_branch_no, and for DI/MI it is the prefix of
            // branch_no.
            tranNoWhere.Append(@" AND ( 
							           ( trans_no IN ( 'DO', 'MO' ) AND LEFT(d_branch_no, 4) IN ( SELECT branch_no FROM t_bd_branch_info WHERE trade_type = '8' ))
                                    OR ( trans_no IN ( 'DI', 'MI' ) AND LEFT(branch_no, 4) IN ( SELECT branch_no FROM t_bd_branch_info WHERE trade_type = '8' ))
                                   )");
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // This placeholder appears under exactly the key test GetParams uses to add
                // @beginDate. A reference without its parameter makes SQL Server reject the query
                // as an undeclared variable.
                tranNoWhere.Append(" AND work_date >= @beginDate ");
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Paired with the @endDate parameter, which is already extended to the end of the
                // day or capped at the supplied time.
                tranNoWhere.Append(" AND work_date <= @endDate ");
            }          
            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Matched with LIKE against the prefix pattern built in GetParams.
                tranNoWhere.Append("  AND sheet_no LIKE @sheet_no");
            }       
            //发货方
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch_no condition filters on the computed sender, not on the raw master
                // branch_no.
                branchWhere.Append(" AND fbranch_no LIKE @branch_no");
            }        
            //收货方
            if (conditions.ContainsKey("tbranch_no") && !string.IsNullOrEmpty(conditions["tbranch_no"].ToObject<string>().Trim()))
            {
                // Filters on the computed receiver.
                branchWhere.Append(" AND tbranch_no LIKE @tbranch_no");
            }
            //单据类型
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Filters on the document type. Since only DO and DI pass, a pattern such as 'D%'
                // keeps both.
                branchWhere.Append(" AND trans_no LIKE @trans_no");
            }

            //获取授权门店编码
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Doubling single quotes keeps the branch code within one quoted SQL literal in the
            // clauses below, and null becomes empty. Operator 1001 skips all of these
            // restrictions. Area logins instead require both the branch_flag prefix and the
            // receiver prefix to be in the list from GetGrantBranch, which is spliced directly
            // into IN (...).
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");

            //权限处理
            if (currentOperId != "1001")
            {
                //省区登录
                if (isAreaLogin)
                {
                    //省区登录
                    branchWhere.Append(" AND left(a.branch_flag,4) IN(" + branchNos +") AND LEFT(a.tbranch_no,4) in (" + branchNos + ")");
                }
                else if (currentBranchNo == "0000") //总部登录仅查总部
                {
                    // Head-office login excludes rows whose branch_flag prefix or receiver prefix
                    // belongs to any branch whose branch_header is not '0000'.
                    branchWhere.Append("  and left(a.branch_flag,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')  ");
                    branchWhere.Append("  and left(a.tbranch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000') ");
                }
                else
                {
                    // A branch header sees rows where both the branch_flag prefix and the receiver
                    // prefix are under its header, or are itself with trade_type '1'.
                    if (IsBranchHeader(currentBranchNo)) //区总登录包括本部
                    {
                        branchWhere.Append(" and left(a.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        branchWhere.Append(" and left(a.tbranch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))");
                    }
                    else
                    {
                        // Any other branch is limited only by the branch_flag prefix, and the
                        // receiver is not restricted here.
                        branchWhere.Append(" and left(a.branch_flag,4) = '" + safeBranchNo + "' ");
                    }
                }
            }
            

            // tranNoWhere always has text from the three fixed appends, so {0} always gets a
            // WHERE. branchWhere may be empty, leaving {1} blank. The 1=1 lets every fragment
            // start with AND.
            string tranNoWhere_str = tranNoWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", tranNoWhere.ToString()) : "";
            string brachWhere_str = branchWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", branchWhere.ToString()) : "";

            // {0} and {1} are the only braces in the query text. Any literal brace added later
            // must be doubled for string.Format.
            string sql = string.Format(sqlStr, tranNoWhere_str, brachWhere_str);
            return sql;
        }

        /// <summary>
        /// The per-row cost_price and profit_per are left out of the sums; only quantities and
        /// amounts are added.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,SUM(cost_amt) AS cost_amt,SUM(profit_amt) AS profit_amt";
        }

        /// <summary>
        /// fbranch_no is a column of the generated query, so it can be used as the sort key.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "fbranch_no";
        }
        /// <summary>
        /// Supplies values for the placeholders GetSqlString adds, checking the same keys with the
        /// same trim test.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> returnParams = new List<System.Data.SqlClient.SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Floor used if the token converts to a null date.
                DateTime dtbegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtbegin = beginDate.Value;
                }

                returnParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", dtbegin));
            }

            //终止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Ceiling used if the token converts to a null date.
                DateTime dtend = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a supplied time, uses that time as the
                    // upper bound.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtend = time.Value;
                    }
                    else
                    {
                        // Otherwise the day is closed at 23:59:59, so midnight of day D becomes D
                        // 23:59:59.
                        dtend = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", dtend));
            }

            //发货方
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The sender filter becomes a prefix, so '01' matches every sending branch
                // starting with 01.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //收货方
            if (conditions.ContainsKey("tbranch_no") && !string.IsNullOrEmpty(conditions["tbranch_no"].ToObject<string>().Trim()))
            {
                // The receiver prefix is built the same way.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@tbranch_no", conditions["tbranch_no"].ToObject<string>().Trim() + "%"));
            }

            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // A partial sheet number matches every sheet number that starts with it.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            //单据类型
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // A trans_no of 'D' becomes 'D%' and matches both DO and DI rows.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }

            // Contains only the parameters whose placeholders were emitted under the same
            // conditions.
            return returnParams;
        }
    }

    /// <summary>
    /// 直接送货单毛利报表信息模型
    /// </summary>
    public class RptDeliveryProfitSheetDTO : BaseReportDTO
    {

        /// <summary>
        /// 发货方
        /// </summary>
        public string fbranch_no { get; set; }
        /// <summary>
        /// 发货方名称
        /// </summary>
        public string fbranch_name { get; set; }

        /// <summary>
        /// 收货方
        /// </summary>
        public string tbranch_no { get; set; }
        /// <summary>
        /// 收货方名称
        /// </summary>
        public string tbranch_name { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 货品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_per { get; set; }
    }
}
