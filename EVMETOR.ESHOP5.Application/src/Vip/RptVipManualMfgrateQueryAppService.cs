/*
 * Lists manual member grade changes from t_rm_vip_manualgrade_record, showing the member's name,
 * branch, and old and new type names. Optional filters are branch, card-id prefix and old or new
 * card type, plus the same operator privilege rules as the other VIP reports. GetSqlString and
 * GetParams test the same condition keys, so each @name in the WHERE has a parameter. Rows sort
 * newest first, and there is no totals row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipManualMfgrateQueryAppService : BaseReportAppService<RptVipManualMfgrateQueryDTO>
    {
        /// <summary>
        /// Card-type privilege lookup; a non-empty result is put straight into an IN list.
        /// </summary>
        private readonly IVipSettingService _sysVipSet;
        public RptVipManualMfgrateQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Inner joins drop records whose card or card's branch has no row. Left joins to
        /// t_rm_vip_type keep records whose type ids match no type, with the names left null.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select a.card_id,dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name,b.branch_no,c.branch_name,d.[type_name] as OldTypeName 
                        ,e.[type_name] as NewTypeName,a.oper_date,a.oper_id 
                        from t_rm_vip_manualgrade_record a 
                        inner join t_rm_vip_info b on a.card_id=b.card_id 
                        inner join t_bd_branch_info c on b.branch_no=c.branch_no 
                        left outer join t_rm_vip_type d on a.old_cardtype=d.[type_id]
                        left outer join t_rm_vip_type e on a.new_cardtype=e.[type_id]
                    {0}  ");
            StringBuilder wheresql = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // An exact match on the record's own branch, not a prefix; GetParams adds no '%'.
                wheresql.Append(" and a.branch_no=@branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Prefix match; GetParams appends '%'.
                wheresql.Append(" AND  a.card_id like @card_id");
            }
            if (conditions.ContainsKey("new_card_type") && !string.IsNullOrEmpty(conditions["new_card_type"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.new_cardtype=@new_card_type");
            }
            if (conditions.ContainsKey("old_card_type") && !string.IsNullOrEmpty(conditions["old_card_type"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.old_cardtype=@old_card_type ");
            }
            // Operator "1001" gets no privilege condition at all.
            if (currentOperId != "1001")
            {
                string branchNoInPrivilege = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // sale_flag replaces the branch and card-type rules with a match on the member's
                // sale_id.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    wheresql.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    string vipCardTypeOfPrivilege = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Area login on branch "0000": card types first, then granted branches by
                    // their first four characters, otherwise "1=2" returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipCardTypeOfPrivilege))
                        {
                            wheresql.Append(" and b.card_type in (" + vipCardTypeOfPrivilege + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchNoInPrivilege))
                        {
                            wheresql.Append(" AND left(b.branch_no,4) IN(" + branchNoInPrivilege + ")");
                        }
                        else
                        {
                            wheresql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipCardTypeOfPrivilege))
                        {
                            wheresql.Append(" and b.card_type in (" + vipCardTypeOfPrivilege + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Expects an IsVipOnly condition; the indexer throws if the key is
                            // absent.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // "0": branches with isviponly '0', plus the member's own branch
                                // if it belongs to this header.
                                wheresql.Append(" AND ( c.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") ) )");
                            }
                            else
                            {
                                wheresql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                wheresql.Append(" AND c.isviponly='0'");
                            }
                            else
                            {
                                // Otherwise only branches with isviponly '1' that are also in the
                                // granted list.
                                wheresql.Append(" AND c.isviponly='1'");
                                wheresql.Append(" AND b.branch_no IN(" + branchNoInPrivilege + ")");
                            }
                        }
                    }
                }
            }
            // "where 1=1" lets each fragment begin with AND. An empty builder leaves the query
            // unfiltered.
            string whereStr = wheresql.Length > 0 ? string.Format("where 1=1 {0}", wheresql.ToString()) : "";
            // Fills placeholder {0}, so the script must contain no other braces.
            string dataSql = string.Format(sql.ToString(), whereStr);
            return dataSql.ToString();
        }
        protected override string GetSumSqlString()
        {
            // An empty string: this report defines no totals expressions.
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id")
                && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("new_card_type")
           && !string.IsNullOrEmpty(conditions["new_card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@new_card_type", conditions["new_card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("old_card_type")
                && !string.IsNullOrEmpty(conditions["old_card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@old_card_type", conditions["old_card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The sale_id condition's text, or an empty string when it is absent, which then
                // matches only members with an empty sale_id.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return parameters;
        }

    }


    /// <summary>
    /// One row per manual grade-change record.
    /// </summary>
    public class RptVipManualMfgrateQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string OldTypeName { get; set; }

        public string NewTypeName { get; set; }

        public string oper_id { get; set; }
        /// <summary>
        /// oper_date is serialized through EvmetorDateTimeYMDConverter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? oper_date { get; set; }
    }
}
