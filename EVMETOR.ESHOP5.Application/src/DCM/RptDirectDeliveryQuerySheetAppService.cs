/*
 * Produces a per-sheet direct-delivery report from approved DO (shipped) and DI (received) sheets.
 * GetSqlString joins sheet master, detail, branch and item rows and groups them by sheet. It
 * splits quantities and amounts into shipped (mo_) and received (mi_) columns with tax-excluded
 * variants and a net tax figure. GetParams supplies parameters for the optional conditions that
 * GetSqlString tests with HasCondition, then calls AddLoginBranchParam. The permission text comes
 * from AppendDirectDeliveryGrant in the base class.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配清单查询
    /// </summary>
    public class RptDirectDeliveryQuerySheetAppService : RptDirectDeliveryBaseAppService<RptDirectDeliveryQuerySheetDTO>
    {
        public RptDirectDeliveryQuerySheetAppService()
        {
        }
        private ISysSettingService sysSetSrv = new SysSettingService();


        /// <summary>
        /// 获取SQL条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every key tested here must match a HasCondition test in GetSqlString. Otherwise a
            // placeholder is left without a parameter, or a parameter is passed unused.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the date converts to null, the default of 1900-01-01 leaves the lower bound
                // open.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    bd = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", bd));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime ed = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end day is today or later and a time is supplied, the bound is that
                    // moment. Otherwise it is that day at 23:59:59. An unreadable end date falls
                    // back to 9999-01-01.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        ed = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", ed));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes each LIKE a prefix match: "01" matches "0101".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // trans_no is matched exactly. Choosing 'DO' leaves only shipped rows, so every
                // mi_ column comes out 0, and 'DI' does the reverse.
                result.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // The login-branch parameter is appended after all condition parameters.
            AddLoginBranchParam(result);
            return result;
        }

        /// <summary>
        /// 获取汇总字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each name must be a column produced by GetSqlString's SELECT, because these sums run
            // over that result.
            string sumSqlString = @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
            return sumSqlString;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 按单据汇总已审核的直配出（DO）/入（DI）单：表、连接、条件与数据权限同直送调货类别统计报表
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Tax is taken out of tax-inclusive amounts. Example: real_qty 2, valid_price 11.3,
            // tax 0.13 gives an amount of 22.6, tax of 22.6 × 0.13 / 1.13 = 2.6 and a no-tax
            // amount of 20. tax_amt adds +2.6 for a DI line and −2.6 for a DO line, so it nets
            // received tax against shipped tax.
            string tmpSql = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        m.sheet_no , m.voucher_no , m.order_status , m.approve_flag , m.work_date , m.memo ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty , --调出数量  
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
        SUM(CASE m.trans_no 
              WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt , --税额
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END) AS notax_mi_amt ---调入不含税金额
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
		t_bd_branch_info e,
		t_bd_item_info i 
WHERE 1=1 {0}
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),m.sheet_no,m.voucher_no,m.order_status,m.approve_flag,m.work_date,m.memo ";

            // The fixed conditions turn the comma joins into real joins: detail rows by sheet_no,
            // item rows by item_no. Branch e is the shipping branch for DO sheets and the
            // receiving branch for DI sheets, matched on the first four characters. approve_flag
            // must equal '1', so sheets with a null flag are left out.
            var where = new System.Text.StringBuilder();
            where.Append(" AND m.sheet_no = d.sheet_no");
            where.Append(" AND m.approve_flag = '1'");
            where.Append(" AND ((m.trans_no = 'DO' AND ( LEFT(m.branch_no, 4)  = e.branch_no )) OR (m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = e.branch_no) ) ");
            where.Append(" AND d.item_no = i.item_no");
            // Dates filter work_date, the same column the report shows.
            if (HasCondition(conditions, "beginDate")) where.Append(" AND m.work_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND m.work_date <= @endDate ");
            if (HasCondition(conditions, "trans_no")) where.Append(" AND m.trans_no = @trans_no");
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND m.sheet_no LIKE @sheet_no");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND m.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "d_branch_no")) where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            // branch_clsno tests branch e, so it applies to the shipper on DO sheets and to the
            // receiver on DI sheets.
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND e.branch_clsno LIKE @branch_clsno");
            if (HasCondition(conditions, "item_no")) where.Append(" AND i.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");

            // The grant conditions are appended to the same builder after every filter. They
            // therefore land in the WHERE before GROUP BY.
            AppendDirectDeliveryGrant(where, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // The builder becomes the single {0} slot after "WHERE 1=1", which is why every
            // fragment starts with AND.
            return string.Format(tmpSql, where);
        }
    }
}
