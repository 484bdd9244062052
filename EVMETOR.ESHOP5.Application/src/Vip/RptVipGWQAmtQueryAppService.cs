/*
 * Lists nonzero gwqamt records from t_rm_vip_savelist together with the member card, card type and
 * the branches involved, for a report with a gwqamt total. GetSqlString builds one WHERE clause
 * that carries the join predicates, the user's filters and two permission limits. One limit
 * applies to the member's own branch or card type, and the other to the branch where the record
 * was made. GetParams supplies values for the @ names using the same key tests. GetSumSqlString
 * and GetDefaultSort give the totals column and the ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipGWQAmtQueryAppService : BaseReportAppService<RptVipGWQAmtQueryDTO>
    {
        /// <summary>
        /// Supplies the card-type restriction list; when it is non-empty, it replaces the branch
        /// checks on the member side.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipGWQAmtQueryAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns SQL text only; filter values stay in the @ parameters built by GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The tables are comma-joined, and their join predicates live in the WHERE clause
            // built below. branch_no is the first four characters of the record's branch.
            // fakabranch_no is the name returned by dbo.fn_get_branch_name for the member's own
            // branch, not a code. memo and oper_date are renamed from oper_des and ope_date.
            string countSql = @"
                     SELECT  a.card_id ,
                            a.card_no ,
                            a.vip_name ,
                            LEFT(b.branch_no, 4) AS branch_no ,
                            dbo.fn_get_branch_name(LEFT(b.branch_no, 4)) AS branch_name ,
                            a.card_type ,
                            ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
                            b.flow_no ,
                            b.gwqamt ,
                            b.oper_id ,
                            b.ope_date AS oper_date ,
                            b.oper_des AS memo,
                                dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no 
                    FROM    t_rm_vip_info a ,
                            t_rm_vip_savelist b,
		                    t_bd_branch_info bd 
                    {0}";
            StringBuilder condition = new StringBuilder();
            // These three entries make condition non-empty on every call, so wherestr always
            // exists and the tables are always joined through their keys.
            condition.Append(" AND a.card_id = b.card_id");
            condition.Append(" AND a.branch_no = bd.branch_no");
            // Rows with zero gwqamt are never listed.
            condition.Append(" AND b.gwqamt<>0 ");
            #region 根据传入条件组成筛选条件
            if (conditions.ContainsKey("beginDate") &&
             !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds compare ope_date, and @endDate may carry a time of day.
                condition.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the record's branch (b), while fakabranch_no filters the
                // member's own branch (a); both are prefix matches.
                condition.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // mobile is an exact match, because GetParams sends the trimmed value without %.
                condition.Append(" AND a.mobile = @mobile");
            }
            #endregion

            // grantSql is assigned only for operators other than 1001; for 1001 no permission
            // condition is added at all.
            string grantSql;
            //1001为商业管理员
            if (currentOperId != "1001")
            {
                //仅当不是商业管理员时才授权营业点
                grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //如果销售人员是登录人员 只查询当前登录销售人员下的会员数据
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // sale_flag replaces the member-side branch and card-type rules, but the
                    // record-branch check further down still applies.
                    condition.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // The card-type list is fetched only on this path; the record-branch block
                    // below uses grantSql alone.
                    string cardTypeSql = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //总部用户登录（即区域0000）
                        if (!string.IsNullOrEmpty(cardTypeSql))
                        {
                            condition.Append(" and a.card_type in (" + cardTypeSql + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantSql))
                        {
                            // Compares the first four characters of the member's branch with the
                            // grant list. An empty list leads to 1=2, which returns no rows.
                            condition.Append(" AND left(a.branch_no,4) IN(" + grantSql + ")");
                        }
                        else
                        {
                            condition.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // Outside head office, the card-type list takes priority, then IsVipOnly.
                        // IsVipOnly must be in the dictionary here because it is indexed without
                        // ContainsKey.
                        if (!string.IsNullOrEmpty(cardTypeSql))
                        {
                            condition.Append(" and a.card_type in (" + cardTypeSql + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // With trade type '1', the grant is expanded to branches whose
                                // branch_header equals it, plus a trade_type '1' branch with that
                                // number. IsVipOnly '0' also admits members of any isviponly '0'
                                // branch.
                                condition.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") ) )");
                            }
                            else
                            {
                                condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                            }
                        }
                        else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            // IsVipOnly '0' without trade type '1' admits any member of an
                            // isviponly '0' branch.
                            condition.Append(" AND bd.isviponly='0'");
                        }
                        else
                        {
                            // Otherwise the member's branch must be isviponly '1' and its full
                            // branch_no must be in the grant list.
                            condition.Append(" AND bd.isviponly='1'");
                            condition.Append(" AND a.branch_no IN(" + grantSql + ")");
                        }
                    }
                }
                //非总部，才授权付款营业点
                if (currentBranchNo != "0000" ||
                  (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // This is the record-branch limit, applied when vip_otherbranch_qty is '0'
                    // (the default when unset) or IsVipOnly is '1'. Because of the short circuit,
                    // IsVipOnly is read only when the setting is not '0'. With setting '1' and
                    // IsVipOnly '0', a member's records made at any branch pass.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantSql))
                        {
                            // Trade type '1' uses the same header expansion as the member rule
                            // above, applied to b.branch_no.
                            if (currentBranchTradeType == "1")
                            {
                                condition.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                            }
                            else
                            {
                                condition.Append(" AND left(b.branch_no,4) IN(" + grantSql + ")");
                            }
                        }
                        else
                        {
                            // No granted branches means no rows, not unrestricted rows.
                            condition.Append(" AND 1=2");
                        }
                    }
                }
            }
            string wherestr = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            string sqlstr = string.Format(countSql, wherestr);
            return sqlstr;
        }
        protected override string GetSumSqlString()
        {
            // The totals row is the sum of gwqamt over the filtered rows.
            return "SUM(gwqamt) AS gwqamt";
        }

        /// <summary>
        /// Adds parameters under the same tests that GetSqlString uses for its placeholders, so
        /// every @ name in the text has a value.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> paras = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // A date that converts to null falls back to a far-past bound; endDate uses a
                // far-future bound the same way.
                DateTime beTime = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginTime.HasValue) { beTime = beginTime.Value; }
                paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beTime));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime eTime = new DateTime(9999, 01, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // For an end date of today or later with a supplied time, the range stops at
                    // that time. Otherwise it extends to 23:59:59 of the end date so the whole day
                    // is included.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        eTime = time.Value;
                    }
                    else
                    {
                        eTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", eTime));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value becomes a prefix pattern: ' 88 ' becomes '88%'.
                paras.Add(new System.Data.SqlClient.SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // No % is added here, matching the = comparison in GetSqlString.
                paras.Add(new System.Data.SqlClient.SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The value is an empty string when sale_id is missing or null.
                paras.Add(new System.Data.SqlClient.SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }
            return paras;
        }
        protected override string GetDefaultSort()
        {
            // Rows are ordered by the four-character record branch.
            return "branch_no asc";
        }
    }
    /// <summary>
    /// Each report row maps onto these properties by name, and oper_date is written to JSON through
    /// EvmetorDateTimeConverter.
    /// </summary>
    public class RptVipGWQAmtQueryDTO : BaseReportDTO
    {
        #region 属性定义
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }

        public string flow_no { get; set; }
        public decimal? cons_amt { get; set; }
        public string oper_id { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string memo { get; set; }
        public string fakabranch_no { get; set; }
        public decimal? gwqAmt { get; set; }
        #endregion

    }
}
