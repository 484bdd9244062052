/*
 * Builds a member referral-commission report from commission result rows, totalled per branch and
 * per referring member. GetSqlString turns each non-blank condition into a parameterised filter
 * and, for operators other than 1001, limits rows to the operator's granted branches. GetParams
 * supplies the values for those filters under the same presence test, so each placeholder added to
 * the SQL gets a matching parameter. GetSumSqlString gives the total columns over the result, and
 * GetDefaultSort orders by card_id.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 查询会员返利
    /// </summary>
    public class RptVipFenxiaoTichengQueryTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryTichengDTO>
    {
        private IVipSettingService _sysVipSet; 
        public RptVipFenxiaoTichengQueryTichengAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Gives total-row expressions over the columns this query returns; the rate is recomputed
        /// from the summed amounts rather than added up from row rates.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The rate falls back to 1 when total sales are 0, which avoids dividing by zero; for
            // example, a deduction of 30 on sales of 600 gives 0.05.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(deduct_amt) AS deduct_amt,
sum(up_father1_deduct_amt) as up_father1_deduct_amt,
sum(up_father2_deduct_amt) as up_father2_deduct_amt,
(case  when SUM(sale_amt)=0 then 1 else SUM(deduct_amt)/SUM(sale_amt) end) as  deduct_rate";
        }

        /// <summary>
        /// 分销提成结果按门店与推荐会员汇总（同品牌、类别提成报表，不分商品）；一级、二级上线提成按推荐层级分列
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Commission is credited to the referring member (referer_id joined to card_id), not
            // to the buyer. Inner joins drop result rows with no matching branch, item, member or
            // member type. Level 1 and level 2 amounts get separate columns, while deduct_amt
            // counts every level. For example, rows at levels 1, 2 and 3 with 10, 4 and 1 give a
            // deduct_amt of 15, a level-1 column of 10 and a level-2 column of 4. {0} takes the
            // filter text, and WHERE 1=1 lets each filter start with AND.
            string sql = @"SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    dbo.fn_getName_Tel_Show('0',t_rm_vip_info.vip_name) as vip_name,t_rm_vip_type.[type_name] as card_type,
		    SUM(sale_qty) as sale_qty,SUM(t_vip_fa_plan_result.sale_amt) as sale_amt,
		    SUM(deduct_amt) as deduct_amt,
		    deduct_rate=(case when SUM(isnull(t_vip_fa_plan_result.sale_amt,0))=0 then 1 else SUM(deduct_amt)/ SUM(isnull(t_vip_fa_plan_result.sale_amt,0)) end),
            up_father1_deduct_amt=sum(case t_vip_fa_plan_result.vip_referer_level when 1 then isnull(t_vip_fa_plan_result.deduct_amt,0) else 0 end),
            up_father2_deduct_amt=sum(case t_vip_fa_plan_result.vip_referer_level when 2 then isnull(t_vip_fa_plan_result.deduct_amt,0) else 0 end)
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1 {0}
        GROUP BY t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,t_rm_vip_info.vip_name,t_rm_vip_type.[type_name]";
            StringBuilder where = new StringBuilder();
            // A condition counts only if its key is present and its text is not blank after
            // trimming; GetParams repeats this test, so filters and parameters stay in step.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) where.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate");
            if (has("endDate")) where.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate");
            // These LIKE filters get their wildcards from GetParams: a prefix match for most keys,
            // and a contains match for plan_no.
            if (has("branch_no")) where.Append(" AND t_vip_fa_plan_result.branch_no LIKE @branch_no");
            if (has("item_no")) where.Append(" AND t_vip_fa_plan_result.item_no LIKE @item_no");
            if (has("item_clsno")) where.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            if (has("item_brand")) where.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            // Member type is compared exactly, without wildcards.
            if (has("vip_type")) where.Append(" AND t_rm_vip_info.card_type=@vip_type");
            if (has("card_id")) where.Append(" AND t_vip_fa_plan_result.referer_id LIKE @card_id");
            if (has("card_no")) where.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            if (has("plan_no")) where.Append(" AND t_vip_fa_plan_result.plan_no LIKE @plan_no");
            // 状态：直接比较 Fa_status，'ALL' 不限
            if (has("status")) where.Append(" AND (isnull(t_vip_fa_plan_result.Fa_status,'0')=@status or @status='ALL')");
            // Only operator 1001 sees every branch; every other operator is limited by the first
            // four characters of branch_no.
            if (currentOperId != "1001")
            {
                // The grant list is pasted into IN(...) as it is. An empty list adds 1=2, so the
                // report returns no rows instead of all rows.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                where.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(t_vip_fa_plan_result.branch_no,4) IN(" + grantBranch + ")");
            }
            // string.Format is used on the SQL text, so any literal brace added to the query would
            // have to be doubled.
            return string.Format(sql, where.ToString());
        }

        /// <summary>
        /// Used when no other sort is given; card_id is one of the grouped output columns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id";
        }
        /// <summary>
        /// Produces one parameter for each filter that GetSqlString added, trimming the values and
        /// adding LIKE wildcards where needed.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var prams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not convert to a date value, the lower bound stays at this
                // early default, which leaves no lower limit in effect.
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    from = beginDate.Value;
                }
                prams.Add(new SqlParameter("@beginDate", from));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // This far-future default leaves the range open when the end date gives no value.
                DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)//如果结束日期为当天，把往前的时间推迟到昨天
                {
                    // If the end date is today or later and a cutoff time is given, that time
                    // becomes the upper bound. Otherwise the bound is the end date's midnight plus
                    // 23:59:59, which covers the whole day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                prams.Add(new SqlParameter("@endDate", to));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // A prefix match: an item code of A01 becomes A01%.
                prams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // Passed without wildcards to match the equality test in the SQL.
                prams.Add(new SqlParameter("@vip_type",  conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Unlike the other keys, the plan number is wrapped on both sides, so it matches
                // anywhere in the plan code.
                prams.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                // Passed as typed; the SQL compares it exactly, and ALL turns the status test off.
                prams.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim()));
            }
            return prams;
        }
        /// <summary>
        /// Reports whether a supplier or customer row exists with exactly this number and flag;
        /// null arguments are searched as empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Opens a new repository on each call.
            EvmetorRepository repository = new EvmetorRepository();
            var sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var list = repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            // Any number of matches, including duplicates, gives true.
            if (list.Count == 0) return false;
            else return true;
        }
    }

    /// <summary>
    /// 会员分销提成DTO
    /// </summary>
    public class RptVipFenxiaoTichengQueryTichengDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names match the column aliases of the report query.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// Ratio of the summed deduction to summed sales for the row, set to 1 when sales are zero.
        /// </summary>
        public decimal? deduct_rate { get; set; }
        public decimal? deduct_amt { get; set; }
        /// <summary>
        /// Commission at referral level 1 only; the level-2 field below holds level 2 only.
        /// </summary>
        public decimal? up_father1_deduct_amt { get; set; }
        public decimal? up_father2_deduct_amt { get; set; }
    }
}
