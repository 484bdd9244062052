/*
 * Builds the VIP card renewal report with payment methods: one row per renewal flow in
 * t_rm_vip_plusflow for each of its payment rows, joined to the card holder, card type, accepting
 * branch and salesperson. GetSqlString and GetParams read the same conditions dictionary with the
 * same presence-and-non-empty tests, so each @name the WHERE clause uses has a matching
 * SqlParameter. User filters fill the {0} slot of the query. Access restrictions for operators
 * other than "1001" fill the {1} slot. GetSumSqlString and GetDefaultSort name output column
 * aliases, and the DTO's property names equal those aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员卡续费表
    /// </summary>
    public class RptVipPlusPurchaseSavePayWayAppService : BaseReportAppService<RptVipPlusPurchaseSavePayWayDTO>
    {
        /// <summary>
        /// Gives the card-type list that limits which cards the current operator may see; it is
        /// created once per service instance in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusPurchaseSavePayWayAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Turns the request conditions into SQL parameters. A key is used only when it exists and
        /// its trimmed string is non-empty. Text filters get a trailing % so LIKE matches by
        /// prefix: card_id "8801" becomes "8801%" and matches any card id that starts with 8801.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the value parses to null, so the lower bound still admits
                // every row.
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtBegin = beginDate.Value;
                }
                lst.Add(new SqlParameter("@beginDate", dtBegin));
            }
            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used when the end date parses to null.
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by the time the caller passes in,
                    // so the report stops at that moment rather than at the end of the day. If no
                    // time is passed, the else branch below applies instead.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtEnd = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are stretched to the last whole second of that day.
                        // Midnight plus 23 h, 59 min and 59 s gives 23:59:59, so flows made during
                        // the end date pass f.oper_date <= @endDate.
                        DateTime dtTemp = endDate.Value;
                        DateTime dtTemp2 = dtTemp.AddHours(23);
                        dtEnd = dtTemp2.AddMinutes(59).AddSeconds(59);
                    }
                }
                lst.Add(new SqlParameter("@endDate", dtEnd));
            }
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //IC卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            //手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            //续费卡类型
            if (conditions.ContainsKey("plus_no") && !string.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@plus_no", conditions["plus_no"].ToObject<string>().Trim() + "%"));
            }
            //操作人
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //受理门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //受理门店类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This value is matched against t_bd_branch_info.branch_clsno by the correlated
                // subquery in GetSqlString, not against a column of the flow.
                lst.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //所属门店
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // Filters on the card's home branch (v.branch_no), while branch_no filters on the
                // branch that accepted the renewal (f.branch_no).
                lst.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            //所属导购员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            //营业员
            if (conditions.ContainsKey("sale_id"))
            {
                // Added whenever the key exists, even when its value is empty. The SQL refers to
                // @sale_id only when sale_flag is true for an operator other than "1001".
                lst.Add(new SqlParameter("@sale_id", Convert.ToString(conditions["sale_id"]) ?? ""));
            }
            return lst;
        }

        /// <summary>
        /// Fills the two WHERE slots of the query: {0} gets the user's filters and {1} gets the
        /// branch restriction. Each filter here must use the same test as its parameter in
        /// GetParams, or the query refers to a parameter that was never declared.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sale_amt and real_amt are negated when sell_way is 'B', so those flows subtract from
            // totals. t_rm_payflow is left-joined on flow_no, so a flow paid two ways gives two
            // rows, each with its own real_amt and payway_name. A flow with no payment row gets a
            // null real_amt. The oper_id column carries the operator's name.
            string tempSql = @"SELECT t.[type_name] as card_type, f.card_id, f.card_no, v.vip_name, v.mobile, f.flow_no, 
                            f.branch_no, b.branch_name,  f.memo,
                            sale_amt=(case f.sell_way when 'B' then -f.sale_amt else f.sale_amt end),
                            real_amt=(case f.sell_way when 'B' then - p.pay_amount else p.pay_amount end),
	                        f.plus_no, plus_name=(select top 1 plus_name from t_rm_vip_plus where plus_no = f.plus_no),
                            f.oper_date, oper_id=(SELECT oper_name FROM t_sys_operator WHERE oper_id = f.oper_id),
                            s.sale_id as sale_man,s.sale_name,f.begin_date,f.end_date,[pi].pay_name as payway_name
                            FROM t_rm_vip_plusflow f with(nolock)
                            INNER JOIN t_rm_vip_info v with(nolock) ON v.card_id = f.card_id
                            LEFT JOIN t_rm_vip_type t with(nolock) ON t.[type_id] = v.card_type
                            LEFT JOIN t_bd_branch_info b with(nolock) ON b.branch_no = f.branch_no 
                            LEFT JOIN t_rm_saleman s with(nolock) ON f.sale_man = s.sale_id
                            left join t_rm_payflow p with(nolock) on f.flow_no=p.flow_no
                            left join t_bd_payment_info [pi] with(nolock) on p.pay_way=[pi].pay_way and [pi].pay_flag='0'
                            WHERE 1=1 {0} {1}";
            // User filters and access rules are built separately so that string.Format can place
            // them in {0} and {1}.
            StringBuilder sbWheresql = new StringBuilder();
            StringBuilder sbAreasql = new StringBuilder();
            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND f.oper_date >= @beginDate ");
            }
            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND f.oper_date <= @endDate ");
            }
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.card_id LIKE @card_id");
            }
            //IC卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.card_no LIKE @card_no");
            }
            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.card_type LIKE @card_type");
            }
            //手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.mobile LIKE @mobile");
            }
            //续费卡类型
            if (conditions.ContainsKey("plus_no") && !string.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND f.plus_no LIKE @plus_no");
            }
            //操作人
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND f.oper_id LIKE @oper_id");
            }
            //受理门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND f.branch_no LIKE @branch_no");
            }
            //受理门店类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated subquery keeps flows whose accepting branch has a class number
                // starting with the given prefix.
                sbWheresql.Append(" AND f.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=f.branch_no AND branch_clsno LIKE @branch_clsno)");
            }
            //所属门店
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.branch_no LIKE @vipbranch_no");
            }
            //所属导购员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND (f.sale_man LIKE @sale_man)");
            }
            //只有管理员由可以看到此品牌会员卡消费记录
            if (currentOperId != "1001")
            {
                //连锁店
                string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //营业员只能查询自己发展的客户档案
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag true, only cards whose sale_id equals @sale_id are shown.
                    // When the conditions have no sale_id key, the filter becomes v.sale_id = ''
                    // and matches only cards with an empty sale_id.
                    sbWheresql.Append(conditions.ContainsKey("sale_id") ? " and( v.sale_id = @sale_id ) " : " and( v.sale_id = '' ) ");
                }
                else
                {
                    //取得当前操作员角色对应的可操作会员卡类别
                    string temp = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //总部
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //当前登陆帐号角色已经被定义了卡类型管理
                        if (!string.IsNullOrEmpty(temp))
                        {
                            sbWheresql.Append(" and v.card_type in (" + temp + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranchSql))
                        {
                            sbAreasql.Append(" AND b.branch_no IN(" + grantBranchSql + ")");
                        }
                        else
                        {
                            // With neither card types nor granted branches, 1=2 makes the query
                            // return no rows.
                            sbAreasql.Append(" AND 1=2");
                        }
                    }
                    //门店
                    else if (currentBranchNo != "0000")
                    {
                        //当前登陆帐号角色已经被定义了卡类型管理
                        if (!string.IsNullOrEmpty(temp))
                        {
                            sbWheresql.Append(" and v.card_type in (" + temp + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read with the indexer, so on this path and the one
                            // below the conditions must contain that key or a KeyNotFoundException
                            // is thrown.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // grantBranchSql is compared with = here, so it is spliced in as
                                // one scalar value. A row passes when its branch has isviponly
                                // '0', or when the first four characters of its branch number are
                                // a branch whose header equals that value, or the trade-type 1
                                // branch equal to it.
                                sbAreasql.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") ) )");
                            }
                            else
                            {//非总部非独立会员店 连锁总部管理所有连锁会员店
                                // Drops the isviponly '0' alternative and matches the full branch
                                // number against the same set of branches.
                                sbAreasql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbAreasql.Append(" AND b.isviponly='0'");
                            }
                            else
                            {
                                // Both conditions apply: the accepting branch must have isviponly
                                // '1' and also be one of the granted branches.
                                sbAreasql.Append(" AND b.isviponly='1'");
                                sbAreasql.Append(" AND b.branch_no IN(" + grantBranchSql + ")");
                            }
                        }
                    }
                }
            }
            // b comes from a left join on f.branch_no, so a flow whose accepting branch has no
            // t_bd_branch_info row has a null b.branch_no and fails any IN filter placed in {1}.
            return string.Format(tempSql, sbWheresql.ToString(), sbAreasql.ToString());
        }

        protected override string GetSumSqlString()
        {
            // Uses the real_amt alias of the SELECT, so the sum adds positive payments and the
            // negated amounts of 'B' flows together.
            return "SUM(real_amt) AS real_amt";
        }

        protected override string GetDefaultSort()
        {
            // Sort columns are output aliases of the SELECT, and card_type here is the type name.
            return "card_type, card_no, flow_no";
        }
    }

    #region 数据传输对象
    /// <summary>
    /// 会员卡续费表
    /// </summary>
    public class RptVipPlusPurchaseSavePayWayDTO : BaseReportDTO
    {
        /// <summary>
        /// Each property name equals a column alias in GetSqlString's SELECT; card_type holds the
        /// type name from t_rm_vip_type.
        /// </summary>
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
        /// <summary>
        /// Negative for flows whose sell_way is 'B'.
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// Amount of one payment row, so a flow with several payments spreads its amount over
        /// several rows.
        /// </summary>
        public decimal? real_amt { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        /// <summary>
        /// Holds the operator name looked up in t_sys_operator.
        /// </summary>
        public string oper_id { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Null when the flow has no payment row, or when its payment way has no t_bd_payment_info
        /// row with pay_flag '0'.
        /// </summary>
        public string payway_name { get; set; }
    }
    #endregion
}
