/*
 * Summarises each matching member's referral network as two counts: members they referred
 * directly, and members referred by those. GetSqlString splices search filters and the operator's
 * branch or area scope into the grouped inner query. GetParams binds the filter values as LIKE
 * patterns. The two methods repeat the same key-present and non-blank checks, so each placeholder
 * the SQL uses has a matching parameter. GetSumSqlString totals both counts across the listed
 * members.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipFenxiaoBindSummaryAppService : BaseReportAppService<RptVipFenxiaoBindSummaryDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipFenxiaoBindSummaryAppService()
        {
            // The VIP setting service provides the area-based card_type list that the scope filter
            // checks first.
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// All filters go into the inner grouped query through {0}, so they restrict which members
        /// get counted, and the outer select only adds names. string.Format treats braces as
        /// placeholders, so any literal brace added to this SQL must be doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"
            select v.branch_no,v.card_type,v.card_id,dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name,dbo.fn_getName_Tel_Show('1',v.mobile) as mobile,v.vip_add,v.sale_id,
                   isnull(s.sale_name,'') as sale_man,
                   isnull(t.type_name,'') as card_type_name,
                   isnull(b.branch_name,'') as branch_name,
				   ss.first_level_num,ss.second_level_num from 
		    (
            select v.card_id,
                   first_level_num = COUNT(DISTINCT v1.card_id),
                   second_level_num = COUNT(v2.card_id)
            from t_rm_vip_info v with(nolock)
            left join t_bd_branch_info with(nolock) on v.branch_no=t_bd_branch_info.branch_no
            left join t_rm_vip_info v1 with(nolock) on v1.referrer_id=v.card_id
            left join t_rm_vip_info v2 with(nolock) on v2.referrer_id=v1.card_id
            where 1=1 {0}
            group by v.card_id
            
            ) ss
            left join t_rm_vip_info v with(nolock) on v.card_id=ss.card_id
            left join t_rm_saleman s with(nolock) on v.sale_id=s.sale_id
            left join t_rm_vip_type t with(nolock) on v.card_type = t.type_id
            left join t_bd_branch_info b with(nolock) on v.branch_no=b.branch_no
            where 1=1 
            ";

            StringBuilder sbSql = new StringBuilder();
            //門店編號
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // These placeholders carry wildcard patterns built in GetParams, so branch, card
                // and name match by prefix and mobile matches anywhere.
                sbSql.Append(" AND v.branch_no LIKE @branch_no");
            }
            //會員卡號
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND  v.card_id LIKE @card_id");
            }
            //會員姓名
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND v.vip_name LIKE @vip_name");
            }
            //聯系電話
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND v.mobile LIKE @mobile");
            }
            // The scope rules match RptVipFenxiaoBindQueryAppService: operator "1001" is
            // unrestricted, sale_flag limits rows to one sale_id, and otherwise the branch, area
            // and IsVipOnly settings decide.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbSql.Append(" and( v.sale_id = @sale_id ) ");
                }
                else
                {
                    //會员管理区域权限
                    string sRegionStr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // At branch "0000" with area login, the area card_type list is used first,
                    // then the granted branch prefixes. When neither is available, "1=2" excludes
                    // every member. Branch "0000" without area login adds no restriction.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(sRegionStr))
                        {
                            sbSql.Append(" and v.card_type in (" + sRegionStr + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            sbSql.Append(" AND left(v.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            sbSql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //区域权限
                        if (!string.IsNullOrEmpty(sRegionStr))
                        {
                            sbSql.Append(" and v.card_type in (" + sRegionStr + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly must be present here, because the dictionary indexer
                            // throws when the key is missing.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbSql.Append(@" AND ( t_bd_branch_info.isviponly='0' or left(v.branch_no,4) IN( 
                                select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + @") ) )");
                            }
                            else
                            {
                                sbSql.Append(@" AND left(v.branch_no,4) IN( 
                                select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + @") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbSql.Append(" AND t_bd_branch_info.isviponly='0'"); //允許跨店消費
                            }
                            else
                            {
                                sbSql.Append(" AND t_bd_branch_info.isviponly='1'");
                                sbSql.Append(" AND v.branch_no IN(" + grantBranch + ")");
                            }

                        }
                    }

                }
            }


            string strCondition = sbSql.ToString();
            // The assembled conditions replace {0} inside the inner query, and the outer "where
            // 1=1" stays without conditions.
            string resultSql = string.Format(sql, strCondition);
            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals the two per-member counts across all listed members.
            return @"sum(first_level_num) as first_level_num,sum(second_level_num) as second_level_num";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }

        /// <summary>
        /// Builds the LIKE patterns for the placeholders in GetSqlString. Branch, card and name get
        /// a trailing "%" ("01" becomes "01%"). Mobile is wrapped on both sides ("1234" becomes
        /// "%1234%").
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            //門店編號
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //會員卡號
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //會員姓名
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }
            //聯系電話
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@mobile", "%" + conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            //營業員
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key binds an empty string, which matches only members whose
                // sale_id is empty.
                sqlParameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return sqlParameters;
        }
    }
    /// <summary>
    /// Summary row. The two counts are non-nullable because COUNT never yields null.
    /// </summary>
    public class
        RptVipFenxiaoBindSummaryDTO : BaseReportDTO
    {
        //门店编号
        public string branch_no { get; set; }

        //门店名称
        public string branch_name { get; set; }

        //会员等级代码
        public string card_type { get; set; }

        //会员等级名称
        public string card_type_name { get; set; }

        //会员卡号
        public string card_id { get; set; }

        //姓名
        public string vip_name { get; set; }

        //手机号码
        public string mobile { get; set; }

        //地址
        public string vip_add { get; set; }

        //营业员
        public string sale_id { get; set; }

        //直属会员数量
        public int first_level_num { get; set; }

        //间接会员数量
        public int second_level_num { get; set; }

        //营业员姓名
        public string sale_man { get; set; }
    }
}
