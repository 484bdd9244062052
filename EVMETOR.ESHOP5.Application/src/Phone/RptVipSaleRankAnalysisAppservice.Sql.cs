/*
 * Builds the SQL for a phone report that ranks VIP-card sales within a date range, grouped by
 * two-character brand prefix, two-character class prefix or item. GetSqlString picks one of three
 * query templates from the rank_type condition. It then fills every {0} slot with one filter
 * string, built from the optional branch condition, the branch data-permission rules and the brand
 * or class permission rules. GetParams rejects a missing rank_type and supplies @beginDate,
 * @endDate and @branch_no from the conditions, clamping the end date to the current time. Each row
 * carries net quantity, net money and its share of the filtered total money, sorted by money,
 * highest first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// VIP销售排行分析
    /// </summary>
    public partial class RptVipSaleRankAnalysisAppservice : BasePhoneReportAppService<RptVipSaleRankAnalysisDTO>
    {

        #region override

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql

            string sqlString = "";

            StringBuilder sqlWhere = new StringBuilder();

            sqlString = "";
            // An unknown or missing rank_type leaves sqlString empty, and string.Format then
            // returns an empty query. GetParams throws only when rank_type is missing or blank,
            // not when it is unknown.
            if (conditions.ContainsKey("rank_type") && !string.IsNullOrEmpty(conditions["rank_type"].ToObject<string>().Trim()))
            {
                string rankType = conditions["rank_type"].ToObject<string>().Trim();
                if (rankType == "rank_brand")
                {
                    // Rows with sell_way 'B' count negative for both quantity and money; rows with
                    // 'C' add quantity but no money. Derived table e sums money under the same
                    // dates and filters and joins on 1=1, so every group divides by the same
                    // total. For example, a brand with 300 out of 1200 gets sale_per 0.25, and a
                    // total of 0 gives 0. Only flow rows whose card_id matches a VIP record, and
                    // whose VIP's branch exists in branch info, are counted.
                    sqlString = " SELECT  left(b.item_brand,2) ,\r\n                                            dbo.fn_get_brand_name(left(b.item_brand,2)) AS code_name ,        \r\n                                            sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,\r\n                                            sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),\r\n                                            sale_per = (case e.allsale_money when 0 then 0 else \r\n\t\t\t                                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)/e.allsale_money end)\r\n                                    FROM    t_rm_saleflow a \r\n                                            inner join t_bd_item_info b on a.item_no = b.item_no\r\n                                            inner join t_rm_vip_info d on a.card_id = d.card_id \r\n\t\t                                    inner join t_bd_branch_info bd on  d.branch_no = bd.branch_no \r\n\t\t                                    left outer join \r\n                                            (\r\n                                                SELECT  allsale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)\r\n                                                FROM    t_rm_saleflow a \r\n                                                        inner join t_bd_item_info b on a.item_no = b.item_no\r\n                                                        inner join t_rm_vip_info d on a.card_id = d.card_id\r\n                                                        inner join t_bd_branch_info bd on d.branch_no = bd.branch_no  \r\n                                                WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  \r\n                                            ) e on 1=1\r\n                                        WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  \r\n                                    GROUP BY left(b.item_brand,2),e.allsale_money \r\n                                    order by sale_money desc ";
                }
                else if (rankType == "rank_cls")
                {
                    // Same query as the brand ranking, but grouped on the first two characters of
                    // item_clsno and named with dbo.fn_get_cls_name.
                    sqlString = " SELECT  left(b.item_clsno,2) ,\r\n                                            dbo.fn_get_cls_name(left(b.item_clsno,2)) AS code_name ,        \r\n                                            sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,\r\n                                            sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),\r\n                                            sale_per = (case e.allsale_money when 0 then 0 else \r\n\t\t\t                                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)/e.allsale_money end)\r\n                                    FROM    t_rm_saleflow a \r\n                                            inner join t_bd_item_info b on a.item_no = b.item_no\r\n                                            inner join t_rm_vip_info d on a.card_id = d.card_id \r\n\t\t                                    inner join t_bd_branch_info bd on  d.branch_no = bd.branch_no \r\n\t\t                                    left outer join \r\n                                            (\r\n                                                SELECT  allsale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)\r\n                                                FROM    t_rm_saleflow a \r\n                                                        inner join t_bd_item_info b on a.item_no = b.item_no\r\n                                                        inner join t_rm_vip_info d on a.card_id = d.card_id\r\n                                                        inner join t_bd_branch_info bd on d.branch_no = bd.branch_no  \r\n                                                WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  \r\n                                            ) e on 1=1\r\n                                        WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  \r\n                                    GROUP BY left(b.item_clsno,2),e.allsale_money \r\n                                    order by sale_money desc ";
                }
                else if (rankType == "rank_item")
                {
                    // Same query again, grouped per item_no. The ORDER BY sits inside the
                    // template, so rows come back ranked by net money.
                    sqlString = " SELECT b.item_no ,\r\n                                            dbo.fn_get_item_name(b.item_no) AS code_name ,        \r\n                                            sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,\r\n                                            sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),\r\n                                            sale_per = (case e.allsale_money when 0 then 0 else \r\n\t\t\t                                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)/e.allsale_money end)\r\n                                    FROM    t_rm_saleflow a \r\n                                            inner join t_bd_item_info b on a.item_no = b.item_no\r\n                                            inner join t_rm_vip_info d on a.card_id = d.card_id \r\n\t\t                                    inner join t_bd_branch_info bd on  d.branch_no = bd.branch_no \r\n\t\t                                    left outer join \r\n                                            (\r\n                                                SELECT  allsale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)\r\n                                                FROM    t_rm_saleflow a \r\n                                                        inner join t_bd_item_info b on a.item_no = b.item_no\r\n                                                        inner join t_rm_vip_info d on a.card_id = d.card_id\r\n                                                        inner join t_bd_branch_info bd on d.branch_no = bd.branch_no  \r\n                                                WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  \r\n                                            ) e on 1=1\r\n                                        WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  \r\n                                    GROUP BY b.item_no,e.allsale_money \r\n                                    order by sale_money desc ";
                }
            }
            #region 查询条件,根据查询条件来设定

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A prefix match on the sale flow's branch: GetParams appends % to the trimmed
                // value, so '01' matches both 0101 and 0102.
                sqlWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }
            #endregion

            #region 数据权限
            // The permission filters test the sale flow's branch (a.branch_no), not the VIP's home
            // branch. branchList is pasted in as SQL text, so it must already be quoted. An empty
            // list adds AND 1=2.
            string branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//权限范围

            // Operator "1001" sees every branch. The three cases below cover a store login, an
            // area login at headquarters and a plain headquarters login.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        //如果是门店转配中心:加上--门店转配中心的情况
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A heading branch includes the branches it heads, plus itself when
                            // its trade_type is '1'.
                            sqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") )");
                        }
                        else
                        {
                            sqlWhere.Append(" AND left(a.branch_no,4)=" + branchList);
                        }
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        sqlWhere.Append(" AND left(a.branch_no,4) IN(" + branchList + ")");
                        // Area logins lose branches with trade_type '1' even when those branches
                        // are granted.
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // Plain headquarters logins exclude branches headed by anything but '0000'
                        // and branches with trade_type '1'.
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 品牌大类权限判断

            DataRightType dataRightRype;
            string branchGrant;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // Brand and class rights filter the item (b). The total in e gets the same filter, so
            // each share is a share of the visible sales only.
            bool check = CheckDataGrant(currentOperId, out dataRightRype, out branchGrant);

            if (usePriceDataAuth)
            {
                if (check)
                {
                    if (dataRightRype == DataRightType.Brand)
                    {
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level == "1")
                        {
                            // With brand_one_level_6bit set to "1", the full item_brand must
                            // appear in the grant list.
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", branchGrant);
                        }
                        else
                        {
                            // Otherwise a grant of either '03' or '0' admits item_brand '0312'.
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", branchGrant);
                        }
                    }
                    else if (dataRightRype == DataRightType.Cls)
                    {
                        // Class grants use the same prefix rule on item_clsno.
                        sqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", branchGrant);
                    }
                }
                else
                {
                    // Authorization is on but the grant check failed, so no rows come back.
                    sqlWhere.Append(" AND 1=2");
                }
            }
            #endregion
            // Every {0} in the template, in the outer WHERE and inside e, gets the same filter
            // text, which keeps each share relative to the filtered total.
            sqlString = string.Format(sqlString, sqlWhere.ToString());
            #endregion

            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once at entry and used as the clamp for end dates at or after the current
            // time.
            DateTime? end_tmpt = DateTime.Now;//系统时间
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (!conditions.ContainsKey("rank_type") || string.IsNullOrEmpty(conditions["rank_type"].ToObject<string>().Trim()))
            {
                throw new Exception("请选择要查询的目标类型！");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to the earliest date set
                // below, which leaves the start open.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateForThisAppService = new DateTime(1900, 1, 1, 0, 0, 0); //t_...oper_date的默认值
                if (beginDate != null)
                {
                    beginDateForThisAppService = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDateForThisAppService)
                {
                    SqlDbType = SqlDbType.DateTime
                });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // When the value converts to null, the end stays at this far-future default.
                DateTime endDateForThisAppService = new DateTime(9999, 1, 1, 0, 0, 0); //t_...oper_date的默认值
                if (endDate != null)
                {
                    // 结束时间限制为小于等于当前时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && end_tmpt != null)
                    {
                        // An end date at or after the current moment is replaced by the time
                        // captured at entry.
                        endDateForThisAppService = end_tmpt.Value;
                    }
                    else
                    {
                        // An end date with a time part is used as given. A bare date is pushed to
                        // 23:59:59 of that day so the whole day counts. For example, an end date
                        // of today at midnight is earlier than now, so it becomes 23:59:59 today.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endDateForThisAppService = endDate.Value;
                        }
                        else
                        {
                            endDateForThisAppService = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDateForThisAppService)
                {
                    SqlDbType = SqlDbType.DateTime
                });
            }
            if (conditions.ContainsKey("branch_no")
               && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % suffix turns the LIKE against LEFT(a.branch_no,4) into a prefix match. The
                // parameter is a VarChar of size 8.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%")
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 8
                });
            }
            return sqlParams;
        }

        #endregion
    }
}
