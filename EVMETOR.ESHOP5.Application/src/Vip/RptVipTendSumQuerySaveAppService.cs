/*
 * Reports recharges of member timed items by joining add-detail rows to conversion sheets, member,
 * branch, item, operator, salesman and remaining-quantity data. GetSqlString builds the SELECT and
 * fills its single placeholder with a WHERE fragment. That fragment comes from GetParams'
 * parameter list, member/branch grants and item grants. GetParams also supplies the values for
 * those conditions, while GetSumSqlString and GetDefaultSort give the totals and the order.
 * RptVipTendSumQuerySaveDTO receives one row per result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Both GetSqlString and GetParams read the same condition keys, so a new filter must be added
    /// to both.
    /// </summary>
    public class RptVipTendSumQuerySaveAppService : BaseReportAppService<RptVipTendSumQuerySaveDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipTendSumQuerySaveAppService()
            : base()
        {
            // The setting service is created here and only used to get the area-based card-type
            // restriction passed into the grant conditions.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 查询 SQL：会员计次项目的充值（充值记录与其转换单），条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // remain_qty is limit_qty minus real_qty from the member's item balance, with missing
            // values taken as 0: a limit of 10 with 3 used gives 7. The INNER JOINs drop rows
            // whose card or whose card's home branch has no record. pay_name takes only the first
            // payment row matching pay_way.
            string sql = @"SELECT  f.card_id, dbo.fn_getName_Tel_Show('0', c.vip_name) AS vip_name, e.item_no, b.item_name,
        e.old_qty, e.real_qty, ISNULL(n.limit_qty, 0) - ISNULL(n.real_qty, 0) AS remain_qty, e.old_amt, e.num1,
        pay_name = (SELECT TOP 1 pay_name FROM t_bd_payment_info WHERE pay_way = f.pay_way),
        a.oper_date, a.branch_no, d.branch_name, o.oper_name, ISNULL(m.sale_name, '') AS sale_man
FROM    t_rm_tend_add_detail a
        INNER JOIN t_rm_tend_vip_conver_detail e ON e.sheet_no = a.flow_no AND e.item_no = a.item_no
        INNER JOIN t_rm_tend_vip_conver_master f ON f.sheet_no = e.sheet_no
        INNER JOIN t_rm_vip_info c ON c.card_id = f.card_id
        INNER JOIN t_bd_branch_info bd ON bd.branch_no = c.branch_no
        LEFT JOIN t_bd_item_info b ON b.item_no = e.item_no
        LEFT JOIN t_bd_branch_info d ON d.branch_no = a.branch_no
        LEFT JOIN t_sys_operator o ON o.oper_id = f.oper_id
        LEFT JOIN t_rm_saleman m ON m.sale_id = f.sale_man_id
        LEFT JOIN t_rm_tend_vip_info n ON n.card_id = f.card_id AND n.item_no = e.item_no
WHERE   1=1 {0}";
            StringBuilder where = new StringBuilder();
            // GetParams is called with a null time only so that Append can build conditions from
            // its parameter list; the second, fresh builder is not kept.
            VipSaleReportWhere.Append(where, new StringBuilder(), GetParams(conditions, null));
            // Member and branch grant conditions are skipped for operator 1001. For every other
            // operator, the cross-branch flag passed is true when vip_otherbranch_qty is "0" or
            // unset.
            if (currentOperId != "1001")
            {
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // When SetItemGrant reports false, "1=2" makes the query return no rows instead of
            // unfiltered items.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // The WHERE text replaces {0} right after "1=1", so every appended fragment must begin
            // with its own AND.
            return string.Format(sql, where);
        }

        protected override string GetSumSqlString()
        {
            // Totals cover only real_qty and num1; the names must match the SELECT aliases.
            return "SUM(real_qty) AS real_qty,SUM(num1) AS num1";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime ?time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate =new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    beginDate = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end date of today or later uses the supplied time when there is one.
                    // Because GetSqlString passes null, the list it builds conditions from always
                    // ends at 23:59:59.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >=0 && time.HasValue)
                    {                        
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }
            
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch, item and card filters all become prefix matches by appending %.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }
    }

    /// <summary>
    /// Row shape for this report: property names match the SELECT aliases, and oper_date is
    /// serialized through EvmetorDateTimeConverter.
    /// </summary>
    public class RptVipTendSumQuerySaveDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? old_qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? remain_qty { get; set; }
        public decimal? old_amt { get; set; }
        public decimal? num1 { get; set; }
        public string pay_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_name { get; set; }
        public string sale_man { get; set; }
    }
}
