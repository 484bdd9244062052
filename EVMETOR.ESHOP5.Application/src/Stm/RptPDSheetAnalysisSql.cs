using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点分析报表共用的来源与条件：已审核盘点单（t_im_check_init，别名 m，按审核日期 work_date 取数）及其盘点汇总行
    /// （t_im_check_sum，别名 q：账存 stock_qty、盘点数 check_qty、盈亏数 balance_qty），商品、条码、颜色尺码、季节、类别、品牌
    /// 的关联同在途查询（i、b、clr、sz、sn、cls、br）。金额按盘点单自己的取价：进价为商品档案进货价 i.price，售价为 i.sale_price。
    /// </summary>
    internal static class RptPDSheetAnalysisSql
    {
        internal const string SumLines = @"
            FROM t_im_check_init m
            INNER JOIN t_im_check_sum q ON q.sheet_no = m.sheet_no" + RptRoutingStockQuerySql.ItemJoins;

        /// <summary>盘点记录单（t_im_check_master，check_no 为所属盘点单）的已审核明细行，别名 q</summary>
        internal const string CountLines = @"
            FROM t_im_check_init m
            INNER JOIN t_im_check_master cm ON cm.check_no = m.sheet_no AND cm.approve_flag = '1'
            INNER JOIN t_im_check_detail q ON q.sheet_no = cm.sheet_no" + RptRoutingStockQuerySql.ItemJoins;

        /// <summary>
        /// WHERE 子句：日期参数名 begin/end 随报表的 GetParams；keys 为该报表 GetParams 绑定的条件（其余条件不用）；
        /// grantBranch 为操作员可查的门店列表（null 不限门店，空串查不到数据）。
        /// </summary>
        internal static string Where(Dictionary<string, JToken> conditions, string begin, string end, string grantBranch, params string[] keys)
        {
            StringBuilder sb = new StringBuilder(" WHERE m.approve_flag = '1' AND m.work_date >= " + begin + " AND m.work_date <= " + end);
            foreach (string key in keys)
            {
                if (!RptRoutingStockQuerySql.Has(conditions, key))
                {
                    continue;
                }
                switch (key)
                {
                    case "branch_no": sb.Append(" AND m.branch_no LIKE @branch_no"); break;
                    case "sheet_no": sb.Append(" AND m.sheet_no LIKE @sheet_no"); break;
                    case "item_no": sb.Append(" AND q.item_no LIKE @item_no"); break;
                    case "item_clsno": sb.Append(" AND i.item_clsno LIKE @item_clsno"); break;
                    case "item_brand": sb.Append(" AND i.item_brand LIKE @item_brand"); break;
                    case "item_barcode": sb.Append(" AND q.item_barcode LIKE @item_barcode"); break;
                    case "color_id": sb.Append(" AND b.color_id = @color_id"); break;
                    case "size_id": sb.Append(" AND b.size_id = @size_id"); break;
                    case "year_no": sb.Append(" AND i.year_no LIKE @year_no"); break;
                    case "season_id": sb.Append(" AND i.season_no = @season_id"); break;
                }
            }
            if (grantBranch != null)
            {
                sb.Append(grantBranch.Length > 0 ? " AND LEFT(m.branch_no,4) IN(" + grantBranch + ")" : " AND 1=2");
            }
            return sb.ToString();
        }

        /// <summary>按门店（前四位）或仓库汇总的数量与金额列</summary>
        internal const string SumColumns = @"SUM(q.stock_qty) AS stock_qty, SUM(q.check_qty) AS check_qty, SUM(q.balance_qty) AS balance_qty,
                SUM(q.balance_qty * i.price) AS in_amt, SUM(q.balance_qty * i.sale_price) AS sale_amt,
                SUM(q.check_qty * i.price) AS inPrice, SUM(q.check_qty * i.sale_price) AS salePrice";

        /// <summary>盘点行的商品、条码、颜色尺码、年份季节列</summary>
        internal const string LineColumns = @"m.branch_no, dbo.fn_get_branch_name(m.branch_no) AS branch_name, m.sheet_no,
                q.item_no, i.item_subno, i.item_name, i.item_size, i.item_clsno, cls.item_clsname, i.item_brand, br.item_brandname,
                q.item_barcode, b.color_id, clr.color_name, b.size_id, sz.size_name, i.year_no, i.season_no, sn.season_name";
    }
}
