/*
 * Builds a per-card report of stored-value card spending. The SQL joins member info, stored-value
 * transaction rows and branch info, and nets each card's consumption against its refunds. Rows are
 * narrowed by the request's filters and by the current operator's scope. GetSqlString and
 * GetParams read the same conditions dictionary and must stay paired: every @name placeholder the
 * first appends is added as a SqlParameter by the second under the same test.
 * RptSaveComsumPaySumDTO carries one result row, with properties named after the query's column
 * aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumPaySumAppService : BaseReportAppService<RptSaveComsumPaySumDTO>
    {
        /// <summary>
        /// Area-based member-management lookup, created in the constructor and read only in
        /// GetSqlString to get the card types a non-"1001" operator may see.
        /// </summary>
        IVipSettingService _sysVipSet;
        public RptSaveComsumPaySumAppService() : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the full report SQL: a fixed SELECT/GROUP BY template whose {0} slot receives a
        /// WHERE clause. That clause is built from the join predicates, the optional filters and
        /// access scoping. A condition counts only when its key is present and its value is
        /// non-blank after trimming, so a value of spaces adds nothing.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // cons_amt nets each card's rows: the consumption and write-off deduction descriptions
            // add consum_amt, any other description subtracts it, and NULL amounts count as zero.
            // With the WHERE limiting rows to four descriptions, a card with 100 consumed and 30
            // refunded yields 70. The tables are comma-joined, so their join predicates live in
            // the WHERE. vip_name and branch_no are grouped because the selected function calls
            // use them.
            string sqlSelect = @"SELECT a.card_id, a.card_no, dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name, a.card_type,
( dbo.fn_get_card_type_name(a.card_type) ) AS type_name,
SUM(CASE b.oper_des
    WHEN '储值卡消费' THEN ISNULL(b.consum_amt, 0)
    WHEN '储值卡核销-金额扣减' THEN ISNULL(b.consum_amt, 0)
    ELSE -1 * ISNULL(b.consum_amt, 0)
END) AS cons_amt,
dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no 
FROM    t_rm_vip_info a ,
        t_rm_vip_savelist b,
		t_bd_branch_info bd 
{0}
GROUP BY a.card_id ,
        a.card_no ,
        a.card_type ,
        a.vip_name,
        a.branch_no
";

            StringBuilder sqlWhere = new StringBuilder();
            // These two predicates are the joins for the comma-separated FROM list; dropping
            // either turns the query into a cross product. Because they are appended
            // unconditionally, sqlWhere is never empty.
            sqlWhere.Append(" AND a.card_id = b.card_id");
            sqlWhere.Append(" AND a.branch_no = bd.branch_no");
            // Limits rows to the two spending descriptions and the two refund descriptions. Any
            // description added here falls into the subtracting ELSE branch of cons_amt unless the
            // CASE also lists it.
            sqlWhere.Append(" AND ( b.oper_des = '储值卡消费' OR b.oper_des = '储值卡金额返还' OR b.oper_des = '储值卡核销-金额返还' OR b.oper_des = '储值卡核销-金额扣减')");

            // Each optional filter only appends a placeholder, and GetParams supplies its value
            // under the identical presence-and-non-blank test. Changing a test here needs the same
            // change there, or the query references a parameter that was never added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.ope_date <= @endDate ");
            }

            // LIKE filters get a trailing % from GetParams, making them prefix matches: card_id
            // "ab" matches "ab", "ab1" and "abX".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.branch_no LIKE @fakabranch_no");
            }

            // mobile and referrer_no use = and receive the trimmed value without a wildcard, so
            // they match exactly.
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.mobile = @mobile");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.sale_id LIKE @sale_man");
            }

            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.referrer_id = @referrer_no");
            }

            string grantBranch, vipTypes;
            // Operator "1001" bypasses this whole block and sees every row that passes the filters
            // above. Every other operator gets a grantBranch list and the scoping rules below.
            if (currentOperId != "1001")
            {
                grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // With sale_flag true, the card-type and issuing-branch rules are skipped and only
                // cards whose sale_id equals @cur_sale_id remain. GetParams fills that value from
                // the sale_id condition, or an empty string if it is absent.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sqlWhere.Append(" and( a.sale_id = @cur_sale_id ) ");
                }
                else
                {
                    // vipTypes is spliced into IN (...) as-is, so it must already be a SQL value
                    // list. When it is non-empty, it takes precedence over the branch checks in
                    // both login cases below.
                    vipTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For an area login at branch "0000", card types win; failing that, members
                    // issued by a granted branch are kept; failing that, AND 1=2 returns no rows
                    // rather than all of them. A non-area login at "0000" gets no member scoping
                    // here.
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            sqlWhere.Append(" and a.card_type in (" + vipTypes + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            sqlWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            sqlWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            sqlWhere.Append(" and a.card_type in (" + vipTypes + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // For trade type "1", the allowed issuing branches are those whose
                            // branch_header equals grantBranch, plus grantBranch itself when it is
                            // trade type '1'. The bare = comparisons expect grantBranch to hold a
                            // single value. IsVipOnly "0" also admits members of branches with
                            // isviponly '0'. IsVipOnly must be present on this path, because the
                            // dictionary indexer throws KeyNotFoundException otherwise.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                //只能查看本门店会员及寄存门店会员
                                sqlWhere.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else
                            {
                                //不允许查看其他门店
                                sqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" keeps members of branches with
                            // isviponly '0'. Any other value keeps only members of isviponly '1'
                            // branches that are also in grantBranch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                //只能查看本门店会员及寄存门店会员
                                sqlWhere.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                sqlWhere.Append(" AND bd.isviponly='1'");
                                //不允许查看其他门店
                                sqlWhere.Append(" AND a.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }

                // This second filter restricts the transaction branch b.branch_no rather than the
                // issuing branch, and it runs whether or not sale_flag is set. It is skipped only
                // for a non-area login at "0000".
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin == true))
                {
                    //会员数据共享 0-共享 1-不共享
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                //如果是批发中心门店，可查询所有下级门店会员
                                sqlWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sqlWhere.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            // No granted branches means no visible transactions, so this predicate
                            // forces an empty result.
                            sqlWhere.Append(" AND 1=2");
                        }
                    }
                }
            }


            // The empty alternative is never taken because the join predicates are always present.
            // 1=1 lets every appended fragment begin with AND.
            string whereSql = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            string strSql = string.Format(sqlSelect, whereSql);
            return strSql;
        }

        /// <summary>
        /// Names the cons_amt alias from the SELECT, so renaming that alias requires changing this
        /// expression too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(cons_amt) AS cons_amt";
        }

        /// <summary>
        /// Builds parameters in step with GetSqlString; only the names tie them to placeholders, so
        /// list order is free. When time is given, it replaces the end bound for end dates of today
        /// or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // beginDate is bound unchanged with its time of day, so a date-only value starts
                // the range at midnight.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                System.DateTime? tempbeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    tempbeginDate = beginDate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", tempbeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                System.DateTime? tempendDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // End dates on or after today's date use the supplied time when it is not
                    // null. Earlier end dates, and today's date when time is null, are stretched
                    // to the day's last second: a midnight end date of day D becomes D 23:59:59,
                    // so the <= comparison includes the whole day.
                    if(DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        tempendDate = (DateTime)time;
                    }
                    else
                    {
                        tempendDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", tempendDate));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % forms the prefix pattern for each LIKE placeholder.
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // An absent sale_id yields an empty string, which matches only cards whose sale_id
                // is empty.
                parms.Add(new SqlParameter("@cur_sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            // Orders by the summed net amount, largest first.
            return "cons_amt desc";
        }
    }

    public class RptSaveComsumPaySumDTO : BaseReportDTO
    {
        public string card_no
        {
            get;
            set;
        }

        public string vip_name
        {
            get;
            set;
        }

        public decimal? cons_amt
        {
            get;
            set;
        }

        public string type_name
        {
            get;
            set;
        }

        public string card_id
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the issuing branch's name from fn_get_branch_name, not a branch number.
        /// </summary>
        public string fakabranch_no
        {
            get;
            set;
        }
    }
}
