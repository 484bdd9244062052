/*
 * Builds and runs SQL Server report queries over approved sheets whose trans_no is 'DI' or 'DO',
 * netting 'DI' quantities and amounts against 'DO' ones per item or per sheet. Filter values
 * arrive as a name-to-JToken dictionary, which CreateDic can build from a JObject. The same keys
 * decide both which WHERE fragments are appended to the SQL and which SqlParameters GetParams
 * builds, so the two must change together. GetSqlString only returns text, while QueryDcmDetail
 * builds its own query, adds an item-list filter and runs it through Repository.Database. Both add
 * the same operator and branch scoping after the user filters and before closing derived table T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Report service for the MDcmQueryDTO row shape: its overrides supply the SQL text, the
    /// matching parameters and the default sort column, and QueryDcmDetail runs a separate detail
    /// query itself.
    /// </summary>
    public class MDcmQueryAppService : BasePhoneReportAppService<MDcmQueryDTO>
    {
        /// <summary>
        /// Picks the query shape from querytype. 'rank_sum' returns net quantity and amount per
        /// item, and 'rank_item' returns only the distinct sheet numbers, aliased item_no, that
        /// match the filters. The builder opens an inner SELECT, appends the optional filters and
        /// branch scoping, then closes it as derived table T and adds the GROUP BY for the chosen
        /// shape. The returned text holds named placeholders whose values GetParams builds from the
        /// same conditions.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                               string currentOperId,
                                               string currentBranchNo,
                                               string currentBranchTradeType,
                                               bool isAreaLogin,
                                               string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")
            {
                // Each detail row is first rewritten through t_bd_item_combsplit. If a split row
                // exists for the item and its combined item has combine_sta '4', quantity is
                // divided and price multiplied by that row's item_qty, and item_no becomes
                // comb_item_no; otherwise ISNULL keeps the original values, using 1 as divisor and
                // multiplier. Example: 12 units at 2.00 with item_qty 6 become 2 units at 12.00
                // under the combined item, still 24.00 in total. The CASE columns then route 'DI'
                // rows into sum_* and 'DO' rows into ret_*, so the outer SUM(sum - ret) gives the
                // net.
                sb.Append(@"   SELECT  item_subno ,
                                    item_no ,
                                    item_name ,
                                    SUM(sum_number - ret_number) AS item_number ,
                                    SUM(sum_amount - ret_amount) AS item_amount
                            FROM    (SELECT Info.item_subno ,
                                            Detail.item_no ,
                                            Info.item_name ,
                                            CASE Mast.trans_no
                                              WHEN 'DI' THEN Detail.real_qty
                                              ELSE 0
                                            END AS sum_number ,
                                            CASE Mast.trans_no
                                              WHEN 'DI' THEN Detail.real_qty * Detail.valid_price
                                              ELSE 0
                                            END AS sum_amount ,
                                            CASE Mast.trans_no
                                              WHEN 'DO' THEN Detail.real_qty
                                              ELSE 0
                                            END AS ret_number ,
                                            CASE Mast.trans_no
                                              WHEN 'DO' THEN Detail.real_qty * Detail.valid_price
                                              ELSE 0
                                            END AS ret_amount
                                     FROM   t_im_sheet_master Mast WITH (NOLOCK)
                                     INNER JOIN (SELECT w.real_qty / ISNULL((SELECT TOP 1
                                                                                    t.item_qty
                                                                             FROM   t_bd_item_combsplit t WITH (NOLOCK)
                                                                             LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                             WHERE  t.item_no = w.item_no
                                                                                    AND i.combine_sta = '4'),1) AS real_qty ,
                                                        w.sheet_no ,
                                                        w.valid_price
                                                        * ISNULL((SELECT TOP 1
                                                                          t.item_qty
                                                                  FROM    t_bd_item_combsplit t WITH (NOLOCK)
                                                                  LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                  WHERE   t.item_no = w.item_no
                                                                          AND i.combine_sta = '4'),1) AS valid_price ,
                                                        ISNULL((SELECT TOP 1
                                                                        t.comb_item_no
                                                                FROM    t_bd_item_combsplit t WITH (NOLOCK)
                                                                LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                WHERE   t.item_no = w.item_no
                                                                        AND i.combine_sta = '4'),w.item_no) AS item_no
                                                 FROM   t_im_sheet_detail w WITH (NOLOCK)) Detail ON Mast.sheet_no = Detail.sheet_no
                                     INNER JOIN t_bd_item_info Info WITH (NOLOCK) ON Detail.item_no = Info.item_no
                                     WHERE  (Mast.trans_no = 'DI'
                                            OR Mast.trans_no = 'DO')
                                            AND Mast.approve_flag = '1' ");
                // Each date placeholder is appended only when its key has a non-blank value, the
                // same test GetParams uses before adding @beginDate or @endDate, so the text never
                // names a parameter that was not supplied.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND Mast.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND Mast.oper_date <= @endDate ");
                }
                // One @query value, which GetParams wraps in %, is matched against the sheet
                // number and four item columns; a hit on any one of them keeps the row.
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND (Mast.sheet_no like @query  or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }

                // GetParams passes 'ALL' unchanged, which makes the last term true so every branch
                // passes. Any other value gets a trailing %, so '01' keeps rows whose branch_no or
                // d_branch_no starts with '01'.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND (Mast.branch_no like @branch_no or Mast.d_branch_no like @branch_no or @branch_no='ALL' ) ");
                }

            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                // Uses the same per-row conversion and DI/DO split as rank_sum but aliases
                // Mast.sheet_no as item_no. The outer query selects only that column, so the
                // result is the list of sheet numbers that have at least one matching row.
                sb.Append(@"   SELECT  item_no
                                    FROM    (SELECT Info.item_subno ,
                                                    Mast.sheet_no AS item_no ,
                                                    Info.item_name AS item_name ,
                                                    CASE Mast.trans_no
                                                      WHEN 'DI' THEN Detail.real_qty
                                                      ELSE 0
                                                    END AS sum_number ,
                                                    CASE Mast.trans_no
                                                      WHEN 'DI' THEN Detail.real_qty * Detail.valid_price
                                                      ELSE 0
                                                    END AS sum_amount ,
                                                    CASE Mast.trans_no
                                                      WHEN 'DO' THEN Detail.real_qty
                                                      ELSE 0
                                                    END AS ret_number ,
                                                    CASE Mast.trans_no
                                                      WHEN 'DO' THEN Detail.real_qty * Detail.valid_price
                                                      ELSE 0
                                                    END AS ret_amount ,
                                                    Detail.valid_price AS item_price
                                             FROM   t_im_sheet_master Mast WITH (NOLOCK)
                                             INNER JOIN (SELECT w.real_qty / ISNULL((SELECT TOP 1
                                                                                            t.item_qty
                                                                                     FROM   t_bd_item_combsplit t WITH (NOLOCK)
                                                                                     LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                                     WHERE  t.item_no = w.item_no
                                                                                            AND i.combine_sta = '4'),1) AS real_qty ,
                                                                w.sheet_no ,
                                                                w.valid_price
                                                                * ISNULL((SELECT TOP 1
                                                                                  t.item_qty
                                                                          FROM    t_bd_item_combsplit t WITH (NOLOCK)
                                                                          LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                          WHERE   t.item_no = w.item_no
                                                                                  AND i.combine_sta = '4'),1) AS valid_price ,
                                                                ISNULL((SELECT TOP 1
                                                                                t.comb_item_no
                                                                        FROM    t_bd_item_combsplit t WITH (NOLOCK)
                                                                        LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                        WHERE   t.item_no = w.item_no
                                                                                AND i.combine_sta = '4'),w.item_no) AS item_no
                                                         FROM   t_im_sheet_detail w WITH (NOLOCK)) Detail ON Mast.sheet_no = Detail.sheet_no
                                             INNER JOIN t_bd_item_info Info WITH (NOLOCK) ON Detail.item_no = Info.item_no
                                             WHERE  (Mast.trans_no = 'DI'
                                                    OR Mast.trans_no = 'DO')
                                                    AND Mast.approve_flag = '1' ");
                // Same optional date, text and branch filters as the rank_sum shape; keep both in
                // step with GetParams.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND Mast.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }

                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sb.Append(@" AND (Mast.branch_no like @branch_no or Mast.d_branch_no like @branch_no or @branch_no='ALL' ) ");
                }

            }
            // Branch scoping comes after the user filters, so it is ANDed onto whatever was
            // appended above. The granted branch value is spliced into the SQL text rather than
            // bound as a parameter.
            string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' skips all scoping below and sees every row that passes the earlier
            // filters.
            if (currentOperId != "1001")
            {
                // For any login branch other than '0000', rows are limited by the first four
                // characters of Mast.branch_no.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        // When IsBranchHeader holds for the login branch, the allowed set is every
                        // branch whose branch_header equals the granted value, plus the granted
                        // branch itself if its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                        }
                        else
                        {
                            // Otherwise only rows whose first four branch_no characters equal the
                            // granted value are kept.
                            sb.Append(" AND left(Mast.branch_no,4)=" + grantBranchNo);
                        }
                    }
                    else
                    {
                        // With no granted branch, 1=2 makes the WHERE false, so the report returns
                        // no rows instead of widening to all branches.
                        sb.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        // Here the granted value sits inside IN(...), so it can hold a list of
                        // branch numbers.
                        sb.Append(" AND left(Mast.branch_no,4) IN(" + grantBranchNo + ")");
                        sb.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        // A new OperGrantService is created on each call just to read that flag
                        // for the current operator.
                        ESHOP5.Domain.Admin.Contract.IOperGrantService grantService = new ESHOP5.Domain.Admin.Implement.OperGrantService();
                        bool superGrant_flag = grantService.SuperGrant_flag(currentOperId);
                        if (!superGrant_flag)
                        {
                            // Without the flag, branches that have a branch_header other than
                            // '0000' or a trade_type of '1' are excluded; with it, no branch
                            // condition is added.
                            sb.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");

                        }
                    }
                    else
                    {
                        sb.Append(@" AND 1=2");
                    }
                }
            }

            // Closes the inner SELECT opened at the start as derived table T, so the outer SUM and
            // GROUP BY run over the filtered, converted rows.
            sb.Append(") T ");



            // rank_sum groups by item number, name and sub-number to total per item; rank_item
            // groups by item_no alone, which there holds the sheet number, giving one row per
            // sheet.
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")
            {
                sb.Append(@" GROUP BY	 item_no,item_name,item_subno ");
            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                sb.Append(@" GROUP BY	 item_no ");
            }
            var sql = sb.ToString();
            return sql;
        }
        /// <summary>
        /// Copies each top-level property of a JObject into a name-to-value dictionary, the form
        /// the query methods read their conditions from. A null object yields an empty dictionary,
        /// so every optional filter is skipped.
        /// </summary>
        public Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (null == data)
            {
                return dic;
            }

            foreach (var x in data.Properties())
            {
                dic.Add(x.Name, x.Value);
            }
            return dic;
        }
        /// <summary>
        /// 单品数量金额统计报表 明细
        /// </summary>
        public List<MDcmQueryDTO> QueryDcmDetail(
                                    Dictionary<string, JToken> conditions,
                                    string currentOperId,
                                    string currentBranchNo,
                                    bool isAreaLogin,
                                    string currentAreaNo)
        {
            // Same converted inner rows as GetSqlString, but it also carries Detail.valid_price as
            // item_price. item_no is again Mast.sheet_no, so each output row is one sheet at one
            // converted price.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"   SELECT  item_subno ,
                                        item_no ,
                                        item_name ,
                                        SUM(sum_number - ret_number) AS item_number ,
                                        SUM(sum_amount - ret_amount) AS item_amount ,
                                        item_price
                                FROM    (SELECT Info.item_subno ,
                                                Mast.sheet_no AS item_no ,
                                                Info.item_name AS item_name ,
                                                CASE Mast.trans_no
                                                  WHEN 'DI' THEN Detail.real_qty
                                                  ELSE 0
                                                END AS sum_number ,
                                                CASE Mast.trans_no
                                                  WHEN 'DI' THEN Detail.real_qty * Detail.valid_price
                                                  ELSE 0
                                                END AS sum_amount ,
                                                CASE Mast.trans_no
                                                  WHEN 'DO' THEN Detail.real_qty
                                                  ELSE 0
                                                END AS ret_number ,
                                                CASE Mast.trans_no
                                                  WHEN 'DO' THEN Detail.real_qty * Detail.valid_price
                                                  ELSE 0
                                                END AS ret_amount ,
                                                Detail.valid_price AS item_price
                                         FROM   t_im_sheet_master Mast WITH (NOLOCK)
                                         INNER JOIN (SELECT w.real_qty / ISNULL((SELECT TOP 1
                                                                                        t.item_qty
                                                                                 FROM   t_bd_item_combsplit t WITH (NOLOCK)
                                                                                 LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                                 WHERE  t.item_no = w.item_no
                                                                                        AND i.combine_sta = '4'),1) AS real_qty ,
                                                            w.sheet_no ,
                                                            w.valid_price
                                                            * ISNULL((SELECT TOP 1
                                                                              t.item_qty
                                                                      FROM    t_bd_item_combsplit t WITH (NOLOCK)
                                                                      LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                      WHERE   t.item_no = w.item_no
                                                                              AND i.combine_sta = '4'),1) AS valid_price ,
                                                            ISNULL((SELECT TOP 1
                                                                            t.comb_item_no
                                                                    FROM    t_bd_item_combsplit t WITH (NOLOCK)
                                                                    LEFT JOIN t_bd_item_info i WITH (NOLOCK) ON t.comb_item_no = i.item_no
                                                                    WHERE   t.item_no = w.item_no
                                                                            AND i.combine_sta = '4'),w.item_no) AS item_no
                                                     FROM   t_im_sheet_detail w WITH (NOLOCK)) Detail ON Mast.sheet_no = Detail.sheet_no
                                         INNER JOIN t_bd_item_info Info WITH (NOLOCK) ON Detail.item_no = Info.item_no
                                         WHERE  (Mast.trans_no = 'DI'
                                                OR Mast.trans_no = 'DO')
                                                AND Mast.approve_flag = '1' ");
            // Optional filters use the same keys and placeholders as GetSqlString, so GetParams
            // serves both methods.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND Mast.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND Mast.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND (Mast.branch_no like @branch_no or Mast.d_branch_no like @branch_no or @branch_no='ALL' ) ");
            }

            // Same operator and branch scoping as GetSqlString; a change in one should be mirrored
            // in the other.
            string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(Mast.branch_no,4)=" + grantBranchNo);
                        }
                    }
                    else
                    {
                        sb.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        sb.Append(" AND left(Mast.branch_no,4) IN(" + grantBranchNo + ")");
                        sb.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        ESHOP5.Domain.Admin.Contract.IOperGrantService grantService = new ESHOP5.Domain.Admin.Implement.OperGrantService();
                        bool superGrant_flag = grantService.SuperGrant_flag(currentOperId);
                        if (!superGrant_flag)
                        {
                            sb.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");

                        }
                    }
                    else
                    {
                        sb.Append(@" AND 1=2");
                    }
                }
            }

            sb.Append(") T ");

            // itemnos is a comma-separated list, and each entry gets its own numbered parameter
            // after spaces and single quotes are trimmed. Example: "A1, 'B2'" becomes @itemno0 =
            // A1 and @itemno1 = B2, giving item_no in (@itemno0,@itemno1).
            List<SqlParameter> itemNoParams = new List<SqlParameter>();
            if (conditions.ContainsKey("itemnos") && conditions["itemnos"].ToObject<string>().Trim() != "")
            {
                var itemNos = conditions["itemnos"].ToObject<string>();
                List<string> names = new List<string>();
                foreach (var itemNo in itemNos.Split(','))
                {
                    string name = "@itemno" + names.Count;
                    names.Add(name);
                    itemNoParams.Add(new SqlParameter(name, itemNo.Trim().Trim('\'')));
                }
                // This WHERE applies to derived table T, so it filters on the aliased item_no,
                // which holds the sheet number.
                sb.Append(@" where  item_no in (" + string.Join(",", names) + ")");
            }

            // item_price is part of the grouping, so rows that differ only in converted unit price
            // stay separate lines.
            sb.Append(@" GROUP BY	 item_no,item_name,item_price,item_subno ");

            // GetParams supplies the date, text and branch values from the same conditions, and
            // the item-list parameters are appended after them. Their @itemno prefix keeps the
            // names from clashing.
            List<SqlParameter> sqlParams = GetParams(conditions);
            sqlParams.AddRange(itemNoParams);

            // Runs the raw SQL through the repository's Database. Entity Framework maps result
            // columns to MDcmQueryDTO properties by name, and ToList executes the query.
            var queryResult = Repository.Database.SqlQuery<MDcmQueryDTO>(sb.ToString(), sqlParams.ToArray());
            List<MDcmQueryDTO> list = queryResult.ToList();

            return list;
        }

        /// <summary>
        /// Builds the SqlParameters for the placeholders that GetSqlString and QueryDcmDetail emit,
        /// using the same non-blank tests so every placeholder in the text gets a value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // beginDate is sent as the trimmed string, and SQL Server converts it when
                // comparing with oper_date.
                ps.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // endDate becomes an inclusive upper bound. A value at or after the current moment
                // is replaced by dt_now; a value with no time of day is widened to the end of that
                // day; any other value is used as given. If the token converts to null, the
                // fallback already in queryDate is sent.
                DateTime? dt_now = DateTime.Now;
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime? queryDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    //如果选择的是当前日期开始
                    if (DateTime.Compare(dt.Value, DateTime.Now) >= 0 && dt_now != null)
                    {
                        // dt_now was read before the comparison, so a future end date is capped at
                        // that moment.
                        queryDate = dt_now.Value;
                    }
                    else
                    {
                        //根据开始日期是否有没有时，分设置终止时间值 开始
                        if (dt.Value.TimeOfDay.Ticks <= 0)
                        {
                            // Example: a value at 00:00:00 becomes 23:59:59 the same day, so rows
                            // stamped at any time that day pass the <= test.
                            queryDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        else
                        {
                            queryDate = dt.Value;
                        }
                        //根据开始日期是否有没有时，分设置终止时间值 结束
                    }
                }
                // Typed as DateTime so SQL Server compares it to Mast.oper_date as a date rather
                // than as text.
                ps.Add(new SqlParameter("@endDate", queryDate) { SqlDbType=System.Data.SqlDbType.DateTime});
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides so LIKE finds the text anywhere in each searched
                // column.
                ps.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // 'ALL' is sent unchanged to satisfy the @branch_no='ALL' test; any other value
                // becomes a prefix pattern ending in %.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim().Equals("ALL") ? conditions["branch_no"].ToObject<string>().Trim() : conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return ps;
        }

        /// <summary>
        /// Supplies item_no as the default sort column, a column that both GetSqlString shapes
        /// return.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
    /// <summary>
    /// Row shape for the report queries: SQL column names must match these property names for
    /// mapping. item_number and item_amount hold net DI-minus-DO totals, item_price is filled only
    /// by QueryDcmDetail, and rank_item fills only item_no.
    /// </summary>
    public class MDcmQueryDTO : BasePhoneReportDTO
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
        /// 销售数量
        /// </summary>
        public decimal item_number { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal item_amount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal item_price { get; set; }
        /// <summary>
        /// Filled from t_bd_item_info.item_subno in the rank_sum and detail queries.
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 明细数据
        /// </summary>
        public List<MDcmQueryItemdata> item_data { get; set; }
    }

    /// <summary>
    /// Per-line figures with the same field names as MDcmQueryDTO, used as the element type of its
    /// item_data list.
    /// </summary>
    public class MDcmQueryItemdata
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
        /// 采购数量
        /// </summary>
        public decimal item_number { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal item_amount { get; set; }
        /// <summary>
        /// 收货价
        /// </summary>
        public decimal item_price { get; set; }
        /// <summary>
        /// Item sub-number, named as in MDcmQueryDTO so the two shapes line up.
        /// </summary>
        public string item_subno { get; set; }
    }
}
