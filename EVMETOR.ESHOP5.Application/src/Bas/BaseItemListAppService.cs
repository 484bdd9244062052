/*
 * Reads item master data for listing and export: a total row count, an operator's saved column
 * layout, and pages of rows. Query builds its select list only from known field names, each mapped
 * to a fixed SQL expression. An inner query numbers all items by item_no, and the outer query
 * keeps only the requested window and the requested aliases.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class BaseItemListAppService : BaseAppService
    {
        /// <summary>
        /// 获取商品总数
        /// </summary>
        /// <returns></returns>
        public int GetItemRowCount()
        {

            string sql = "SELECT COUNT(1) FROM t_bd_item_info WITH(NOLOCK)";
            // COUNT always returns one row, so First does not fail on an empty table; it yields 0.
            return Repository.Database.SqlQuery<int>(sql).First();
        }

        /// <summary>
        /// 操作员保存的商品档案列设置，没有时为 null
        /// </summary>
        public t_sys_columns GetColumnSettting(string operId)
        {
            return Repository.t_sys_columns.AsNoTracking().FirstOrDefault(c => c.oper_id == operId);
        }

        /// <summary>
        /// 商品档案导出列（字段名 → 取值表达式）；自定义属性 pro_code1…15 取其编码名称
        /// </summary>
        private static readonly Dictionary<string, string> ItemColumns = new Dictionary<string, string>
        {
            { "item_no", "a.item_no" }, { "item_name", "a.item_name" }, { "item_subname", "a.item_subname" },
            { "item_subno", "a.item_subno" }, { "item_rem", "a.item_rem" }, { "item_clsno", "a.item_clsno" },
            { "item_clsname", "c.item_clsname" }, { "item_brand", "a.item_brand" }, { "brand_name", "d.item_brandname" },
            { "price", "a.price" }, { "base_price", "a.base_price" }, { "scheme_price", "a.scheme_price" },
            { "sale_price", "a.sale_price" }, { "vip_price", "a.vip_price" },
            { "avg_rate", "(CASE WHEN ISNULL(a.sale_price, 0) = 0 THEN 0 ELSE (a.sale_price - a.price) / a.sale_price END)" },
            { "sale_flag", "(CASE a.sale_flag WHEN '0' THEN '正常' WHEN '1' THEN '停售' WHEN '2' THEN '淘汰' WHEN '3' THEN '停购' END)" },
            { "year_no", "a.year_no" }, { "season_name", "t3.season_name" },
            { "age_name", "(SELECT age_name FROM t_bd_age_group WHERE age_id = a.age_id)" },
            { "item_size", "a.item_size" }, { "unit_no", "a.unit_no" }, { "main_supcust", "a.main_supcust" },
            { "supcust_name", "e.sup_name" }, { "branch_price", "a.branch_price" }, { "build_date", "a.build_date" },
            { "modify_date", "a.modify_date" },
            { "stock_qty", "(SELECT SUM(ISNULL(s.stock_qty, 0)) FROM t_im_branch_stock s WHERE s.item_no = a.item_no)" }
        };

        /// <summary>
        /// Type codes for pro_code1 to pro_code15 in order: pro_codeN uses entry N-1, so pro_code10
        /// uses "SF".
        /// </summary>
        private static readonly string[] ProCodeTypes = { "S1", "S2", "S3", "S4", "S5", "S6", "S7", "S8", "S9", "SF", "SG", "SH", "SJ", "SM", "SN" };

        /// <summary>
        /// 按款号顺序取第 startIndex+1 至 endIndex 个商品的 fields 列；无库存权限的操作员总库存为 0
        /// </summary>
        public DataTable Query(int startIndex, int endIndex, string operId, List<string> fields)
        {
            // Checked once per call; without the stock right a requested stock_qty keeps its
            // column but holds the constant 0.0000.
            bool hasStockGrant = new OperGrantService().HasStockRight(operId);
            var columns = new List<string>();
            foreach (string field in fields)
            {
                string expr;
                int n;
                // Fields resolve in order: stock override, known column, then pro_codeN with N
                // from 1 to 15. Anything else leaves expr null, since TryGetValue sets it, and the
                // field is dropped, so only listed expressions reach the SQL.
                if (field == "stock_qty" && !hasStockGrant) expr = "0.0000";
                else if (!ItemColumns.TryGetValue(field, out expr) && field.StartsWith("pro_code") && int.TryParse(field.Substring(8), out n) && n >= 1 && n <= ProCodeTypes.Length)
                    expr = string.Format("(SELECT code_name FROM t_bd_base_code WHERE type_no = '{0}' AND code_id = a.{1})", ProCodeTypes[n - 1], field);
                if (expr != null) columns.Add(expr + " AS " + field);
            }
            // The outer list takes each alias after the last " AS ", so "a.price AS price" gives
            // price and rn stays out of the result.
            string sql = string.Format(@"SELECT {0} FROM (SELECT ROW_NUMBER() OVER(ORDER BY a.item_no) AS rn, {1}
                FROM t_bd_item_info a WITH(NOLOCK)
                LEFT JOIN t_bd_item_cls c ON c.item_clsno = a.item_clsno
                LEFT JOIN t_bd_item_brand d ON d.item_brand = a.item_brand
                LEFT JOIN t_bd_supcust_info e ON e.supcust_no = a.main_supcust
                LEFT JOIN t_bd_season_code t3 ON t3.season_id = a.season_no) t
                WHERE rn > @start AND rn <= @end ORDER BY rn",
                string.Join(", ", columns.Select(c => c.Substring(c.LastIndexOf(" AS ") + 4))), string.Join(", ", columns));
            // Bounds are parameters: rows with rn > startIndex and rn <= endIndex, so 20 and 40
            // give rows 21 to 40.
            return QueryDataTable(sql, new[] { new SqlParameter("@start", startIndex), new SqlParameter("@end", endIndex) });
        }
    }
}
