/*
 * Builds the warehouse direct delivery per-item report. GetSqlString turns the conditions into a
 * grouped SQL query over approved DO and DI sheets, GetParams builds the parameters that query
 * names, GetSumSqlString gives the totals row and GetDefaultSort the sort column. The condition
 * keys tie the two sides together: each WHERE fragment names a parameter that GetParams adds only
 * for a present, non-blank condition, so the two tests must agree, or the query names a parameter
 * that was never declared.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Per-item report for warehouse direct deliveries. The DTO type is shared with the direct
    /// delivery item-by-branch report.
    /// </summary>
    public class RptWhDirectDeliveryQueryItemAppService : RptDirectDeliveryBaseAppService<RptDirectDeliveryQueryItemBranchDTO>
    {
        /// <summary>
        /// The field is created with the service but is not used in this class.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSumSqlString()
        {
            // The aliases must match the DTO property names. This totals row also sums the
            // outgoing and incoming sale totals.
            return @"SUM(sale_total) AS sale_total, SUM(mosale_total) AS mosale_total,
SUM(misale_total) AS misale_total, SUM(mo_qty) AS mo_qty,
SUM(mo_amt) AS mo_amt, SUM(notax_mo_amt) AS notax_mo_amt,
SUM(mi_qty) AS mi_qty, SUM(mi_amt) AS mi_amt,
SUM(notax_mi_amt) AS notax_mi_amt, SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// branch_no is the alias of LEFT(m.branch_no, 4) in the select list, so sorting is by the
        /// four-character branch prefix, not the full branch number.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Applies the same date and prefix rules as the sheet summary. sheet_no keeps its hyphens
        /// here, and there is no trans_no filter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //define Params
            List<SqlParameter> paramList = new List<SqlParameter>();
            // The condition is read as a string and trimmed before any date parsing, so a key
            // holding only spaces adds no parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // A beginDate that does not parse to a date falls back to 1900-01-01.
                DateTime d1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    d1 = (DateTime)date;
                }
                // The parameter is added even when the 1900-01-01 fallback is used, because the
                // WHERE fragment for beginDate depends only on the condition being present.
                paramList.Add(new SqlParameter("@beginDate", d1));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // An endDate that does not parse to a date falls back to 9999-01-01, which leaves
                // the range open at the top.
                DateTime d2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // For today or a later date, the supplied time is used as the cutoff when one
                    // is given.
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // The time replaces the end of the day. For example, an end date of today
                        // with a time of 14:30 cuts off at 14:30 rather than at 23:59:59.
                        d2 = (DateTime)time;
                    }
                    else
                    {
                        // The end is extended to 23:59:59 of the chosen day, so records from that
                        // whole day are included.
                        d2 = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Like beginDate, @endDate is added whenever the condition is non-blank, whichever
                // value d2 ends up with.
                paramList.Add(new SqlParameter("@endDate", d2));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The prefix is matched against the full m.branch_no, while rows are grouped by
                // its first four characters. For example, input 00010 keeps only sheets whose
                // branch number starts with 00010, and those still appear under branch 0001.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This value is matched against the class of the joined branch e, which is the
                // sending branch for DO sheets and the receiving branch for DI sheets.
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Unlike the sheet summary, a hyphen in sheet_no is kept, so the pattern is the
                // trimmed text plus %.
                paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // This call runs on every request, unlike the condition parameters above. It comes
            // last, so its parameters are in the returned list together with the others.
            AddLoginBranchParam(paramList);
            return paramList;
        }

        /// <summary>
        /// 已审核直配出（DO）/入（DI）单按调出、调入分店（前 4 位）和商品汇总；列同直送调货商品汇总表，
        /// 分店与数据权限同直送调货类别统计报表
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} is filled by string.Format with the WHERE text, so any brace added to this
            // SQL must be doubled. sale_total sums both directions, and because the WHERE keeps
            // only DO and DI rows, it equals mosale_total plus misale_total. tax_amt adds the tax
            // share of DI lines and subtracts it for DO lines. For example, qty 2, valid_price
            // 11.3 and tax 0.13 give an amount of 22.6, a no-tax amount of 20 and a tax share of
            // 2.6, which a DO line adds as -2.6. The pro_code columns are in the GROUP BY because
            // the code-name subqueries read them.
            string tmpSql = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,
        branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,
        LEFT(m.d_branch_no, 4) AS d_branch_no ,
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,
        i.item_no , i.item_name , i.item_subno , i.item_clsno ,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = i.item_clsno ) AS item_clsname ,
        i.item_brand , ( SELECT item_brandname FROM t_bd_item_brand WHERE item_brand = i.item_brand ) AS item_brandname ,
        i.item_size , i.unit_no ,
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
        SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END) AS notax_mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END) AS notax_mi_amt ,
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info e ,
        t_bd_item_info i
WHERE 1=1 {0}
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),i.item_no,i.item_name,i.item_subno,i.item_clsno,i.item_brand,i.item_size,i.unit_no,
         i.pro_code1,i.pro_code2,i.pro_code3,i.pro_code4,i.pro_code5,i.pro_code6";

            // The FROM clause joins the tables with commas, so these first fragments are the join
            // conditions. The e join keeps a DO row only when the first four characters of the
            // sending branch match a branch record, and a DI row only when the first four
            // characters of the receiving branch match one. Sheets of any other trans_no are
            // dropped.
            var where = new StringBuilder();
            where.Append(" AND m.sheet_no = d.sheet_no");
            where.Append(" AND m.approve_flag = '1'");
            where.Append(" AND ((m.trans_no = 'DO' AND ( LEFT(m.branch_no, 4)  = e.branch_no )) OR (m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = e.branch_no) ) ");
            where.Append(" AND d.item_no = i.item_no");
            // beginDate and endDate compare against m.work_date, and endDate is inclusive because
            // of the time set in GetParams.
            if (HasCondition(conditions, "beginDate")) where.Append(" AND m.work_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND m.work_date <= @endDate ");
            // Both sheet_no and branch_no use LIKE with the trailing % added in GetParams, so they
            // act as prefix filters.
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND m.sheet_no LIKE @sheet_no");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND m.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "d_branch_no")) where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            // This filter uses e, not m, so branch_clsno filters by the sending branch for DO
            // sheets and by the receiving branch for DI sheets.
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND e.branch_clsno LIKE @branch_clsno");
            // The item filters apply to i, which is joined to the sheet detail rows through
            // d.item_no.
            if (HasCondition(conditions, "item_no")) where.Append(" AND i.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");

            // The grant clause is appended after all condition filters, and before the WHERE text
            // is inserted into the template.
            AppendDirectDeliveryGrant(where, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // The whole WHERE text, joins included, goes into {0}, right after WHERE 1=1, so every
            // fragment has to begin with AND.
            return string.Format(tmpSql, where);
        }
    }
}
