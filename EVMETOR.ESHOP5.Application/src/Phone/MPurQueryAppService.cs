/*
 * Builds and runs SQL Server reports over approved purchase-in ('PI') and return-out ('RO') sheets
 * for the phone client. Returns are netted against purchases, so each row carries quantity and
 * amount after returns. GetSqlString produces a ranking query in one of two shapes chosen by the
 * querytype condition, and GetParams supplies its parameter values. QueryPurDetail builds and runs
 * a per-sheet breakdown itself, optionally narrowed by the itemnos condition. All three share the
 * same derived-table body, optional filters and branch-permission clauses, so a filter added to
 * one needs its placeholder and its GetParams entry added under the same test.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MPurQueryAppService : BasePhoneReportAppService<MPurQueryDTO>
    {
        /// <summary>
        /// Returns query text only; the values arrive separately through GetParams. With querytype
        /// "rank_sum" rows are grouped per item with net quantity and amount. With "rank_item" the
        /// output is the distinct sheet numbers, under the alias item_no, that pass the filters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            // A present querytype key must hold a non-null string, because Trim is called on its
            // value. The same holds for every condition key read below with
            // ToObject<string>().Trim().
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")
            {
                // Purchases count positive and returns negative. A PI of 10 units at 2 and an RO
                // of 3 units at 2 give item_number 7 and item_amount 14.
                sqlBuilder.Append("SELECT item_subno,item_no,item_name,SUM(sum_number-ret_number) AS item_number,SUM(sum_amount-ret_amount) as item_amount ");
                sqlBuilder.Append("FROM (SELECT Info.item_subno,Detail.item_no,Info.item_name,CASE Mast.trans_no when 'PI' THEN Detail.real_qty else 0 end as sum_number,");
                sqlBuilder.Append("CASE Mast.trans_no when 'PI' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount, ");
                sqlBuilder.Append("CASE Mast.trans_no when 'RO' THEN Detail.real_qty else 0 end as ret_number,");
                sqlBuilder.Append("CASE Mast.trans_no when 'RO' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount ");
                sqlBuilder.Append("FROM   t_pm_sheet_master Mast with(nolock) inner join ");
                sqlBuilder.Append(" (select  w.come_num,w.flow_id,w.large_qty,w.memo,w.order_qty,w.orgi_price,");
                // A detail line is restated in terms of a combined item when t_bd_item_combsplit
                // links it to one whose combine_sta is '4'. Quantities are divided by the link's
                // item_qty and the price is multiplied by it, with 1 used when there is no link.
                // For 12 units at 2 with item_qty 6, real_qty becomes 2 and valid_price 12, so the
                // amount stays 24.
                sqlBuilder.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
                sqlBuilder.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
                sqlBuilder.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
                sqlBuilder.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
                // item_no is replaced by the linked combined item number, so the join to Info and
                // the grouping below see the combined item rather than the split one.
                sqlBuilder.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_pm_sheet_detail w with(nolock) ) Detail ");
                sqlBuilder.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
                sqlBuilder.Append("on Detail.item_no=Info.item_no ");
                // Only sheets with approve_flag '1' are counted.
                sqlBuilder.Append("where (Mast.trans_no='PI' OR Mast.trans_no='RO') AND Mast.approve_flag='1' ");
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    // This placeholder is added only under the same test GetParams uses to add
                    // @beginDate.
                    sqlBuilder.Append(" AND Mast.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    // @endDate is bound as a DateTime adjusted in GetParams, not as the raw
                    // string.
                    sqlBuilder.Append(" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    // The single @query value, already wrapped in % by GetParams, is matched
                    // against the sheet number and four item fields.
                    sqlBuilder.Append(" AND (Mast.sheet_no like @query  or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    // isnull turns a null supplier into an empty string before the comparison.
                    sqlBuilder.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    // A branch_no of 'ALL' makes this clause match every branch, though the
                    // parameter is still required.
                    sqlBuilder.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
                }
            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                // Only the sheet numbers reach the outer SELECT; the computed columns of the
                // derived table are not returned here.
                sqlBuilder.Append("SELECT  item_no ");
                // Here item_no holds the sheet number, not the item number, so the outer grouping
                // yields one row per sheet.
                sqlBuilder.Append(" FROM (SELECT Info.item_subno,Mast.sheet_no as item_no,Info.item_name as item_name, ");
                sqlBuilder.Append("CASE Mast.trans_no when 'PI' THEN Detail.real_qty else 0 end as sum_number,");
                sqlBuilder.Append("CASE Mast.trans_no when 'PI' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount,");
                sqlBuilder.Append("CASE Mast.trans_no when 'RO' THEN Detail.real_qty else 0 end as ret_number,");
                sqlBuilder.Append("CASE Mast.trans_no when 'RO' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount,");
                sqlBuilder.Append("Detail.valid_price as item_price ");
                sqlBuilder.Append("FROM   t_pm_sheet_master Mast with(nolock) inner join  ");
                sqlBuilder.Append(" (select w.come_num,w.flow_id,w.large_qty,w.memo,w.order_qty,w.orgi_price,");
                sqlBuilder.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
                sqlBuilder.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
                sqlBuilder.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
                sqlBuilder.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
                sqlBuilder.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_pm_sheet_detail w with(nolock) ) Detail ");
                sqlBuilder.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
                sqlBuilder.Append("on  Detail.item_no=Info.item_no  ");
                sqlBuilder.Append("where (Mast.trans_no='PI' OR Mast.trans_no='RO') AND Mast.approve_flag='1'  ");
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlBuilder.Append(" AND Mast.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlBuilder.Append(" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    sqlBuilder.Append(" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    sqlBuilder.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sqlBuilder.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
                }
            }


            //数据权限控制
            string grantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every permission clause below. grantStr from GetGrantBranch is
            // spliced into the SQL as text, so it must already be a valid SQL value or value list.
            // Only the first four characters of each sheet's branch_no are compared.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        // When IsBranchHeader holds, the branch sees sheets of branches whose
                        // branch_header equals grantStr, plus the grantStr branch itself when its
                        // trade_type is '1'. Any other branch sees only sheets whose first four
                        // branch characters equal grantStr.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlBuilder.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantStr + " or (trade_type = '1' and branch_no =" + grantStr + ") )");
                        }
                        else
                        {
                            sqlBuilder.Append(" AND left(Mast.branch_no,4)=" + grantStr);
                        }
                    }
                    else
                    {
                        // With no granted branches, the always-false "1=2" makes the report empty
                        // rather than unrestricted.
                        sqlBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        sqlBuilder.Append(" AND left(Mast.branch_no,4) IN(" + grantStr + ")");
                        sqlBuilder.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        sqlBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//未选中地区级账户，则只能看总、子公司数据权限。
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        IOperGrantService operGrantService = new OperGrantService();
                        // Without the super grant flag, branch "0000" without area login excludes
                        // every branch whose branch_header is not "0000" or whose trade_type is
                        // '1'. With the flag, no clause is added.
                        bool isExistsSuperGrant = operGrantService.SuperGrant_flag(currentOperId);
                        if (!isExistsSuperGrant)
                        {
                            sqlBuilder.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                    {
                        sqlBuilder.Append(" AND 1=2");
                    }
                }
            }
            // Closes the derived table opened after the outer FROM, so every condition above
            // filters rows inside it.
            sqlBuilder.Append(") T ");
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")
            {
                // Groups by combined item number, name and subno, so split lines mapped to the
                // same combined item are added together.
                sqlBuilder.Append(" GROUP BY\t item_no,item_name,item_subno ");
            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                // Grouping by item_no alone returns each qualifying sheet number once.
                sqlBuilder.Append(" GROUP BY\t item_no ");
            }
            string sql = sqlBuilder.ToString();
            return sql;
        }
        /// <summary>
        /// Copies each top-level property of data into a new dictionary keyed by property name, in
        /// the shape the other methods read as conditions. Null data yields an empty dictionary.
        /// </summary>
        public Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }
            foreach (var item in data.Properties())
            {
                dic.Add(item.Name, item.Value);
            }
            return dic;

        }
        /// <summary>
        /// Builds and executes its own query. Rows are grouped by sheet number (aliased item_no),
        /// item name, price and subno, so one sheet holding the same item at two prices yields two
        /// rows.
        /// </summary>
        public List<MPurQueryDTO> QueryPurDetail(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.Append("SELECT item_subno, item_no,item_name,SUM(sum_number-ret_number) AS item_number,SUM(sum_amount-ret_amount) as item_amount ,");
            // As in rank_item, item_no holds Mast.sheet_no, and that is the value the itemnos
            // filter below compares against.
            sqlBuilder.Append("item_price FROM (SELECT Info.item_subno,Mast.sheet_no as item_no,Info.item_name as item_name, ");
            sqlBuilder.Append("CASE Mast.trans_no when 'PI' THEN Detail.real_qty else 0 end as sum_number,");
            sqlBuilder.Append("CASE Mast.trans_no when 'PI' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount,");
            sqlBuilder.Append("CASE Mast.trans_no when 'RO' THEN Detail.real_qty else 0 end as ret_number,");
            sqlBuilder.Append("CASE Mast.trans_no when 'RO' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount,");
            // item_price is the per-combined-item price from the Detail subquery and is part of
            // the grouping key.
            sqlBuilder.Append("Detail.valid_price as item_price ");
            sqlBuilder.Append("FROM   t_pm_sheet_master Mast with(nolock) inner join  ");
            sqlBuilder.Append(" (select w.come_num,w.flow_id,w.large_qty,w.memo,w.order_qty,w.orgi_price,");
            sqlBuilder.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
            sqlBuilder.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
            sqlBuilder.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
            sqlBuilder.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
            sqlBuilder.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_pm_sheet_detail w with(nolock) ) Detail ");
            sqlBuilder.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
            sqlBuilder.Append("on  Detail.item_no=Info.item_no  ");
            sqlBuilder.Append("where (Mast.trans_no='PI' OR Mast.trans_no='RO') AND Mast.approve_flag='1'  ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(" AND Mast.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(" AND Mast.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
            }

            #region 数据权限控制
            // Applies the same permission rules as GetSqlString, so a change to one block should
            // be made in the other as well.
            string grantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlBuilder.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantStr + " or (trade_type = '1' and branch_no =" + grantStr + ") )");
                        }
                        else
                        {
                            sqlBuilder.Append(" AND left(Mast.branch_no,4)=" + grantStr);
                        }
                    }
                    else
                    {
                        sqlBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        sqlBuilder.Append(" AND left(Mast.branch_no,4) IN(" + grantStr + ")");
                        sqlBuilder.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        sqlBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//未选中地区级账户，则只能看总、子公司数据权限。
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        IOperGrantService operGrantService = new OperGrantService();
                        bool isExistsSuperGrant = operGrantService.SuperGrant_flag(currentOperId);
                        if (!isExistsSuperGrant)
                        {
                            sqlBuilder.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                    {
                        sqlBuilder.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            sqlBuilder.Append(") T ");
            List<SqlParameter> itemParms = new List<SqlParameter>();
            // itemnos is a comma-separated list. Each piece is trimmed, stripped of surrounding
            // single quotes and bound as its own parameter. "'S1', 'S2'" gives @itemno0 = S1,
            // @itemno1 = S2 and the clause "where item_no in (@itemno0,@itemno1)".
            if (conditions.ContainsKey("itemnos") && conditions["itemnos"].ToObject<string>().Trim() != "")
            {
                string itemnos = conditions["itemnos"].ToObject<string>();
                List<string> itemParmNames = new List<string>();
                foreach (string itemNo in itemnos.Split(','))
                {
                    // Names come from the running count, so they are unique and differ from every
                    // name GetParams produces.
                    string parmName = "@itemno" + itemParms.Count;
                    itemParms.Add(new SqlParameter(parmName, itemNo.Trim().Trim('\'')));
                    itemParmNames.Add(parmName);
                }
                // This WHERE sits outside the derived table and filters on the aliased columns.
                sqlBuilder.Append(" where  item_no in (" + string.Join(",", itemParmNames) + ")");
            }
            sqlBuilder.Append(" GROUP BY\t item_no,item_name,item_price,item_subno ");

            // GetParams adds each parameter under the same test that adds its placeholder above,
            // so every placeholder gets a value.
            List<SqlParameter> parms = GetParams(conditions);
            parms.AddRange(itemParms);
            // Database.SqlQuery maps the result columns to MPurQueryDTO properties by name, and
            // ToList executes the query.
            var queryResult = Repository.Database.SqlQuery<MPurQueryDTO>(sqlBuilder.ToString(), parms.ToArray());
            List<MPurQueryDTO> list = queryResult.ToList();
            return list;

        }
        /// <summary>
        /// Each parameter is added under exactly the test that adds its placeholder in the SQL
        /// builders. Changing one test without the other leaves a placeholder unbound or a
        /// parameter unused.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // beginDate is passed as the trimmed string, and SQL Server converts it when
                // comparing with oper_date.
                parms.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? sTime = DateTime.Now;
                DateTime? edTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime et = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edTime.HasValue)
                {
                    // An end at or after the current moment is replaced by now. An earlier end
                    // that has a time of day is kept as it is. An earlier end at midnight becomes
                    // 23:59:59 of that day, so a date-only end includes the whole day.
                    if (DateTime.Compare(edTime.Value, DateTime.Now) >= 0 && sTime.HasValue)//如果传来的是今天的日期，那么就获取到现在的那个时间点；如果传的不是今天的日期就判断是否传来的时分秒为00，为零则说明该日期是前一天的最后一秒，则查询的结束时间为那一天的23：59：59（今天）；如果不为零，则传来的结束时间不动
                    {
                        et = sTime.Value;
                    }
                    else
                    {
                        if (edTime.Value.TimeOfDay.Ticks > 0)
                        {
                            et = edTime.Value;
                        }
                        else
                        {
                            et = edTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                // Bound with SqlDbType.DateTime, so it compares as a date and time against
                // oper_date.
                parms.Add(new SqlParameter("@endDate", et) { SqlDbType = SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides for a contains match.
                parms.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Passed unchanged, so the value 'ALL' reaches the "@branch_no='ALL'" test in the
                // SQL.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            return parms;
        }

        /// <summary>
        /// Names item_no as the default sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
