/*
 * Produces the query pieces for a report of stored-value card entries from t_rm_vip_savelist,
 * joined to the card's member data, with a signed amount for each entry. GetSqlString writes all
 * of its filter text itself. It adds fixed join and type conditions, then one condition for each
 * filled-in search field. For operators other than "1001" it adds grant rules on card type, on the
 * card's own branch and on the branch where the entry was made. GetParams must create every @name
 * that GetSqlString writes, under the same checks, because SQL Server rejects an undeclared
 * variable. The total sums the signed cons_amt.
 */
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumPayDetailAppService : BaseReportAppService<RptSaveComsumPayDetailDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptSaveComsumPayDetailAppService()
        {
            _sysVipSet = new VipSettingService();

        }
        protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId, String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
        {
            // cons_amt is signed by oper_des. '储值卡消费' and '储值卡核销-金额扣减' keep consum_amt, every
            // other type is negated, and a NULL amount counts as 0; for example, a consum_amt of
            // 50 under '储值卡金额返还' reports -50. The three tables are comma-joined, so their join
            // conditions come from the WHERE text built below.
            String sql = @"SELECT a.card_id, a.card_no, dbo.fn_getName_Tel_Show('0',a.vip_name ) as vip_name, a.card_type,
b.flow_no, b.oper_id, b.ope_date AS oper_date, b.oper_des AS memo, b.remain_amt,
LEFT(b.branch_no, 4) AS branch_no ,
dbo.fn_get_branch_name(LEFT(b.branch_no, 4)) AS branch_name,
dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no,
dbo.fn_get_card_type_name(a.card_type) AS type_name,
( CASE b.oper_des
    WHEN '储值卡消费' THEN ISNULL(b.consum_amt, 0)
    WHEN '储值卡核销-金额扣减' THEN ISNULL(b.consum_amt, 0)
    ELSE -1 * ISNULL(b.consum_amt, 0)
END ) AS cons_amt
FROM    t_rm_vip_info a ,
        t_rm_vip_savelist b,
		t_bd_branch_info bd 
{0}";
            // The first three appends join the card (a) to its entries (b) and to the card's own
            // branch (bd), and limit rows to four oper_des values. Without them the FROM list
            // would produce a cross product.
            StringBuilder query = new StringBuilder();
            query.Append(" AND a.card_id = b.card_id");
            query.Append(" AND a.branch_no = bd.branch_no");
            query.Append(" AND ( b.oper_des = '储值卡消费' OR b.oper_des = '储值卡金额返还' OR b.oper_des = '储值卡核销-金额返还' OR b.oper_des = '储值卡核销-金额扣减')");
            // Each search field adds a condition only when its value is present and not blank, the
            // same test GetParams uses. LIKE fields get a trailing "%" there, so card_id "12"
            // matches cards starting with 12; mobile and referrer_no match exactly.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                query.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                query.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<String>().Trim()))
            {
                query.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // branch_no filters the branch of the entry (b), while fakabranch_no filters the
                // card's branch (a).
                query.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !String.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("referrer_no") && !String.IsNullOrEmpty(conditions["referrer_no"].ToObject<String>().Trim()))
            {
                query.Append(" AND a.referrer_id = @referrer_no");
            }
           
            // For operators other than "1001", the first block limits which cards are visible and
            // the second block limits the branches where entries were made.
            if (currentOperId != "1001")
            {
                // The string from GetGrantBranch goes into the SQL text itself, both inside
                // IN(...) and after '=' in the branch_header subqueries.
                String branchlist = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only cards whose sale_id equals @sale_id are shown, and the
                // card-type and branch rules of the else path are skipped. The entry-branch rule
                // below still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<Boolean>())
                {
                    query.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    String vipmanagestr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, a non-empty area card-type list restricts
                    // by card type. Otherwise the first four characters of the card's branch must
                    // be in the granted list, and an empty list yields no rows. Branch "0000"
                    // without area login gets no card restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!String.IsNullOrEmpty(vipmanagestr))
                        {
                            query.Append(" and a.card_type in (" + vipmanagestr + ") ");
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(branchlist))
                            {
                                query.Append(" AND left(a.branch_no,4) IN(" + branchlist + ")");
                            }
                            else
                            {
                                query.Append(" AND 1=2");
                            }
                        }
                    }

                    // For any other branch, a non-empty area card-type list takes precedence.
                    // Otherwise the rule depends on the branch trade type and on IsVipOnly, which
                    // must be present in conditions on this path because it is read without a key
                    // check.
                    if (currentBranchNo != "0000")
                    {
                        if (!String.IsNullOrEmpty(vipmanagestr))
                        {
                            query.Append(" and a.card_type in (" + vipmanagestr + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                //无配置数据权限  总部登录本店/加盟店
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    // With IsVipOnly "0", cards from branches flagged isviponly
                                    // '0' are visible, along with cards from branches under the
                                    // granted header or from the granted trade-type '1' branch.
                                    // Any other IsVipOnly value keeps only the second set.
                                    query.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchlist + " or (trade_type = '1' and branch_no =" + branchlist + ") ) )");
                                }
                                else
                                {
                                    query.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchlist + " or (trade_type = '1' and branch_no =" + branchlist + ") )");
                                }
                            }
                            else
                            {
                                //无配置数据权限  门店登录
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    // With IsVipOnly "0", cards from any branch flagged isviponly
                                    // '0' are visible. Otherwise the card's branch must be flagged
                                    // '1', and its full a.branch_no, not the first four
                                    // characters, must be in the granted list.
                                    query.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {

                                    query.Append(" AND bd.isviponly='1'");
                                    query.Append(" AND a.branch_no IN(" + branchlist + ")");

                                }
                            }
                        }
                    }
                }


                // This rule applies to every branch other than "0000", and to "0000" with area
                // login, even when sale_flag is set. It is used when vip_otherbranch_qty is "0" or
                // IsVipOnly is "1". Then the first four characters of b.branch_no must be in the
                // granted branches, expanded through branch_header for trade type '1'. An empty
                // grant list gives no rows.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    //配置机构权限  总部登录本店/加盟店
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1")//0-所有机构会员共用(单机构权限组使用结果)
                    {
                        if (!String.IsNullOrEmpty(branchlist))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                //无配置数据权限  总部登录本店/加盟店
                                query.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchlist + " or (trade_type = '1' and branch_no =" + branchlist + ") )");
                            }
                            else
                            {
                                query.Append(" AND left(b.branch_no,4) IN(" + branchlist + ")");
                            }
                        }
                        else
                        {
                            query.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The join conditions are always appended, so query is never empty here and the WHERE
            // clause is always produced. Its "1=1" start lets every appended piece begin with "
            // AND ".
            String condition = query.Length > 0 ? string.Format(" WHERE 1=1 {0}", query.ToString()) : "";
            // String.Format fills {0}; any literal brace added to the template above must be
            // doubled.
            String sqlStr = String.Format(sql, condition);
            return sqlStr;
            }



        /// <summary>
        /// Negated rows reduce the total: 50 under '储值卡消费' plus 20 under '储值卡金额返还' gives 30.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(cons_amt) AS cons_amt ";
        }
        /// <summary>
        /// Creates parameters for the conditions GetSqlString writes, under the same presence
        /// checks. beginDate falls back to the far past when conversion yields no value. The end
        /// date becomes that day's 23:59:59, unless it is today or later and a time is supplied, in
        /// which case that time is the bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim() + "%"))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no") && !String.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<String>().Trim()))
            {
                // oper_id gets a trailing "%", so "10" matches operators 10, 100, 101 and so on.
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !String.IsNullOrEmpty(conditions["referrer_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<String>().Trim()));
            }
            // @sale_id is added whenever sale_flag is true. When sale_id is absent or null it
            // becomes an empty string, which the sale_flag condition then matches only against
            // cards with an empty sale_id.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<Boolean>())
            {
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return parameters;
        }
        /// <summary>
        /// Largest signed amounts come first, so negated rows sort last by default.
        /// </summary>
        protected override String GetDefaultSort()//排序
        {
            return "cons_amt desc";
        }
    }

    /// <summary>
    /// memo receives oper_des and oper_date receives ope_date through the aliases in GetSqlString.
    /// </summary>
    public class RptSaveComsumPayDetailDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String card_no { get; set; }
        public String vip_name { get; set; }
        public String flow_no { get; set; }
        public Decimal? cons_amt { get; set; }
        public String oper_id { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public String type_name { get; set; }
        public String card_id { get; set; }
        public String memo { get; set; }
        /// <summary>
        /// Holds the name of the card's own branch from fn_get_branch_name, not a code.
        /// </summary>
        public String fakabranch_no { get; set; }
        /// <summary>
        /// Taken from the entry row's b.remain_amt as stored.
        /// </summary>
        public Decimal? remain_amt { get; set; }

    }
}
