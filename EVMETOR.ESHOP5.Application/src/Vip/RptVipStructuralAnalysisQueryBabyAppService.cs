/*
 * Builds the SQL and its parameters for a list of member babies, one row per baby record, joined
 * to the card, the card's issuing branch and the card type. GetSqlString sets three fixed
 * conditions, adds optional sex, age-in-months and branch filters, and then applies the same
 * permission rules as the other member reports, all inside one WHERE. GetParams supplies each
 * @name under the same key tests. The list has no totals columns and is sorted by birthday.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员结构分析查询
    /// </summary>
    public class RptVipStructuralAnalysisQueryBabyAppService : BaseReportAppService<RptVipStructuralAnalysisQueryBabyDTO>
    {
        /// <summary>
        /// Gives the card-type list used when member management by area is active.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipStructuralAnalysisQueryBabyAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the SQL with the combined filter in {0}. grantBranch and the settings list go in
        /// as text, while user input goes through parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder builder = new StringBuilder();
            // baby_age counts the month boundaries that DATEDIFF crosses, so a baby born on the
            // last day of a month is 1 the next day. baby_sex shows 女 only for 'F'; any other
            // value, including null, shows 男. The text has one placeholder and no other braces, as
            // string.Format requires.
            builder.Append(@"SELECT 
                        i.card_id AS card_id,
                        i.card_no AS card_no,
                        t.type_name AS card_type,
                        b.branch_name AS branch_name,
                        dbo.fn_getName_Tel_Show('0',i.vip_name) AS vip_name,
                        s.baby_name AS baby_name,
                        s.baby_zjm AS baby_zjm,
                        CASE WHEN s.baby_sex = 'F' THEN '女' ELSE '男' END AS baby_sex,
                        s.baby_birthday AS baby_birthday,
                        DATEDIFF(month,baby_birthday,GETDATE()) AS baby_age,
                        s.diaper_brand AS diaper_brand,
                        s.first_milk AS first_milk,
                        s.second_milk AS second_milk,
                        s.third_milk AS third_milk
                        FROM t_rm_vip_info_spec_mombaby s 
                        inner JOIN t_rm_vip_info i ON s.card_id = i.card_id
                        inner JOIN t_bd_branch_info b ON b.branch_no = i.branch_no
                        inner JOIN t_rm_vip_type t ON t.type_id = i.card_type
                    {0}  ");

            // These three conditions are always appended, so the filter is never empty.
            StringBuilder filter = new StringBuilder();
            // Keeps only cards with card_status 0, and records with birth_flag 1 and a non-empty
            // birthday to take an age from.
            filter.Append(" and i.card_status=0");
            filter.Append(" and s.birth_flag=1");
            filter.Append(" and s.baby_birthday!='' and s.baby_birthday is not null");
            if (conditions.ContainsKey("baby_sex") && !string.IsNullOrEmpty(conditions["baby_sex"].ToObject<string>().Trim()))
            {
                var babysex = conditions["baby_sex"].ToObject<string>();
                // "A" means no sex filter, so both sexes are listed; GetParams skips @baby_sex in
                // the same case.
                if (babysex != "A")
                    filter.Append(" AND s.baby_sex=@baby_sex");
            }
            if (conditions.ContainsKey("divBabyStartDate") && !string.IsNullOrEmpty(conditions["divBabyStartDate"].ToObject<string>().Trim()))
            {
                // The month bounds are inclusive. With a start of 6 and an end of 12, babies with
                // a baby_age of 6 through 12 are kept and one aged 14 is dropped.
                filter.Append(" AND DATEDIFF(month,baby_birthday,GETDATE())>=@beginDate ");
            }
            if (conditions.ContainsKey("divBabyEndDate") && !string.IsNullOrEmpty(conditions["divBabyEndDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND DATEDIFF(month,baby_birthday,GETDATE())<=@endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the card's issuing branch, since GetParams adds "%".
                filter.Append(" AND i.branch_no like @branch_no");
            }
            //权限控制
            if (currentOperId != "1001")
            {
                // The permission rules apply to every operator except "1001". They mirror the
                // points summary report, but every limit goes into the single WHERE over the card.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, the only card limit is the sale_id and the area and
                    // card-type rules are skipped. The branch rules after this if/else still run.
                    filter.Append(" and( i.sale_id = @sale_id ) ");
                }
                else
                {
                    string vipSettingGrant = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" without area login falls through both arms and gets no card
                    // limit here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)//总部
                    {
                        if (!string.IsNullOrEmpty(vipSettingGrant))
                        {
                            // A non-empty list from the settings service takes the place of the
                            // branch-based card limits.
                            filter.Append(" and i.card_type in (" + vipSettingGrant + ") ");//1.1与1.2版区域发卡权限脱离，固有规则不变
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                            {
                                filter.Append(" AND left(i.branch_no,4) IN(" + grantBranch + ")");
                            }
                            else
                            {
                                // With no granted branches the list is empty.
                                filter.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipSettingGrant))
                        {
                            filter.Append(" and i.card_type in (" + vipSettingGrant + ") ");//1.1与1.2版区域发卡权限脱离，固有规则不变
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly must be sent; without it the indexer throws
                                // KeyNotFoundException.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // With "0", cards issued at any branch whose isviponly is '0'
                                    // are also admitted.
                                    filter.Append(" AND ( b.isviponly='0' or left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    filter.Append(" AND left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    filter.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    filter.Append(" AND b.isviponly='1'");
                                    // With IsVipOnly "1", the first four characters of the card's
                                    // own branch_no must match a granted branch.
                                    filter.Append(" AND left(i.branch_no,4) IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }

                //根据门店和会员卡的关系过滤数据
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Runs for all logins except "0000" without area login. IsVipOnly is read only
                    // when the setting is not "0". These conditions are ANDed with the card limits
                    // above.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // The result of IsBranchHeader, not the trade type, picks between the
                            // header subtree and a plain IN list.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                filter.Append(" AND left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                filter.Append(" AND left(i.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            // An empty grant list gives no rows.
                            filter.Append(" AND 1=2");
                        }
                    }
                }
            }
            // Because the fixed conditions are always present, this always produces "where 1=1"
            // followed by the filter.
            string finalFilter = filter.Length > 0 ? string.Format("where 1=1 {0}", filter.ToString()) : "";
            string resultSql = string.Format(builder.ToString(), finalFilter);
            return resultSql;
        }

        /// <summary>
        /// No sum columns: this list has no totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // Earliest birthday first, so the oldest babies lead; card_id and then vip_name break
            // ties.
            return "baby_birthday asc,card_id asc,vip_name asc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> resultList = new List<SqlParameter>();
            if (conditions.ContainsKey("divBabyStartDate") && !string.IsNullOrEmpty(conditions["divBabyStartDate"].ToObject<string>().Trim()))
            {
                // The month bounds are passed as float and compared in SQL with the integer
                // DATEDIFF result, so "6" becomes 6.0 and a baby_age of 6 passes >=.
                resultList.Add(new SqlParameter("@beginDate", conditions["divBabyStartDate"].ToObject<float>()));
            }
            if (conditions.ContainsKey("divBabyEndDate") && !string.IsNullOrEmpty(conditions["divBabyEndDate"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@endDate", conditions["divBabyEndDate"].ToObject<float>()));
            }
            if (conditions.ContainsKey("baby_sex") && !string.IsNullOrEmpty(conditions["baby_sex"].ToObject<string>().Trim()))
            {
                var babysex = conditions["baby_sex"].ToObject<string>();
                // Uses the same "A" test as the SQL side, so @baby_sex exists only when the SQL
                // refers to it.
                if (babysex != "A")
                    resultList.Add(new SqlParameter("@baby_sex", conditions["baby_sex"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Added whenever sale_flag is true, even for operator "1001"; a missing or null
            // sale_id becomes an empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                resultList.Add(new SqlParameter("@sale_id", saleId ?? string.Empty));
            }

            return resultList;
        }
    }

    /// <summary>
    /// 会员结构分析宝宝列表查询DTO
    /// </summary>
    public class RptVipStructuralAnalysisQueryBabyDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号码
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 开卡门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 家长姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string baby_name { get; set; }
        /// <summary>
        /// 宝宝姓名助记码
        /// </summary>
        public string baby_ZJM { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string baby_sex { get; set; }
        /// <summary>
        /// 出生日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? baby_birthday { get; set; }
        /// <summary>
        /// 年龄
        /// </summary>
        public int? baby_age { get; set; }
        /// <summary>
        /// 纸尿裤品牌
        /// </summary>
        public string diaper_brand { get; set; }
        /// <summary>
        /// 首选奶粉
        /// </summary>
        public string first_milk { get; set; }
        /// <summary>
        /// 次选奶粉
        /// </summary>
        public string second_milk { get; set; }
        /// <summary>
        /// 三次奶粉
        /// </summary>
        public string third_milk { get; set; }

    }
}
