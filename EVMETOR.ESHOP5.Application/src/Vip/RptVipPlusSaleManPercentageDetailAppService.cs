/*
 * Builds the SQL and parameters for a detail report on member plus-flow rows that have a positive
 * return_amt. Each row carries its branch, salesperson, card, card type and plus names, looked up
 * through correlated subqueries. The flow table is left-joined to member info so that flows whose
 * card has no member record still appear. GetSqlString adds a WHERE fragment only under the same
 * key-present, non-blank test that GetParams uses to add the matching @ parameter. Branch grant
 * filtering from GrantByBranch is always appended.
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
    /// <summary>
    /// 会员提成明细表
    /// </summary>
    public class RptVipPlusSaleManPercentageDetailAppService : BaseReportAppService<RptVipPlusSaleManPercentageDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // return_amt is exposed as dpfm_amt, and sale_amt as sale_money; GetSumSqlString and
            // the default sort refer to these aliases. Rows with return_amt zero or below are
            // never shown.
            string sql = @" SELECT 
	                                a.branch_no, branch_name=(SELECT branch_name FROM t_bd_branch_info WHERE branch_no=a.branch_no), 
	                                a.sale_man, sale_name=(SELECT sale_name FROM t_rm_saleman WHERE sale_id=a.sale_man), 
	                                a.sale_amt AS sale_money, a.return_amt AS dpfm_amt,
	                                card_type=(SELECT [type_name] FROM t_rm_vip_type WHERE [type_id]=a.card_type),
	                                a.real_amt,a.card_id, a.card_no, dbo.fn_getName_Tel_Show('0', v.vip_name) as vip_name, a.flow_no,
	                                a.plus_no, plus_name=(SELECT plus_name FROM t_rm_vip_plus WHERE plus_no=a.plus_no)
                                FROM t_rm_vip_plusflow a
                                LEFT JOIN t_rm_vip_info v ON a.card_id = v.card_id
                                WHERE a.return_amt > 0 {0}";
            StringBuilder strWhere = new StringBuilder();
            // These four tests repeat the ones in GetParams. If one condition is changed without
            // the other, the SQL refers to a parameter that was never declared, or a parameter is
            // declared but unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.sale_man LIKE @sale_man");
            }

            // Grant filtering is applied to alias "a" and column branch_no for every operator,
            // with no exception for any operator id.
            string grantby = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(grantby);
            var result = string.Format(sql, strWhere.ToString());
            return result;
        }

        /// <summary>
        /// 获取默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Orders by branch, then salesperson, then card, then flow number, so each
            // salesperson's flows appear together within a branch.
            return "branch_no, sale_man, card_id, flow_no";
        }

        /// <summary>
        /// Start and end dates are handled as in the other VIP reports. Branch and salesperson are
        /// passed through GetExactOrPartParam with false and are not given a trailing "%" by hand.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime sdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    sdate = date.Value;
                }
                list.Add(new SqlParameter("@beginDate", sdate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date of today or later is replaced by the caller's time when one is
                    // given. An earlier end date is extended to 23:59:59 so the whole day counts.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        edate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", edate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string val = conditions["branch_no"].ToObject<string>().Trim();
                // Matches the LIKE @branch_no clause added in GetSqlString, so exact or partial
                // matching comes only from GetExactOrPartParam.
                list.Add(new SqlParameter("@branch_no", GetExactOrPartParam(val, false)));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                string val = conditions["sale_man"].ToObject<string>().Trim();
                list.Add(new SqlParameter("@sale_man", GetExactOrPartParam(val, false)));
            }
            return list;
        }


        /// <summary>
        /// 获取总计的sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals three of the detail aliases; real_amt is included here but is absent from the
            // summary report's totals.
            return "SUM(sale_money) AS sale_money,SUM(real_amt) AS real_amt,SUM(dpfm_amt) AS dpfm_amt";
        }

    }

    /// <summary>
    /// 会员提成明细表 DTO
    /// </summary>
    public class RptVipPlusSaleManPercentageDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// Properties map to the detail query's aliases. card_type and the name fields hold names
        /// looked up by the query, not codes.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        //销售金额
        public decimal? sale_money { get; set; }
        //返现金额
        public decimal? dpfm_amt { get; set; }
        //实际提成
        public decimal? real_amt { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string flow_no { get; set; }
        public string plus_no { get; set; }
        public string plus_name { get; set; }
    }
}
