/*
 * Builds the paged report query over birthday-plan flow records, joined to member, plan master and
 * branch info, together with its parameters. User filters add parameterized prefix LIKE clauses.
 * Then, unless the operator is 1001, access rules append literal SQL built from
 * IsVipManageByAreaActive and GetGrantBranch: either a card-type list or branch restrictions.
 * GetParams must emit a parameter for every placeholder GetSqlString adds, under the same
 * conditions.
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
    /// <summary>
    /// Report service for birthday-plan flow records. Beyond the plain filters, its query also
    /// limits rows to the operator's access.
    /// </summary>
    public class RptVBSheetResultQueryAppService : BaseReportAppService<RptVBSheetResultQueryDTO>
    {
        private IVipSettingService _sysVipSet = null;

        public RptVBSheetResultQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// User filters come first as placeholders. The access clauses that follow are literal SQL,
        /// so GetParams adds nothing for them.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append(@"select flow.plan_no,planMater.plan_name,flow.card_id,vip.card_no,dbo.fn_getName_Tel_Show('0',vip.vip_name) as vip_name,flow.branch_no,branchInfo.branch_name,flow.flow_no,flow.oper_date ");
            sbSelect.Append(@" from t_vip_birthday_plan_flow flow");
            sbSelect.Append(@" left join t_rm_vip_info vip on flow.card_id=vip.card_id");
            sbSelect.Append(@" left join t_vip_birthday_plan_master planMater on flow.plan_no=planMater.plan_no");
            sbSelect.Append(@" left join  t_bd_branch_info branchInfo ON branchInfo.branch_no=flow.branch_no ");

            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id, card_no, card_type, branch_no and plan_no are prefix searches, because
                // GetParams appends % only at the end.
                sbWhere.Append(" AND flow.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND vip.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND vip.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND flow.plan_no LIKE @plan_no");
            }

            // 控制只能查询权限以内的机构及会员
            string grantBranchStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            // Operator 1001 skips every access clause below and sees all rows that match the user
            // filters.
            if (currentOperId != "1001")
            {
                // payStr is inserted verbatim into IN (...), so it must already be SQL list text.
                // When it is non-empty, it replaces the branch restrictions in both login paths.
                string payStr = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);  // 根据用户id isAreaLogin currentAreaNo 获取可管理的卡类型
                // Branch 0000 with an area login takes this path. Branch 0000 without an area
                // login matches neither branch and gets no access clause.
                if (currentBranchNo == "0000" && isAreaLogin != false)  //总公司登陆
                {
                    if (!string.IsNullOrEmpty(payStr)) // 如果可管理的卡类型不为空 则按卡类型处理
                    {
                        sbWhere.Append(" and vip.card_type in (" + payStr + ") ");
                    }
                    else
                    {
                        // 只查有权限的记录
                        if (!string.IsNullOrEmpty(grantBranchStr))  // 总公司默认管理的机构 鉴权
                        {
                            // Only the first four characters of flow.branch_no are compared, so a
                            // flow at 0101003 counts under granted branch 0101.
                            sbWhere.Append(" AND left(flow.branch_no,4) IN(" + grantBranchStr + ")");
                        }
                        else
                        {
                            // With no card types and no granted branches, 1=2 makes the result
                            // empty rather than unrestricted.
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
                else if (currentBranchNo != "0000")   //非总公司登陆
                {
                    if (!string.IsNullOrEmpty(payStr))
                    {
                        sbWhere.Append(" and vip.card_type in (" + payStr + ") ");
                    }
                    else
                    {
                        // Trade type 1 widens the scope to branches whose branch_header is the
                        // granted branch, plus the granted branch itself when it also has trade
                        // type 1. grantBranchStr is compared with =, so here it must be a single
                        // SQL value.
                        if (currentBranchTradeType == "1")   //联营系统
                        {
                            // IsVipOnly is read without a key check, so this path needs it in
                            // conditions. Value 0 also admits any flow whose branch has isviponly
                            // 0.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbWhere.Append(" AND ( branchInfo.isviponly='0'"
                                                  + " or left(flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )"
                                                  + ")");
                            }
                            else
                            {
                                sbWhere.Append(" AND left(flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                            }
                        }
                        else //非联营系统
                        {
                            // Value 0 keeps only branches with isviponly 0 and applies no
                            // granted-branch test. Any other value requires isviponly 1 and a
                            // branch listed in grantBranchStr.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbWhere.Append(" AND branchInfo.isviponly='0'");
                            }
                            else
                            {
                                // 只能查询当前及下级机构的会员信息
                                sbWhere.Append(" AND branchInfo.isviponly='1'");
                                sbWhere.Append(" AND flow.branch_no IN(" + grantBranchStr + ")");
                            }
                        }
                    }
                }
            }

            // Every appended fragment starts with AND and relies on this 1=1 anchor.
            return sbSelect + " where 1=1  " + sbWhere;
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Emits parameters for the user filters only, using the same tests as GetSqlString. The
        /// access clauses need none.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> resultList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateTime = beginDate.Value;
                }
                resultList.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is capped at time when one is given. An
                    // earlier one becomes 23:59:59 of that day, so all of that day's oper_date
                    // values match.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                resultList.Add(new SqlParameter("@endDate", endDateTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % gives a prefix match: branch_no 01 becomes 01% and matches 0101 but
                // not 2001.
                resultList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            return resultList;
        }

        /// <summary>
        /// Default order: latest oper_date first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "  oper_date desc ";
        }
    }
}
