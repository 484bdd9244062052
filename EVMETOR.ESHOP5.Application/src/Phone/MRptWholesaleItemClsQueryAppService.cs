/*
 * Builds and runs wholesale item reports from approved sale and return sheets. GetSqlString
 * returns one whole SQL statement whose shape is chosen by querytype, and GetParams binds the
 * placeholders that statement may contain. Both read the same condition keys under the same tests,
 * so a placeholder appears exactly when its parameter is added. QueryWsmDetail builds a per-sheet
 * variant itself, adds its own itemnos parameters to those from GetParams, and runs the query
 * through the repository. CreateDic turns a request JSON object into the condition dictionary
 * these methods read, and MPurQueryDTO pairs a total row with a list of MPurQueryItemdata detail
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Nets approved wholesale sales (SO) against returns (RI). rank_sum totals per item, and
    /// rank_item lists sheet numbers aliased as item_no.
    /// </summary>
    public class MRptWholesaleItemClsQueryAppService : BasePhoneReportAppService<MRptWholesaleItemClsQueryDTO>
    {
        /// <summary>
        /// querytype picks the shape of the result. rank_sum gives one net row per item number
        /// after the combination restatement, and rank_item gives one row per sheet number.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Despite its name, whereQuery holds the whole statement, built in this order: the
            // outer select, the derived table, the filters, the permission checks, the closing
            // alias and then GROUP BY.
            StringBuilder whereQuery = new StringBuilder();
            // This builds the whole statement. The derived table opened here is closed by ") T"
            // after the permission filters, so every filter appended before that lands inside it.
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")
            {
                // Net figures are sold minus returned, e.g. SO 10 and RI 3 give 7.
                whereQuery.Append("SELECT item_subno,item_no,item_name,SUM(sum_number-ret_number) AS item_number,SUM(sum_amount-ret_amount) as item_amount ");
                // Each detail line is split by trans_no into sale and return columns, so it always
                // puts zero on one side. The outer SUM then subtracts the return side from the
                // sale side.
                whereQuery.Append("FROM (SELECT Info.item_subno,Detail.item_no,Info.item_name,CASE Mast.trans_no when 'SO' THEN Detail.real_qty else 0 end as sum_number,");
                // The amount is computed per line from the restated quantity and price rather than
                // read from a stored amount column, so the restatement leaves the product
                // unchanged.
                whereQuery.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount, ");
                whereQuery.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty else 0 end as ret_number,");
                whereQuery.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount ");
                // Because these are inner joins, a detail line is kept only when its sheet master
                // exists and its item_no, possibly restated, exists in t_bd_item_info.
                whereQuery.Append("FROM   t_wm_sheet_master Mast with(nolock) inner join ");
                // The Detail subquery reshapes t_wm_sheet_detail. Of its columns, the outer query
                // reads real_qty, valid_price, sheet_no and item_no.
                whereQuery.Append(" (select  w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,");
                // A component of a combined item with combine_sta '4' is restated as the combined
                // item. Quantity is divided by item_qty, price is multiplied by it, and the row
                // takes the combined item_no. For example, 12 units at 2 with 6 per combination
                // give 2 units at 12, and the amount stays 24. Only the first match is used. With
                // no match the factor is 1 and the item keeps its own number.
                whereQuery.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
                // send_qty gets the same divisor as real_qty, so both stay in combined-item units.
                whereQuery.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
                // ISNULL also covers a first match whose item_qty is null, in which case the
                // factor falls back to 1 just as it does when no row matches.
                whereQuery.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
                // The lookups above match on the component's own w.item_no. This replacement only
                // renames the output column, so they still see the original number.
                whereQuery.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
                whereQuery.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w with(nolock) ) Detail ");
                // Info is joined on the restated item_no, so when a combined item was found, the
                // name and subno come from that combined item.
                whereQuery.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
                whereQuery.Append("on Detail.item_no=Info.item_no ");
                // Only approved SO and RI sheets are counted.
                whereQuery.Append("where (Mast.trans_no='SO' OR Mast.trans_no='RI') AND Mast.approve_flag='1' ");
                // beginDate and endDate are optional and independent of each other. With neither
                // one set, every approved SO and RI sheet is counted.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    // No time adjustment is made to the start bound, so a date-only value means
                    // midnight at the start of that day.
                    whereQuery.Append(" AND Mast.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    // The end bound is inclusive. GetParams moves a midnight end date to 23:59:59
                    // that day.
                    whereQuery.Append(" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    // One @query value is matched against five columns. GetParams wraps it in % on
                    // both sides.
                    whereQuery.Append(" AND (Mast.sheet_no like @query  or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }
                // Unlike query, supcust_no must match exactly, with no wildcards added.
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    // A null supplier compares as an empty string.
                    whereQuery.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    // Passing branch_no 'ALL' disables the branch filter.
                    whereQuery.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
                }
            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                // rank_item returns only the sheet numbers, grouped so that each appears once.
                whereQuery.Append("SELECT  item_no ");
                // Sheet numbers are aliased as item_no, so the outer select, the GROUP BY and the
                // default sort on item_no all act on sheet numbers.
                whereQuery.Append(" FROM (SELECT Info.item_subno,Mast.sheet_no as item_no,Info.item_name as item_name, ");
                whereQuery.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty else 0 end as sum_number,");
                whereQuery.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount,");
                whereQuery.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty else 0 end as ret_number,");
                whereQuery.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount,");
                whereQuery.Append("Detail.valid_price as item_price ");
                whereQuery.Append("FROM   t_wm_sheet_master Mast with(nolock) inner join  ");
                whereQuery.Append(" (select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,");
                // This is the same restatement as in rank_sum. It decides which Info row a line
                // joins to, and so which item names and codes the query filter can match.
                whereQuery.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
                whereQuery.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
                whereQuery.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
                whereQuery.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
                whereQuery.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w with(nolock) ) Detail ");
                whereQuery.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
                whereQuery.Append("on  Detail.item_no=Info.item_no  ");
                whereQuery.Append("where (Mast.trans_no='SO' OR Mast.trans_no='RI') AND Mast.approve_flag='1'  ");
                // These filters mirror rank_sum, so the sheet list covers the same lines as the
                // totals.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    whereQuery.Append(" AND Mast.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    whereQuery.Append(" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    // Same filters as rank_sum. GetParams supplies the parameters under identical
                    // tests.
                    whereQuery.Append(" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    whereQuery.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    whereQuery.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
                }
            }
            #region 权限控制
            // grantBranch is inserted into the SQL text as it is, with no quotes added. It is used
            // after = and also inside IN(...), so its text has to fit both places.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Permission filtering follows the same rules as the points report, with one extra
            // super-grant check for head office.
            if (currentOperId != "1001")
            {
                // Operator 1001 skips this whole block and sees every branch. In every other case
                // only the first four characters of Mast.branch_no are compared, so longer branch
                // numbers roll up to their four-character branch.
                if (currentBranchNo != "0000")
                {
                    // In every case below, an empty grant list appends 1=2, which returns no rows
                    // rather than all rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches it heads, plus its own number when it
                        // is trade_type 1. A branch that is not a header sees only its own number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereQuery.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereQuery.Append(" AND left(Mast.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // An area login at branch 0000 is limited to the granted list minus every
                    // trade_type 1 branch, so such a branch stays hidden even when it is granted.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereQuery.Append(" AND left(Mast.branch_no,4) IN(" + grantBranch + ")");
                        whereQuery.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For a login at 0000 that is not an area login, grantBranch only has to be
                    // non-empty. It is not used as a list of allowed branches here.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        IOperGrantService iOperGrantService = new OperGrantService();
                        // A head-office operator with the super grant flag gets no branch
                        // exclusion. Others lose branches under other headers and trade_type 1
                        // branches.
                        bool isSuperGrant = iOperGrantService.SuperGrant_flag(currentOperId);
                        if (!isSuperGrant)
                        {
                            // branch_header != '0000' does not match rows whose branch_header is
                            // null, so a branch with a null header that is not trade_type 1 stays
                            // visible.
                            whereQuery.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }

                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }

                }
            }
            #endregion

            // Closes the derived table opened by the SELECT above.
            whereQuery.Append(") T ");
            // The querytype test is repeated after the closing alias because GROUP BY acts on the
            // derived table's output and must come after ") T".
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")
            {
                // The GROUP BY columns must match the non-aggregated columns in the select list.
                whereQuery.Append(" GROUP BY	 item_no,item_name,item_subno ");
            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                // Grouping on item_no alone turns many detail lines of one sheet into a single row
                // for that sheet.
                whereQuery.Append(" GROUP BY	 item_no ");
            }
            string reportSql = whereQuery.ToString();
            return reportSql;
        }

        /// <summary>
        /// Copies the request's JSON properties into a condition dictionary. JObject property names
        /// are unique, so Add does not meet duplicates. A null object gives an empty dictionary.
        /// </summary>
        public Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> conditions = new Dictionary<string, JToken>();
            if (data == null)
            { return conditions; }
            //特殊查询参数
            foreach (JProperty p in data.Properties())
            {
                // Values are stored as JToken. The query methods convert each one with ToObject
                // only when they test or bind it.
                conditions.Add(p.Name, p.Value);
            }
            return conditions;
        }
        /// <summary>
        /// Per-sheet lines with their price, optionally limited to listed sheet numbers; here
        /// item_no holds sheet_no. Filters and permissions match GetSqlString.
        /// </summary>
        public List<MRptWholesaleItemClsQueryDTO> QueryWsmDetail(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Unlike GetSqlString, this has no querytype switch. It always returns per-sheet rows
            // with net quantity, net amount and price.
            StringBuilder whereQuery = new StringBuilder();
            // The net sums work as in rank_sum, but each group here is a sheet, item name, subno
            // and price rather than an item.
            whereQuery.Append("SELECT item_subno, item_no,item_name,SUM(sum_number-ret_number) AS item_number,SUM(sum_amount-ret_amount) as item_amount ,");
            // Mast.sheet_no is aliased to item_no here as well, so item_no in the result and in
            // the itemnos filter holds sheet numbers.
            whereQuery.Append("item_price FROM (SELECT Info.item_subno,Mast.sheet_no as item_no,Info.item_name as item_name, ");
            whereQuery.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty else 0 end as sum_number,");
            whereQuery.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount,");
            whereQuery.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty else 0 end as ret_number,");
            whereQuery.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount,");
            // item_price is taken per line before grouping, so it is the line's restated price.
            whereQuery.Append("Detail.valid_price as item_price ");
            whereQuery.Append("FROM   t_wm_sheet_master Mast with(nolock) inner join  ");
            whereQuery.Append(" (select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,");
            // This Detail subquery is the same text as in both branches of GetSqlString. A change
            // to the combination rule has to be made in all three copies.
            whereQuery.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
            whereQuery.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
            whereQuery.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
            whereQuery.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
            whereQuery.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w with(nolock) ) Detail ");
            whereQuery.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
            whereQuery.Append("on  Detail.item_no=Info.item_no  ");
            whereQuery.Append("where (Mast.trans_no='SO' OR Mast.trans_no='RI') AND Mast.approve_flag='1'  ");
            // These filters use the same keys and placeholders as GetSqlString, which lets
            // GetParams serve both methods.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND Mast.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND Mast.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
            }

            #region 权限控制
            // This block repeats the permission rules of GetSqlString word for word, including the
            // super-grant lookup, so an edit to either copy has to be made in the other.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereQuery.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereQuery.Append(" AND left(Mast.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereQuery.Append(" AND left(Mast.branch_no,4) IN(" + grantBranch + ")");
                        whereQuery.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        IOperGrantService iOperGrantService = new OperGrantService();
                        bool isSuperGrant = iOperGrantService.SuperGrant_flag(currentOperId);
                        if (!isSuperGrant)
                        {
                            whereQuery.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }

                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }

                }
            }
            #endregion

            // T is closed here so that the itemnos WHERE below can filter on the aliased item_no,
            // which the inner WHERE cannot refer to by that alias.
            whereQuery.Append(") T ");
            // itemNoParams starts empty, so its Count gives each new parameter name a running
            // index from 0.
            List<SqlParameter> itemNoParams = new List<SqlParameter>();
            // itemnos is comma-separated. Each entry is trimmed of spaces and single quotes and
            // bound as its own parameter. For example, "'A1', 'B2'" gives @itemno0 = A1 and
            // @itemno1 = B2. The filter is applied outside T, on the aliased item_no.
            if (conditions.ContainsKey("itemnos") && conditions["itemnos"].ToObject<string>().Trim() != "")
            {
                // The untrimmed value is split here, and each entry is trimmed on its own inside
                // the loop.
                string itemnos = conditions["itemnos"].ToObject<string>();
                foreach (string itemNo in itemnos.Split(','))
                {
                    // Trim() runs before Trim('\''), so " 'A1'" first loses the space and then the
                    // quotes. An empty entry, for example after a trailing comma, is still bound
                    // as an empty string.
                    itemNoParams.Add(new SqlParameter("@itemno" + itemNoParams.Count, itemNo.Trim().Trim('\'')));
                }
                // Only the parameter names are joined into the SQL. For example, two entries give
                // item_no in (@itemno0,@itemno1).
                whereQuery.Append(" where  item_no in (" + string.Join(",", itemNoParams.Select(p => p.ParameterName)) + ")");
            }
            // Grouping by price as well keeps lines at different prices apart.
            whereQuery.Append(" GROUP BY	 item_no,item_name,item_price,item_subno ");
            // These parameters must match the placeholders built above, so they use the same
            // condition tests.
            List<SqlParameter> pars = this.GetParams(conditions);
            // No name from GetParams starts with @itemno, so the two lists cannot clash.
            pars.AddRange(itemNoParams);
            // Runs the query through the repository's DbContext and maps columns onto the DTO by
            // name.
            var queryResult = this.Repository.Database.SqlQuery<MRptWholesaleItemClsQueryDTO>(whereQuery.ToString(), pars.ToArray());

            // SqlQuery runs only when it is enumerated, so ToList is where the database call
            // happens. No ORDER BY is added, so the row order is whatever SQL Server returns.
            List<MRptWholesaleItemClsQueryDTO> list = queryResult.ToList();
            return list;

        }

        /// <summary>
        /// Each parameter is added under the same test as its placeholder in the SQL builders. A
        /// key that is present but blank adds neither the filter nor the parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // beginDate is passed as text and converted by SQL Server.
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date at or after now becomes now. An end date exactly at midnight becomes
                // 23:59:59 that day. Any other time is kept, and a null value yields 9999-01-01.
                DateTime? nowDateTime = DateTime.Now;
                // ToObject<DateTime?> parses the JSON value. A JSON null gives null, and the
                // far-future default on the next line then sets no practical upper bound.
                DateTime? chooseDateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 01, 01);
                if (chooseDateTime != null)
                {
                    // Only a value not earlier than now is clamped. For example, today at midnight
                    // is earlier than now, so it falls through and becomes 23:59:59 today.
                    if (DateTime.Compare(chooseDateTime.Value, DateTime.Now) >= 0 && nowDateTime != null)
                    {
                        endDate = nowDateTime.Value;
                    }
                    else
                    {
                        // TimeOfDay is never negative, so this means exactly midnight.
                        if (chooseDateTime.Value.TimeOfDay.Ticks <= 0)
                        {
                            endDate = chooseDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        else
                        {
                            endDate = chooseDateTime.Value;
                        }
                    }
                }
                // SqlDbType.DateTime is set explicitly, so the value is sent as a datetime and
                // compared with oper_date directly, without conversion from text.
                parameters.Add(new SqlParameter("@endDate", endDate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // The % wrapping turns each column test into a contains match. Any % or _ that the
                // user types keeps its LIKE meaning.
                parameters.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // supcust_no is trimmed but otherwise passed exactly as given, to match
                // isnull(Mast.supcust_no,'') = @supcust_no.
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            return parameters;
        }

        /// <summary>
        /// item_no is in every select list this class builds. In rank_item and QueryWsmDetail it
        /// holds sheet numbers, so the default order there is by sheet number.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
    /// <summary>
    /// An item total row with its own list of detail rows in item_data.
    /// </summary>
    public class MPurQueryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal item_number { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal item_amount { get; set; }

        /// <summary>
        /// 商品成本
        /// </summary>
        public decimal item_price { get; set; }

        /// <summary>
        /// 商品外码
        /// </summary>
        public string item_subno { get; set; }     

        /// <summary>
        /// 查询查看列表 
        /// </summary>
        public List<MPurQueryItemdata> item_data { get; set; }
    }
    /// <summary>
    /// Holds the same scalar fields as MPurQueryDTO but no nested list, so it serves as one entry
    /// of item_data and limits the nesting to one level.
    /// </summary>
    public class MPurQueryItemdata
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal item_number { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal item_amount { get; set; }

        /// <summary>
        /// 商品成本
        /// </summary>
        public decimal item_price { get; set; }

        /// <summary>
        /// 商品外码
        /// </summary>
        public string item_subno { get; set; }


    }
}
