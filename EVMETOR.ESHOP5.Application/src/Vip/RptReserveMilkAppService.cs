/*
 * Builds the reserve-milk plan report from t_rm_vip_reserve_milk_plan, joined with its item,
 * member card and branch, with plan_state turned into a text label and totals of price and
 * quantities. GetSqlString writes a placeholder for each filled search field, and GetParams adds
 * the matching parameter under the same test, so the two must change together. Branch and
 * card-type limits come from GetGrantBranch and from the vip setting service created in the
 * constructor, and they are written straight into the SQL text. The column aliases match
 * RptReserveMilkDTO, and the sum and sort expressions refer to those aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptReserveMilkAppService : BaseReportAppService<RptReserveMilkDTO>
    {
        /// <summary>
        /// Created once per service instance. Only GetSqlString reads it, to get the card types the
        /// current operator is limited to.
        /// </summary>
        IVipSettingService _sysVipSet;
        public RptReserveMilkAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} takes the whole WHERE clause, including the WHERE keyword, so the statement
            // stays valid when no filter applies. PlanState maps 0 and 1 to two labels and every
            // other value, NULL included, to a third.
            var sql = @"SELECT a.id as Id, a.card_id AS VipCardId,c.card_no AS VipCardNo,c.vip_name AS VipName,a.item_no AS ItemNo,b.item_name AS ItemName,b.item_picture,
                                       a.unit_price AS UnitPrice,a.total_price AS TotalPrice,a.item_quantity AS ItemQuantity,a.left_quantity AS LeftQuantity,
                                       a.used_quantity AS UsedQuantity,a.begin_date AS BeginDate,a.end_date AS EndDate,
                        ( case  a.plan_state  when 0 then '正常' when  1 then '暂停' else '退订' end ) AS PlanState
                                       FROM t_rm_vip_reserve_milk_plan a
                                       LEFT JOIN dbo.t_bd_item_info b ON a.item_no=b.item_no
                                       LEFT JOIN dbo.t_rm_vip_info c ON a.card_id=c.card_id 
  LEFT JOIN dbo.t_bd_branch_info d on d.branch_no=a.branch_no {0}
                                       ";

            var strWhereSql = new StringBuilder();
            // Each filled condition appends one AND clause. A key that is absent, or whose trimmed
            // string is empty, adds nothing.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.begin_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.end_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // These LIKE filters act as prefix matches because GetParams appends % to each
                // value, so a card_id of 12 also matches 123. plan_state is matched the same way.
                strWhereSql.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("plan_state") && !string.IsNullOrEmpty(conditions["plan_state"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.plan_state LIKE @plan_state");
            }
            // The caller's own branch is written into the SQL as a literal, in addition to the
            // granted-branch rules below. A blank branch or 0000 adds no such limit.
            if (!string.IsNullOrWhiteSpace(currentBranchNo) && currentBranchNo != "0000")
            {
                strWhereSql.Append(" AND a.branch_no='" + currentBranchNo + "'");
            }

            string strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


            string defaultvip;
            // Operator 1001 skips every limit below. For a 0000 branch under area login, rows are
            // limited first to the configured card types when any are set. Without those, they are
            // limited to the first four characters of the granted branches, and with neither the
            // filter is 1=2, which returns no rows.
            if (currentOperId != "1001")
            {
                defaultvip = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if ((currentBranchNo == "0000") && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(defaultvip))
                    {
                        strWhereSql.Append(" and c.card_type in (" + defaultvip + ") ");
                    }
                    else if (!string.IsNullOrEmpty(strBranch))
                    {
                        strWhereSql.Append(" AND left(a.branch_no,4) IN(" + strBranch + ")");
                    }
                    else
                    {
                        strWhereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // A non-0000 branch is limited to the configured card types when any are set.
                    // Otherwise IsVipOnly 0 keeps stores flagged isviponly 0, and any other value
                    // keeps stores flagged 1 that are also in the granted branch list. Branch 0000
                    // without area login gets no limit here.
                    if (!string.IsNullOrEmpty(defaultvip))
                    {
                        strWhereSql.Append(" and c.card_type in (" + defaultvip + ") ");
                    }
                    else
                    {
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            strWhereSql.Append(" AND d.isviponly='0'");
                        }
                        else
                        {
                            strWhereSql.Append(" AND d.isviponly='1'");
                            strWhereSql.Append(" AND a.branch_no IN(" + strBranch + ")");
                        }
                    }
                }
            }
            // WHERE is added only if some clause was built. 1=1 lets every clause start with AND.
            var strWhere = strWhereSql.Length > 0 ? String.Format(" WHERE 1=1 {0}", strWhereSql.ToString()) : "";
            string sqlstr = string.Format(sql, strWhere);
            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(TotalPrice) AS TotalPrice,SUM(ItemQuantity) AS ItemQuantity,
                     SUM(LeftQuantity) AS LeftQuantity,SUM(UsedQuantity) AS UsedQuantity";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The 1900-01-01 fallback is sent only if the conversion returns null, so the
                // placeholder always has a value.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateTime = (DateTime)beginDate;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // The end date is passed as parsed. It does not get the end-of-day extension the
                // other reports in this document apply, and the time argument is not used.
                var endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    endDateTime = (DateTime)endDate;
                }
                parameters.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns these into prefix matches, so branch 01 matches 0101 and
                // 0102.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_state") && !string.IsNullOrEmpty(conditions["plan_state"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@plan_state", conditions["plan_state"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Refers to the BeginDate alias and puts the newest plans first.
            return "BeginDate desc";
        }
    }
}
