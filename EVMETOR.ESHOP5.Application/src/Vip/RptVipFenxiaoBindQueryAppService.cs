/*
 * Lists the members referred by one member card, together with the members those referrals
 * referred in turn, and tags each row as level one or level two. GetSqlString first runs a lookup
 * that picks a single card matching the search filters and the operator's branch or area scope. It
 * records that card in conditions under "_card_id" and returns the referral query built around it.
 * GetParams later binds @_card_id from that entry, along with the optional next1/next2 card
 * filters, so it must see the conditions after GetSqlString has run.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipFenxiaoBindQueryAppService : BaseReportAppService<RptVipFenxiaoBindQueryDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipFenxiaoBindQueryAppService()
        {
            // The VIP setting service supplies the area-based card_type list that the scope filter
            // checks first.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Runs a query itself rather than only building one. The filters and permission scope
        /// select the root card, and the returned SQL filters on that single card only. When no
        /// card qualifies, a column-compatible query with no rows is returned.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSQL = new StringBuilder();

            // Only one card is taken. The query has no ORDER BY, so when several members match,
            // the database decides which of them comes first.
            sbSQL.Append(@"select top 1 v.card_id
from t_rm_vip_info v with(nolock)
left join t_bd_branch_info b with(nolock) on v.branch_no = b.branch_no
where 1 = 1 ");

            // These parameters serve only the lookup below. The returned SQL gets its parameters
            // separately from GetParams.
            List<object> para = new List<object>();
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSQL.Append(" and v.branch_no LIKE @branch_no");
                // Branch matches by prefix, so "01" becomes "01%". The card, name and mobile
                // filters below are exact matches.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbSQL.Append(" and v.card_id = @card_id");
                para.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()));
            }
            //会员姓名
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                sbSQL.Append(" and v.vip_name = @vip_name");
                para.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim()));
            }
            //联系电话
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbSQL.Append(" and v.mobile = @mobile");
                para.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }

            // For operator "1001" no scope filter is appended, and any member matching the filters
            // can be picked.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag set, only members whose sale_id equals the given sale_id qualify.
                // A missing sale_id key binds an empty string.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbSQL.Append(" and( v.sale_id = @sale_id ) ");
                    para.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
                }
                else
                {
                    //会员管理区域权限
                    string sRegionStr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" with area login prefers the area card_type list, then the
                    // first four characters of branch_no within the granted branches. When neither
                    // is available, "1=2" makes the lookup return nothing. Branch "0000" without
                    // area login appends no filter here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(sRegionStr))
                        {
                            sbSQL.Append(" and v.card_type in (" + sRegionStr + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            sbSQL.Append(" AND left(v.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            sbSQL.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //区域权限
                        if (!string.IsNullOrEmpty(sRegionStr))
                        {
                            sbSQL.Append(" and v.card_type in (" + sRegionStr + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly must be present in conditions on this path, because the
                            // dictionary indexer throws when the key is missing.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // With IsVipOnly "0", members of branches flagged isviponly '0'
                                // also qualify, alongside members whose four-character branch
                                // prefix is headed by grantBranch or is grantBranch itself with
                                // trade_type '1'.
                                sbSQL.Append(@" AND ( b.isviponly='0' or left(v.branch_no,4) IN( 
                                select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + @") ) )");
                            }
                            else
                            {
                                sbSQL.Append(@" AND left(v.branch_no,4) IN( 
                                select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + @") )");
                            }
                        }
                        else
                        {
                            // Outside trade_type "1", IsVipOnly "0" admits any member of a branch
                            // flagged isviponly '0'. Otherwise the member's branch must be flagged
                            // '1' and must appear in the granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbSQL.Append(" AND b.isviponly='0'"); //允许跨店消费
                            }
                            else
                            {
                                sbSQL.Append(" AND b.isviponly='1'");
                                sbSQL.Append(" AND v.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }
            }

            // The raw query is deferred; FirstOrDefault executes it and yields null when no row
            // comes back.
            var id = Repository.Database.SqlQuery<string>(sbSQL.ToString(), para.ToArray());
            var cardNo = id.FirstOrDefault();
            // The builder is reused for the returned SQL, so it is cleared of the lookup text
            // first.
            sbSQL.Clear();
            if (string.IsNullOrEmpty(cardNo))
            {
                // The select lists the same column names as the referral query, and "where 1 = 0"
                // makes it return none of its rows.
                return @"select '' as card_id, '' as card_type, '' as vip_name, '' as branch_no, '' as mobile, '' as vip_add,
'' as sale_id, '' as referrer_id, ''as fenxiao_level, '' as sale_man, '' as card_type_name, '' as branch_name
where 1 = 0";
            }

            // Dictionary.Add throws on a duplicate key, so a conditions dictionary that already
            // holds "_card_id" cannot pass this point again.
            conditions.Add("_card_id", cardNo);

            // Level 1 is every member whose referrer_id is the root card. Level 2 is every member
            // whose referrer is one of those level-1 members. Any level_id other than 1 is
            // labelled 二级. Name and mobile pass through dbo.fn_getName_Tel_Show with flag '0' for
            // the name and '1' for the mobile.
            sbSQL.Append(@"select t.card_id, t.card_type, dbo.fn_getName_Tel_Show('0',t.vip_name) as vip_name, t.branch_no, dbo.fn_getName_Tel_Show('1',t.mobile) as mobile, t.vip_add, t.sale_id,
t.referrer_id,
case t.level_id when 1 then '一级' else '二级' end as fenxiao_level,
isnull(a.sale_name, '') as sale_man,
isnull(b.type_name, '') as card_type_name,
isnull(c.branch_name, '') as branch_name
from (
select card_id, card_type, vip_name, branch_no, mobile, vip_add, sale_id, referrer_id,
1 as level_id
from t_rm_vip_info with(nolock)
where referrer_id = @_card_id
union
select card_id, card_type, vip_name, branch_no, mobile, vip_add, sale_id, referrer_id,
2 as level_id
from t_rm_vip_info with(nolock)
where referrer_id in (
select card_id from t_rm_vip_info with(nolock)
where referrer_id = @_card_id)
) t
left join t_rm_saleman a with(nolock) on t.sale_id = a.sale_id
left join t_rm_vip_type b with(nolock) on t.card_type = b.type_id
left join t_bd_branch_info c with(nolock) on t.branch_no = c.branch_no
where 1 = 1 ");

            // Requiring both next1_card_id and next2_card_id returns no rows, since a row's
            // level_id cannot be both 1 and 2. The checks here match those in GetParams, so each
            // placeholder gets a parameter.
            if (conditions.ContainsKey("next1_card_id") && !string.IsNullOrEmpty(conditions["next1_card_id"].ToObject<string>().Trim()))
            {
                sbSQL.Append("and t.card_id = @next1_card_id and t.level_id = 1 ");
            }
            if (conditions.ContainsKey("next2_card_id") && !string.IsNullOrEmpty(conditions["next2_card_id"].ToObject<string>().Trim()))
            {
                sbSQL.Append("and t.card_id = @next2_card_id and t.level_id = 2 ");
            }
            return sbSQL.ToString();
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("next1_card_id") && !string.IsNullOrEmpty(conditions["next1_card_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@next1_card_id", conditions["next1_card_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("next2_card_id") && !string.IsNullOrEmpty(conditions["next2_card_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@next2_card_id", conditions["next2_card_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("_card_id"))
            {
                sqlParameters.Add(new SqlParameter("@_card_id", conditions["_card_id"].ToObject<string>()));
            }
            return sqlParameters;
        }
    }
    /// <summary>
    /// Row of the referral listing. Properties follow the aliases of the second query, and
    /// fenxiao_level holds the label text rather than the numeric level.
    /// </summary>
    public class RptVipFenxiaoBindQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_type { get; set; }
        public string card_type_name { get; set; }
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public string vip_add { get; set; }
        public string sale_id { get; set; }
        public string sale_man { get; set; }
        public string fenxiao_level { get; set; }
        public string referrer_id { get; set; }
    }
}
