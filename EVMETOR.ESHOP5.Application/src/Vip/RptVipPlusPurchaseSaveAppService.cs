/*
 * Reports member purchases of gift plans from the plus flow table, one row per flow, and sums the
 * signed sale and real amounts. Each row carries the member, card type, branch, plan name,
 * operator name and salesperson. GetSqlString fills two slots of a SQL template: the first with
 * member and flow filters plus any salesperson or card-type rule, the second with branch rules.
 * GetParams binds the placeholders those filters use. Operators other than 1001 are restricted in
 * one of three ways, checked in order: to one salesperson's members when sale_flag is set, to a
 * card-type list when the VIP setting service returns one, or else to branch rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusPurchaseSaveAppService: BaseReportAppService<RptVipPlusPurchaseSaveDTO>
    {
        /// <summary>
        /// Created in the constructor as a VipSettingService; GetSqlString asks it for the card
        /// types an operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusPurchaseSaveAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Each text condition becomes the trimmed value plus %, used by LIKE as a prefix match.
        /// Dates follow the rules of the other reports: a null begin keeps the preset lower bound,
        /// and an end of today or later becomes time when time is given, otherwise 23:59:59 of the
        /// end day.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (value != null)
                {
                    date = (DateTime)value;
                }
                paramList.Add(new SqlParameter("@beginDate", date));
            }

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (value != null)
                {
                    if (DateTime.Compare((DateTime)value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //结束时间大于或等于当天的情况下，结束时间取当前时间
                        date = (DateTime)time;
                    }
                    else
                    {
                        var tmp = ((DateTime)value).AddHours(23).AddMinutes(59).AddSeconds(59);
                        date = tmp;
                    }
                }
                paramList.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // card_type is also a prefix match: '1' becomes '1%' and matches any type code
                // that starts with 1.
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("plus_no") && !string.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@plus_no", conditions["plus_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // sale_flag must convert to bool. When it is true, @sale_id is the sale_id token's
            // string form, untrimmed and with no %, because the SQL compares it with =. If sale_id
            // is absent, an empty string is bound instead.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                paramList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return paramList;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Slot {0} takes the member and flow filters, slot {1} the branch filters. Sell_way
            // 'B' flips the sign of both amounts, so a B row with sale_amt 100 reports -100 and
            // the sums net it off. oper_id is replaced by the operator's name, and plus_name takes
            // the first matching plan. The inner join on the member drops flows whose card_id has
            // no member row.
            string sqlTemplate = @" SELECT t.[type_name] as card_type, f.card_id, f.card_no, dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name, dbo.fn_getName_Tel_Show('1',v.mobile) as mobile, f.flow_no, 
                                f.branch_no, b.branch_name, f.memo,
                                sale_amt=(case f.sell_way when 'B' then -f.sale_amt else f.sale_amt end),
                                real_amt=(case f.sell_way when 'B' then - f.real_amt else f.real_amt end),
	                            f.plus_no, plus_name=(select top 1 plus_name from t_rm_vip_plus where plus_no = f.plus_no),
                                f.oper_date, oper_id=(SELECT oper_name FROM t_sys_operator WHERE oper_id = f.oper_id),
                                s.sale_id as sale_man,s.sale_name,f.begin_date,f.end_date
                            FROM t_rm_vip_plusflow f with(nolock)
                            INNER JOIN t_rm_vip_info v with(nolock) ON v.card_id = f.card_id
                            LEFT JOIN t_rm_vip_type t with(nolock) ON t.[type_id] = v.card_type
                            LEFT JOIN t_bd_branch_info b with(nolock) ON b.branch_no = f.branch_no
                            LEFT JOIN t_rm_saleman s with(nolock) ON f.sale_man = s.sale_id
                            WHERE 1=1 {0} {1}";

            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhereBranch = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("plus_no") && !string.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.plus_no LIKE @plus_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // A correlated subquery that keeps the flow when its own branch has a branch_clsno
                // starting with the given prefix.
                sbWhere.Append(" AND f.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=f.branch_no AND branch_clsno LIKE @branch_clsno)");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // Filters on the member's own branch (v.branch_no), not the branch where the flow
                // happened.
                sbWhere.Append(" AND v.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (f.sale_man LIKE @sale_man)");
            }
            // Operator 1001 skips everything below, so it gets no salesperson, card-type or branch
            // limit.
            if (currentOperId != "1001")
            {
                // Computed before the sale_flag test but used only on the branch paths; it is
                // requested with false as the last argument and spliced into the SQL as text.
                string strIn = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                    if (conditions.ContainsKey("sale_flag") &&
                        conditions["sale_flag"].ToObject<bool>())
                    {
                        // The salesperson rule replaces both the card-type and the branch rules
                        // rather than adding to them.
                        sbWhere.Append(" and( v.sale_id = @sale_id ) ");
                    }
                    else
                    {
                        // A non-empty card-type list takes priority over every branch rule, on
                        // both the head-office and the branch paths.
                        string cardTypeIn = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                        // At 0000 with area login, the card-type list is used if any, else the
                        // granted branches, else 1=2 for an empty report. At 0000 without area
                        // login nothing is added, and every flow is visible.
                        if (currentBranchNo == "0000"
                            && isAreaLogin != false) //在中心
                        {
                            if (!string.IsNullOrEmpty(cardTypeIn))
                            {
                                sbWhere.Append(" and v.card_type in (" + cardTypeIn + ") ");
                            }
                            else if (!string.IsNullOrEmpty(strIn))
                            {
                                // b comes from a left join, so this test also drops flows whose
                                // branch has no row in t_bd_branch_info.
                                sbWhereBranch.Append(" AND b.branch_no IN(" + strIn + ")");
                            }
                            else
                            {
                                sbWhereBranch.Append(" AND 1=2");
                            }
                        }
                        else if (currentBranchNo != "0000") //门店或子公司
                        {
                            if (!string.IsNullOrEmpty(cardTypeIn))
                            {
                                sbWhere.Append(" and v.card_type in (" + cardTypeIn + ") ");
                            }
                            else if (currentBranchTradeType == "1") //子公司
                            {
                                // Reads IsVipOnly without a presence check, so these branch paths
                                // expect that key in conditions. With 0, flows at branches whose
                                // isviponly is 0 are kept as well as those at the subsidiary's
                                // branches, matched on the first four characters. Otherwise only
                                // the subsidiary's branches count.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhereBranch.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strIn +
                                                         " or (trade_type = '1' and branch_no =" + strIn + ") ) )");
                                }
                                else
                                {
                                    sbWhereBranch.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strIn +
                                                         " or (trade_type = '1' and branch_no =" + strIn + ") )");
                                }
                            }
                            else //门店
                            {
                                // For a store with IsVipOnly 0, any branch whose isviponly is 0
                                // passes, with no check against strIn. Otherwise the branch must
                                // be VIP-only and in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhereBranch.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    sbWhereBranch.Append(" AND b.isviponly='1'");
                                    sbWhereBranch.Append(" AND b.branch_no IN(" + strIn + ")");
                                }
                            }
                        }
                    }
            }
            // Empty builders leave both slots blank, so with no filters and no restriction the
            // query ends in WHERE 1=1.
            return string.Format(sqlTemplate, sbWhere.ToString(), sbWhereBranch.ToString());
        }

        protected override string GetSumSqlString()
        {
            // Sums the aliased columns, which already carry the sign flip for sell_way 'B'.
            return "SUM(sale_amt) AS sale_amt, SUM(real_amt) AS real_amt";
        }

        protected override string GetDefaultSort()
        {
            return "card_type, card_no, flow_no";
        }
    }

    #region DTO
    /// <summary>
    /// Property names match the query's aliases; oper_id holds the operator's name, and sale_amt
    /// and real_amt are signed.
    /// </summary>
    public class RptVipPlusPurchaseSaveDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string plus_no { get; set; }
        public string plus_name { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? real_amt { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string oper_id { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public string memo { get; set; }
    }
    #endregion
}
