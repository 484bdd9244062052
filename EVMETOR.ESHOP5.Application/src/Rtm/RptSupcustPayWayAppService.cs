/*
 * Builds a report that spreads each sale line's money over the payment ways used in its sale flow,
 * grouped by branch, main supplier, payment way and the supplier's sale-way name. GetSqlString
 * builds the query text and a WHERE clause from the optional filters in the conditions dictionary,
 * plus the base class's branch, class and brand grant fragments. GetParams supplies the matching
 * SqlParameters under the same tests, so the two must stay in step. GetSumSqlString and
 * GetDefaultSort give the total column and the default ordering.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One report row, with one property per column alias of the outer select in GetSqlString.
    /// </summary>
    public class RptSupcustPayWayDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String supcust_no { get; set; }
        public String sup_name { get; set; }
        public String pay_way { get; set; }
        public String pay_name { get; set; }
        public String sale_way { get; set; }
        /// <summary>
        /// Each allocated part is rounded to two decimals by the inner convert before the outer SUM
        /// adds them.
        /// </summary>
        public Decimal? assign_amount { get; set; }
    }
    public class RptSupcustPayWayAppService : BaseReportAppService<RptSupcustPayWayDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //判断供应商名称是否显示
            bool isShowSupName = false;
            // Supplier names are shown for branch "0000", or when GetIsSupVisible returns "1" for
            // the current branch; otherwise the query selects the literal '****'.
            BranchService bs = new BranchService();
            //单店总监或供应商可见才显示供应商名称
            if (currentBranchNo == "0000" || bs.GetIsSupVisible(currentBranchNo) == "1")
            {
                isShowSupName = true;
            }

            // {0} takes the supplier name column or the mask, and {1} takes the WHERE clause.
            // assign_amount multiplies the line's share of the flow's sale_amount by that
            // payment's pay_amount, with signs set by the sell_way codes. For example, a line of
            // 30 in a flow of 100, paid 60 and 40 two ways, gives 30/100*60 = 18 and 30/100*40 =
            // 12. Payment rows with sell_way 'C' or a sale_amount of 0 get 0, which also avoids
            // dividing by zero.
            string sqlTemplate = @"select aa.branch_no,aa.branch_name,aa.supcust_no,aa.sup_name,aa.pay_way,aa.pay_name,aa.sale_way,SUM(aa.assign_amount) as assign_amount from (
		select
         j.branch_no,j.branch_name,c.main_supcust supcust_no,sup_name={0},b.pay_way,i.pay_name,
		 (select top 1 code_name from t_bd_base_code where type_no='SW' and code_id=g.sale_way ) sale_way,
         convert(numeric(12,2),(case when b.sell_way='C' or b.sale_amount=0 then 0 else ((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end)  
		 /(case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then 0 else b.sale_amount end )
		 *(case b.sell_way when 'A' then b.pay_amount when 'B' then -b.pay_amount when 'C' then 0  when 'D' then -b.pay_amount else b.pay_amount end)) end)) as assign_amount         
         from t_rm_saleflow a with(nolock) inner join t_rm_payflow b with(nolock) on a.flow_no=b.flow_no and a.branch_no=b.branch_no
                              inner join t_bd_item_info c with(nolock) on a.item_no=c.item_no 
							  left join t_bd_supcust_info g with(nolock) on c.main_supcust=g.supcust_no and g.supcust_flag='S'
                              left join t_bd_payment_info i with(nolock) on b.pay_way=i.pay_way and i.pay_flag='0'
							  left join t_bd_branch_info j with(nolock) on a.branch_no=j.branch_no
         {1}
		 ) aa
		 group by aa.branch_no,aa.branch_name,aa.supcust_no,aa.sup_name,aa.pay_way,aa.pay_name,aa.sale_way";

            StringBuilder sb = new StringBuilder();
            // A filter is added only when its key exists and its trimmed text is non-empty;
            // GetParams repeats these tests so each referenced @ parameter gets a value.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcustInput = conditions["supcust_no"].ToObject<string>().Trim();
                // Input that starts with '[' and contains ']' is a list of exact codes such as
                // [0001][0002]. Wrapping main_supcust in brackets and searching the list with
                // CHARINDEX matches 0001 but not 001. Any other input is a prefix match, because
                // GetParams appends '%'.
                if (supcustInput.IndexOf('[') == 0 && supcustInput.Contains(']'))
                {
                    sb.Append(" AND CHARINDEX('[' + c.main_supcust + ']', @supcust_no) > 0 ");
                }
                else
                {
                    sb.Append(" AND c.main_supcust LIKE @supcust_no ");
                }
            }
            if (conditions.ContainsKey("pay_way")
                && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.pay_way = @pay_way");
            }
            if (conditions.ContainsKey("branch_clsno")
        && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND j.branch_clsno LIKE @branch_clsno ");
            }
            if (conditions.ContainsKey("sale_way")
        && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // This filter compares the supplier's sale_way code, while the selected sale_way
                // column holds the matching code_name from t_bd_base_code.
                sb.Append(" AND g.sale_way = @sale_way ");
            }
            ////权限
            string grantBranch = base.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The base class's grant fragments for branch (alias a) and for item class and brand
            // (alias c) are appended unchanged after the user filters.
            sb.Append(grantBranch);
            string grantClass = base.GrantByClass("c", "item_clsno", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantClass);
            string grantBrand = base.GrantByBrand("c", "item_brand", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantBrand);

            // The 1=1 lets each fragment begin with AND; with no filters or grant text, the query
            // has no WHERE clause.
            string whereSql = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sqlTemplate, (isShowSupName ? "g.sup_name" : "'****'"), whereSql);
            return sql;
        }

        /// <summary>
        /// Total expression over the grouped rows, keeping the assign_amount name of the DTO
        /// property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(assign_amount) AS assign_amount";
        }

        /// <summary>
        /// Adds only the parameters that GetSqlString referenced, under identical key and
        /// empty-text tests.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginD = conditions["beginDate"].ToObject<DateTime?>();
                // Falls back to a fixed early default if the value converts to null.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginD != null)
                {
                    begin = beginD.Value;
                }
                paramsList.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endD = conditions["endDate"].ToObject<DateTime?>();
                // Mirrors beginDate, but with a fixed late default.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endD != null)
                {
                    end = endD.Value;
                }
                paramsList.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no, branch_clsno and non-list supcust_no get a trailing '%' for the LIKE
                // prefix match, so 01 becomes 01%. pay_way and sale_way are passed as trimmed
                // exact values.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                //输入了一个或多个完整的供应商代码的情况， 例如 “[0001][0002]”
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    paramsList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    paramsList.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno")
        && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way")
                && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_way")
                && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paramsList;
        }

        /// <summary>
        /// Orders by supplier code, then payment way; both are columns of the outer select.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no,pay_way";
        }
    }
}
