/*
 * Builds a purchase detail report with one row per line of approved purchase-in (PI) and
 * purchase-return (RO) sheets, and defines the row type it fills. GetSqlString produces the row
 * query with optional AND filters, and GetParams produces the named parameters those filters refer
 * to. Both test each condition key with the same non-blank rule, so the clauses and parameters
 * stay paired. GetSumSqlString supplies the columns to total, and GetDefaultSort gives the
 * fallback ordering. Result columns map onto RptPurchaseDetailQueryDTO by alias name.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购明细汇总查询Application服务
    /// </summary>
    public class RptPurchaseDetailQueryAppService : BasePurchaseReportAppService<RptPurchaseDetailQueryDTO>
    {
        /// <summary>
        /// Returns only the aggregate column list, with no SELECT keyword, so the base query can
        /// splice it in. Every alias must match a decimal property on RptPurchaseDetailQueryDTO, or
        /// the summed value is not mapped.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" sum(in_qty) as in_qty,sum(in_large_qty) as in_large_qty,sum(in_amt) as in_amt,
                      sum(ret_qty) as ret_qty,sum(ret_large_qty) as ret_large_qty,sum(ret_amt) as ret_amt
                   ";
        }

        /// <summary>
        /// 已审核采购入库（PI）与采购退货（RO）单的明细逐行；退货数量金额取正（同采退报表）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each sheet line fills either the in_* columns or the ret_* columns, and the other
            // set is 0. For RO the stored quantity is negated, so real_qty -3 at price 10 gives
            // ret_qty 3 and ret_amt 30, with in_qty 0. The price columns have no ELSE, so they are
            // NULL on the other type's rows. The inner join to t_bd_item_info drops lines whose
            // item has no row there. The barcode, colour and size joins are LEFT, so those names
            // are NULL when nothing matches. The {0} receives the filter text from string.Format,
            // so any literal brace added to this SQL must be doubled.
            string sql = @"SELECT m.sheet_no, a.item_clsno, item_clsname = (select item_clsname from t_bd_item_cls where item_clsno = a.item_clsno),
        m.branch_no, branch_name = (select branch_name from t_bd_branch_info where branch_no = m.branch_no),
        a.item_no, a.item_name, a.item_subno, d.item_barcode,
        brand_name = (select top 1 item_brandname from t_bd_item_brand where item_brand = a.item_brand),
        a.item_size, a.unit_no,
        CASE m.trans_no WHEN 'PI' THEN d.real_qty ELSE 0 END AS in_qty,
        CASE m.trans_no WHEN 'PI' THEN d.large_qty ELSE 0 END AS in_large_qty,
        CASE m.trans_no WHEN 'PI' THEN d.valid_price END AS in_price,
        CASE m.trans_no WHEN 'PI' THEN d.real_qty * d.valid_price ELSE 0 END AS in_amt,
        CASE m.trans_no WHEN 'RO' THEN -d.real_qty ELSE 0 END AS ret_qty,
        CASE m.trans_no WHEN 'RO' THEN -d.large_qty ELSE 0 END AS ret_large_qty,
        CASE m.trans_no WHEN 'RO' THEN d.valid_price END AS ret_price,
        CASE m.trans_no WHEN 'RO' THEN -d.real_qty * d.valid_price ELSE 0 END AS ret_amt,
        CASE m.trans_no WHEN 'PI' THEN d.send_qty ELSE -d.send_qty END AS give_qty,
        m.oper_date, m.work_date, d.memo, m.memo AS sheetMemo,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id = a.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id = a.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id = a.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id = a.pro_code4) as pro_code4,
        (select season_name from t_bd_season_code where season_id = a.season_no) as season_name, a.year_no,
        cc.color_name, sc.size_name, m.supcust_no, dbo.fn_get_sup_name(m.supcust_no,'S') AS sup_name
FROM    t_pm_sheet_detail d JOIN t_pm_sheet_master m ON d.sheet_no = m.sheet_no JOIN t_bd_item_info a ON a.item_no = d.item_no
        LEFT JOIN t_bd_item_barcode bc ON bc.item_no = d.item_no AND bc.item_barcode = d.item_barcode
        LEFT JOIN t_bd_color_code cc ON cc.color_id = bc.color_id LEFT JOIN t_bd_size_code sc ON sc.size_id = bc.size_id
WHERE   m.trans_no IN ('PI','RO') AND m.approve_flag = '1' {0}";
            StringBuilder sqlWhere = new StringBuilder();
            // This test matches the one GetParams uses for each key. A clause added here without a
            // parameter under the same test leaves an undeclared @ variable in the SQL. A key
            // present with a JSON null makes Trim throw.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sqlWhere.Append(" AND m.work_date >= @beginDate");
            if (has("endDate")) sqlWhere.Append(" AND m.work_date <= @endDate");
            if (has("branch_no")) sqlWhere.Append(" AND m.branch_no LIKE @branch_no");
            if (has("item_no")) sqlWhere.Append(" AND a.item_no LIKE @item_no");
            if (has("item_clsno")) sqlWhere.Append(" AND a.item_clsno LIKE @item_clsno");
            if (has("item_brand")) sqlWhere.Append(" AND a.item_brand LIKE @item_brand");
            if (has("supcust_no")) sqlWhere.Append(" AND m.supcust_no = @supcust_no");
            // Compares the first four characters of the sheet's branch with branch numbers whose
            // class code starts with the given area prefix.
            if (has("branch_area")) sqlWhere.Append(" AND LEFT(m.branch_no,4) IN(SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area)");
            if (has("sheet_no")) sqlWhere.Append(" AND m.sheet_no LIKE @sheet_no");
            // Because the base WHERE already limits trans_no to PI and RO, a value of "P" selects
            // only purchase-in lines and "R" only returns.
            if (has("trans_no")) sqlWhere.Append(" AND m.trans_no LIKE @trans_no");
            if (has("item_barcode")) sqlWhere.Append(" AND d.item_barcode LIKE @item_barcode");
            if (has("season_id")) sqlWhere.Append(" AND a.season_no LIKE @season_id");
            if (has("year_no")) sqlWhere.Append(" AND a.year_no LIKE @year_no");
            // Operator "1001" skips the branch restriction entirely and sees every branch.
            if (currentOperId != "1001")
            {
                // The result is concatenated into the SQL text rather than passed as a parameter,
                // so it must already be a valid IN list. An empty result appends 1=2, so the query
                // returns no rows rather than every row.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                sqlWhere.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(m.branch_no,4) IN(" + grantBranch + ")");
            }
            // The WHERE fragments are spliced into the {0} slot. With no filters and operator
            // "1001" the slot is empty and only the PI/RO and approval tests remain.
            return string.Format(sql, sqlWhere.ToString());
        }

        /// <summary>
        /// Builds one SqlParameter per non-blank condition; absent or whitespace-only keys add
        /// nothing. Most text filters get a trailing "%" for prefix matching, so "01" matches
        /// "0101" and "01A".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> p = new List<SqlParameter>();

            // ToObject<string>() on a JSON null gives null, and Trim() on it would throw, so a
            // present key with a null value is not handled here.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Converts the same token a second time as a nullable date. The blank check above
                // only guarantees a non-empty string, not a date.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A non-blank value that does not convert to a date falls back to 1900-01-01, so
                // the range stays open at the start.
                var beginDue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDue = beginDate.Value;
                }
                // Only @beginDate is added here, matching the "m.work_date >= @beginDate" clause
                // that GetSqlString adds under the same condition.
                p.Add(new SqlParameter("@beginDate", beginDue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // A non-blank value that does not convert to a date leaves 9999-01-01, an open
                // upper bound.
                var endDue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For today or a future day the supplied time, when given, becomes the upper
                    // bound; otherwise the bound is the last second of that day. Example:
                    // 2023-05-10 becomes 2023-05-10 23:59:59.
                    if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // The time argument comes from the caller. It replaces the end of day only
                        // when the chosen end date is not before today.
                        endDue = time.Value;
                    }
                    else
                    {
                        endDue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                // @endDate is compared with m.work_date using <=, so the bound is inclusive.
                p.Add(new SqlParameter("@endDate", endDue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on branch: "01" finds branches "01", "0101" and so on.
                p.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Trimmed once and reused, so the bracket test below works on the value without
                // surrounding spaces.
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();

                // A value such as "[S001]Name" keeps only the code between the brackets, "S001".
                // Unlike the other filters, no "%" is appended, so the supplier match is exact. If
                // ']' came before the first character the Substring length would be negative, but
                // IndexOf('[') == 0 makes ']' at least the second character.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // A plain code with no leading bracket is passed as typed, so a partial code
                    // matches nothing.
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area prefix is matched against branch_clsno in the subquery that
                // GetSqlString adds.
                p.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                var sheet_no = conditions["sheet_no"].ToObject<string>().Trim();
                // Dashes are removed before the prefix match, so "PI-2023-01" is searched as
                // "PI202301%".
                if (sheet_no.Contains('-'))
                {
                    sheet_no = sheet_no.Replace("-", "");
                }
                p.Add(new SqlParameter("@sheet_no", sheet_no + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes a one-letter type such as "R" select a whole sheet type.
                p.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Barcode filters apply to the barcode stored on the sheet line (d.item_barcode),
                // not the barcode table.
                p.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Matched against the item's season_no column, although the key is named
                // season_id.
                p.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Year is matched as text by prefix, so "202" matches every year beginning with
                // those digits.
                p.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            // Parameters are bound by name, so their order in the list does not matter, only that
            // each referenced name is present.
            return p;
        }


        /// <summary>
        /// 检查供应商编码是否为有效编码
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Runs a raw parameterised query through the repository; null arguments become empty
            // strings, so a null code matches only rows with an empty code. Returns true when at
            // least one row matches both code and flag.
            EvmetorRepository dao = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // SqlQuery maps result columns to the entity's properties by name and materialises
            // every matching row. Only the count is used afterwards.
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> supcustList = dao.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            // Any number of matches above zero gives true, so duplicate supplier rows are still
            // treated as valid.
            if (supcustList.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used when the caller gives no sort; sheet then item keeps the lines of one sheet
        /// together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // The names refer to result column aliases from GetSqlString, so they stay valid as
            // long as those aliases are kept.
            return "sheet_no asc,item_no asc";
        }
    }

    /// <summary>
    /// 采购明细汇总查询DTO
    /// </summary>
    public class RptPurchaseDetailQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names must equal the SQL column aliases exactly, including case-style names
        /// such as sheetMemo, or the column is left unmapped and the property stays null.
        /// </summary>
        public string sheet_no { set; get; }
        public string item_clsno { set; get; }
        public string item_clsname { set; get; }
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string item_no { set; get; }
        public string item_name { set; get; }
        public string item_subno { set; get; }
        public string item_barcode { set; get; }
        public string brand_name { set; get; }
        public string item_size { set; get; }
        public string unit_no { set; get; }
        /// <summary>
        /// Quantities and amounts are nullable because the query can return NULL, for example
        /// in_price on RO rows.
        /// </summary>
        public decimal? in_qty { set; get; }
        public decimal? in_large_qty { set; get; }
        public decimal? in_price { set; get; }       
        public decimal? in_amt { set; get; }
        public decimal? ret_qty { set; get; }
        public decimal? ret_large_qty { set; get; }
        public decimal? ret_price { set; get; }
        public decimal? ret_amt { set; get; }
        /// <summary>
        /// give_qty is not in GetSumSqlString, so it is returned per row but not totalled.
        /// </summary>
        public decimal? give_qty { set; get; }
        /// <summary>
        /// The converter controls how this date is written to and read from JSON, in place of the
        /// serializer default.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { set; get; }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? work_date { set; get; }
        public string memo { set; get; }
        public string sheetMemo { set; get; }
        public string pro_code1 { set; get; }
        public string pro_code2 { set; get; }
        public string pro_code3 { set; get; }
        public string pro_code4 { set; get; }
        public string season_name { set; get; }
        public string year_no { set; get; }
        public string color_name { set; get; }
        public string size_name { set; get; }

        /// <summary>
        /// Holds the bare supplier code from the sheet master. The display name is resolved
        /// separately into sup_name by fn_get_sup_name.
        /// </summary>
        public string supcust_no { set; get; }     
        public string sup_name { set; get; }
      
    }

}
