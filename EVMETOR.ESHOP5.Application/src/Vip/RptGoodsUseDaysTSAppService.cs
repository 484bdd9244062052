/*
 * Builds the SQL for a report that lists, per member and store, the items a member will run out of
 * between today and a configured number of days ahead. The innermost query finds each card's
 * latest sale date per 4-character branch prefix. The middle query picks the sale flows on that
 * date, and the outer query sums quantities and projects a last-use date from each item's
 * used_days. GetSqlString fills two placeholders: {0} filters the latest-sale search and {1}
 * filters the finished rows. GetParams must add a parameter for every @name the SQL emits, so both
 * methods repeat the same condition checks.
 */
using System;
using System.Data.SqlClient;

using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One report row; sale_qty is the summed quantity of one item on the member's latest purchase
    /// date at one store.
    /// </summary>
    public class RptGoodsUseDaysTSDTO : BaseReportDTO
    {
        public string card_no { get; set; }

        public string vip_name { get; set; }

        public string mobile { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string oper_date { get; set; }

        public string branch_name { get; set; }

        public decimal? sale_qty { get; set; }

        /// <summary>
        /// Text in yyyy-mm-dd form (style 121 cut to 10 characters). It is computed as sale date
        /// plus quantity times the item's used_days; for example, 2 units of an item with used_days
        /// 15 give the sale date plus 30 days.
        /// </summary>
        public string lastUseDate { get; set; }
    }

    public class RptGoodsUseDaysTSAppService : BaseReportAppService<RptGoodsUseDaysTSDTO>
    {
        /// <summary>
        /// Supplies the card-type list used to scope members when they are managed by area.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptGoodsUseDaysTSAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inside {0} the aliases are a = sale flow, b = member info, bd = member's home
            // branch, and c = the branch matched by the first 4 characters of the sale branch.
            // Inside {1}, a is the aggregated row. Items whose used_days is null or 0 are dropped
            // by the item join, so they never appear.
            string strSql = @" 
SELECT  a.*
FROM    ( SELECT    d.card_no ,
                    dbo.fn_getName_Tel_Show('0',d.vip_name ) as vip_name,
                    dbo.fn_getName_Tel_Show('1',d.mobile ) as mobile,
                    a.item_no ,
                    c.item_name ,c.item_picture,
                    b.oper_date ,
                    e.branch_name ,
                    e.branch_no ,
                    SUM(a.sale_qnty) AS sale_qty ,
                    CONVERT(VARCHAR(10), DATEADD(dd,SUM(a.sale_qnty * c.used_days),b.oper_date), 121) AS lastUseDate
          FROM      t_rm_saleflow a
                    INNER JOIN ( SELECT DISTINCT
                                        a.flow_no ,
                                        a.card_id ,
                                        b.branch_no ,
                                        CONVERT(VARCHAR(10), a.oper_date, 121) AS oper_date
                                 FROM   t_rm_saleflow a
                                        INNER JOIN ( SELECT MAX(a.oper_date) AS oper_date ,
                                                            a.card_id ,
                                                            c.branch_no
                                                     FROM   t_rm_saleflow a
                                                            INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
															inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
                                                            INNER JOIN t_bd_branch_info c ON LEFT(a.branch_no,4) = c.branch_no
                                                     {0}
                                                     GROUP BY a.card_id ,c.branch_no
                                                   ) b ON a.oper_date = b.oper_date 
														  AND a.card_id = b.card_id
                                                          AND LEFT(a.branch_no,4) = b.branch_no
                               ) b ON a.flow_no = b.flow_no
                    INNER JOIN t_bd_item_info c ON a.item_no = c.item_no AND ISNULL(c.used_days, 0) > 0
                    INNER JOIN t_rm_vip_info d ON a.card_id = d.card_id
                    INNER JOIN t_bd_branch_info e ON b.branch_no = e.branch_no
					inner join t_bd_branch_info as bd on bd.branch_no = d.branch_no 
          GROUP BY  d.card_no ,
                    d.vip_name ,
                    d.mobile ,
                    a.item_no ,
                    c.item_name ,
                    c.item_picture ,
                    b.oper_date ,
                    e.branch_name ,
                    e.branch_no ,
                    b.oper_date
        ) a
        INNER JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{1}";

            StringBuilder strWhereBr = new StringBuilder();
            StringBuilder strWhere = new StringBuilder();

            // Only sales with sell_way A or C are considered when finding each card's latest sale.
            strWhereBr.Append(" AND a.sell_way IN ('A', 'C')");
            // Keeps rows whose lastUseDate is today or up to @tsDays days ahead; with tsDays 7, a
            // date 3 days out passes, while 8 days out or yesterday do not.
            strWhere.Append(" AND DATEDIFF(dd, GETDATE(), a.lastUseDate) >= 0");
            strWhere.Append(" AND DATEDIFF(dd, GETDATE(), a.lastUseDate) <= @tsDays");

            // GetParams appends %, so each LIKE is a prefix match; an oper_date value in yyyy-MM
            // form matches every day of that month.
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date LIKE @oper_date");
            }

            if (conditions.ContainsKey("lastUseDate") && !string.IsNullOrEmpty(conditions["lastUseDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.lastUseDate LIKE @lastUseDate");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters the 4-character sale-branch prefix inside the latest-sale search, so it
                // changes which purchase counts as latest, not just which rows show.
                strWhereBr.Append(" AND c.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.vip_name LIKE @vip_name");
            }

            // Operator 1001 gets no grant restrictions at all.
            if (currentOperId != "1001")
            {
                // Granted branches without the head branch; the text is pasted straight into SQL
                // IN lists and = comparisons, so it must already be SQL list text.
                string strBranchs = GetGrantBranch(currentOperId: currentOperId, currentBranchNo: currentBranchNo, isAreaLogin: isAreaLogin, currentAreaNo: currentAreaNo, isNeedHead: false);
                // When sale_flag is true, matching the member's sale_id replaces all card-type and
                // branch scoping of members.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strWhereBr.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty card-type list takes priority over branch scoping in both login
                    // cases below.
                    string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId: currentOperId, currentBranchNo: currentBranchNo, isAreaLogin: isAreaLogin, currentAreaNo: currentAreaNo);
                    // Head login via area: scope by card types, else by granted branches, else
                    // force an empty result with 1=2.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            strWhereBr.Append(" and b.card_type in (" + cardTypes + ") ");
                        }
                        else if (!string.IsNullOrEmpty(strBranchs))
                        {
                            strWhereBr.Append(" AND left(b.branch_no,4) IN(" + strBranchs + ")");
                        }
                        else
                        {
                            strWhereBr.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            strWhereBr.Append(" and b.card_type in (" + cardTypes + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read without a ContainsKey check, so it must be present
                            // on this path or the indexer throws. With trade type 1, strBranchs is
                            // compared as a single value, matching stores headed by it or itself
                            // with trade_type 1. IsVipOnly "0" also admits members whose home
                            // branch has isviponly '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                strWhereBr.Append(" AND ( bd.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchs + " or (trade_type = '1' and branch_no =" + strBranchs + ") ) )");
                            }
                            else
                            {
                                strWhereBr.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchs + " or (trade_type = '1' and branch_no =" + strBranchs + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" admits only members of branches
                            // with isviponly '0'; otherwise members must be from isviponly
                            // branches inside the granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                strWhereBr.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                strWhereBr.Append(" AND bd.isviponly='1'");
                                strWhereBr.Append(" AND b.branch_no IN(" + strBranchs + ")");
                            }
                        }
                    }
                }

                // Equivalent to non-head login or area login. It restricts the final rows by the
                // branch where the sale happened, on top of the member scoping above.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Applies when the vip_otherbranch_qty setting is "0" (also its default) or
                    // IsVipOnly is "1"; IsVipOnly must exist here too.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(strBranchs))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchs + " or (trade_type = '1' and branch_no =" + strBranchs + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + strBranchs + ")");
                            }
                        }
                        else
                        {
                            // No granted branches means no rows.
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Both builders always hold text, because the sell_way and date conditions are
            // appended unconditionally, so both placeholders always receive a WHERE 1=1 clause.
            string strWhereBrSql = strWhereBr.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhereBr.ToString()) : "";
            string strWhereSql = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            // Order matters: the first argument lands in the innermost subquery and the second
            // after the outer join.
            string sql = string.Format(strSql, strWhereBrSql, strWhereSql);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Total row expression over the report's sale_qty column.
            return "SUM(sale_qty) AS sale_qty";
        }

        protected override string GetDefaultSort()
        {
            return "card_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>() { };

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("lastUseDate") && !string.IsNullOrEmpty(conditions["lastUseDate"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@lastUseDate", conditions["lastUseDate"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key becomes an empty string, which then matches only members
                // whose sale_id equals it.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                sqlParamList.Add(new SqlParameter("@sale_id", saleId));
            }

            // The vip_usedays_tsdays setting defaults to "0", which limits the report to items
            // whose last-use date is today.
            string tsDays = SysSettingSrv.GetSystemValByVarId("vip_usedays_tsdays", "0");
            sqlParamList.Add(new SqlParameter("@tsDays", tsDays));

            return sqlParamList;
        }
    }
}
