using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 在途查询（采购/调拨/批发）共用的商品列、关联与条件：主表别名 m，条码数量 q，商品 i，商品条码 b。
    /// 查询以 "WITH det AS(...)" 给出，报表的 Query 在其后接 ", ret AS (...)"。
    /// </summary>
    internal static class RptRoutingStockQuerySql
    {
        /// <summary>商品、条码、颜色尺码、类别品牌、季节年份列</summary>
        internal const string ItemColumns = @"q.item_no, i.item_name, q.item_barcode, clr.color_name, sz.size_name,
                i.item_clsno, cls.item_clsname, i.item_brand, br.item_brandname, sn.season_name, i.year_no, i.item_subno, i.item_size, i.unit_no";

        internal const string ItemJoins = @"
            INNER JOIN t_bd_item_info i ON i.item_no = q.item_no
            LEFT JOIN t_bd_item_barcode b ON b.item_no = q.item_no AND b.item_barcode = q.item_barcode
            LEFT JOIN t_bd_color_code clr ON clr.color_id = b.color_id
            LEFT JOIN t_bd_size_code sz ON sz.size_id = b.size_id
            LEFT JOIN t_bd_season_code sn ON sn.season_id = i.season_no
            LEFT JOIN t_bd_item_cls cls ON cls.item_clsno = i.item_clsno
            LEFT JOIN t_bd_item_brand br ON br.item_brand = i.item_brand ";

        /// <summary>
        /// 条件（与各报表 GetParams 的判断一致）；branchCol 为报表的门店列，grantBranch 为操作员可查的门店列表
        /// （null 不限门店，空串查不到数据）。
        /// </summary>
        internal static string Where(Dictionary<string, JToken> conditions, string branchCol, string grantBranch)
        {
            StringBuilder sb = new StringBuilder();
            if (Has(conditions, "beginDate")) sb.Append(" AND m.work_date >= @beginDate");
            if (Has(conditions, "endDate")) sb.Append(" AND m.work_date <= @endDate");
            if (Has(conditions, "branch_no")) sb.Append(" AND " + branchCol + " LIKE @branch_no");
            if (Has(conditions, "branch_area")) sb.Append(" AND LEFT(" + branchCol + ",4) IN(SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area)");
            if (Has(conditions, "item_no")) sb.Append(" AND q.item_no LIKE @item_no");
            if (Has(conditions, "item_barcode")) sb.Append(" AND q.item_barcode LIKE @item_barcode");
            if (Has(conditions, "color_id")) sb.Append(" AND b.color_id = @color_id");
            if (Has(conditions, "size_id")) sb.Append(" AND b.size_id = @size_id");
            if (Has(conditions, "item_clsno")) sb.Append(" AND i.item_clsno LIKE @item_clsno");
            if (Has(conditions, "item_brand")) sb.Append(" AND i.item_brand LIKE @item_brand");
            if (Has(conditions, "season_id")) sb.Append(" AND i.season_no = @season_id");
            if (Has(conditions, "year_no")) sb.Append(" AND i.year_no LIKE @year_no");
            if (grantBranch != null)
            {
                sb.Append(grantBranch.Length > 0 ? " AND LEFT(" + branchCol + ",4) IN(" + grantBranch + ")" : " AND 1=2");
            }
            return sb.ToString();
        }

        internal static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
