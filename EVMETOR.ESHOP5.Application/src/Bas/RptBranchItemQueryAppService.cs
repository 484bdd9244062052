/*
 * Builds the SQL and parameters for a report that lists one row per branch price record joined to
 * its item record. GetSqlString adds a filter clause for each non-blank condition. For operators
 * other than "1001", and for logins other than a "0000" login without area, it also limits rows to
 * granted branches. GetParams supplies the matching LIKE values. Has and GetParams test the same
 * keys in the same way, so every @name placed in the WHERE text gets a parameter. The overrides
 * also give an empty totals query and item_no as the default sort column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 门商品资料查询 的应用服务
    /// </summary>
    public class RptBranchItemQueryAppService : BaseReportAppService<RptBranchItemQueryDTO>
    {

        /// <summary>
        /// 门店价格（t_pc_branch_price，每门店每商品一行）与商品档案：价格取门店价（最低限价取档案），门店状态 sale_flag 取门店价
        /// （无则 '0'），促销标记先门店价、再档案、无则 '1'（同商品资料查询的取法）。会员价2~5 的原价/新价是调价单明细的列，
        /// 没有文件说明门店商品行取哪张调价单，为空。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each filter starts with " AND" so it can follow the fixed "WHERE 1=1" at the end of
            // the query. With no conditions the builder stays empty, and only the branch limit
            // below can narrow the rows.
            StringBuilder where = new StringBuilder();
            // 与 GetParams 的判断一致
            if (Has(conditions, "supcust_no")) where.Append(" AND a.main_supcust LIKE @supcust_no");
            if (Has(conditions, "branch_no")) where.Append(" AND bp.branch_no LIKE @branch_no");
            if (Has(conditions, "item_no")) where.Append(" AND a.item_no LIKE @item_no");
            if (Has(conditions, "item_clsno")) where.Append(" AND a.item_clsno LIKE @item_clsno");
            if (Has(conditions, "item_subno")) where.Append(" AND a.item_subno LIKE @item_subno");
            // Operator "1001" and a "0000" login that is not an area login skip the branch limit.
            // Every other login sees only branches in the granted list, and an empty list appends
            // " AND 1=2", which returns no rows.
            if (currentOperId != "1001" && !(currentBranchNo == "0000" && !isAreaLogin))
            {
                // The returned text is placed directly inside IN(...), so it has to already be a
                // list in SQL form.
                string grant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                where.Append(string.IsNullOrEmpty(grant) ? " AND 1=2" : " AND bp.branch_no IN(" + grant + ")");
            }
            // The INNER JOIN keeps only branch price rows whose item exists in the item table. The
            // six LEFT JOINs to t_bd_base_code, keyed by type S1 to S6, leave the pro_code names
            // NULL when no code matches. CONVERT style 23 turns the build and modify dates into
            // yyyy-mm-dd text.
            return @"SELECT a.item_picture, a.item_no, a.item_subno, a.item_size, a.item_name, a.item_subname,
                bp.branch_no, dbo.fn_get_branch_name(bp.branch_no) AS branch_name,
                bp.price, bp.sale_price, bp.base_price, bp.vip_price, bp.scheme_price, a.sale_min_price,
                bp.vip_price2, bp.vip_price3, bp.vip_price4, bp.vip_price5,
                CAST(NULL AS decimal(16,4)) AS old_vip2, CAST(NULL AS decimal(16,4)) AS new_vip2, CAST(NULL AS decimal(16,4)) AS old_vip3, CAST(NULL AS decimal(16,4)) AS new_vip3,
                CAST(NULL AS decimal(16,4)) AS old_vip4, CAST(NULL AS decimal(16,4)) AS new_vip4, CAST(NULL AS decimal(16,4)) AS old_vip5, CAST(NULL AS decimal(16,4)) AS new_vip5,
                a.item_brand, a.item_clsno, a.product_area, a.unit_no, a.measure_flag, a.item_sup_flag, ISNULL(bp.sale_flag, '0') AS sale_flag,
                a.combine_sta, a.purchase_tax, a.sale_tax, a.vip_acc_flag, a.vip_acc_num, ISNULL(ISNULL(bp.promote_flag, a.promote_flag), '1') AS promote_flag,
                a.item_stock, a.en_gift, a.change_price, a.en_dis, a.branch_price,
                s1.code_name AS pro_code1, s2.code_name AS pro_code2, s3.code_name AS pro_code3,
                s4.code_name AS pro_code4, s5.code_name AS pro_code5, s6.code_name AS pro_code6,
                a.new_oper_id AS build_man, CONVERT(VARCHAR(15), a.build_date, 23) AS build_date,
                a.modify_oper_id AS last_modi_man, CONVERT(VARCHAR(15), a.modify_date, 23) AS modify_date
            FROM t_pc_branch_price bp
            INNER JOIN t_bd_item_info a ON a.item_no = bp.item_no
            LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = a.pro_code1
            LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = a.pro_code2
            LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = a.pro_code3
            LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = a.pro_code4
            LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = a.pro_code5
            LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = a.pro_code6
            WHERE 1=1" + where;
        }

        private static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            // A key counts only when it is present and its trimmed value is not empty, so "  " is
            // treated as no filter.
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        /// <summary>
        /// An empty string means this report has no totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
           // item_no is given as the default sort column.
           return "item_no";
        }

        /// <summary>
        /// Supplier, branch, class and sub-barcode filters match by prefix. Item number is matched
        /// anywhere in the code, because it is wrapped in "%" on both sides.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // The parameter names must match those GetSqlString writes into the WHERE text. The
            // order of the list does not matter for named SqlClient parameters.
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            { // 供应商编号
                // The value is trimmed before "%" is appended, so input "S01 " becomes "S01%" and
                // matches any supplier code starting with "S01".
                ps.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            { // 门店编号
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            { //商品编码
                // A leading "%" lets the value match in the middle of a code, for example "23"
                // matches "01234".
                ps.Add(new SqlParameter("@item_no", "%"+ conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            { // 商品分类编号
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            { // 副条码编码
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim()+ "%"));
            }
           

            // When no condition is set, the list is empty, which matches a WHERE clause with no @
            // names.
            return ps;
        }

    }
}
