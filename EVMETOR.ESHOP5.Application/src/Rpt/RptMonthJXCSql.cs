using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存报表的行查询：t_da_jxc_month 按给出的列分组求和（列与大类、品牌月进销存报表相同），
    /// 条件只取 keys 中请求给出的项（与各报表 GetParams 同一判断），grant 为门店、品牌权限条件
    /// </summary>
    internal static class RptMonthJXCSql
    {
        internal static string Build(string keyColumns, string groupBy, Dictionary<string, JToken> conditions, string grant, params string[] keys)
        {
            StringBuilder sb = new StringBuilder(" AND a.item_no = b.item_no AND a.branch_no = t_bd_branch_info.branch_no AND b.combine_sta<>'1'");
            if (conditions.ContainsKey("noItemStock") && conditions["noItemStock"].ToObject<bool>())
            {
                sb.Append(" AND b.item_stock='1'");
            }
            Where(sb, conditions, keys, "month", " AND a.oper_date = @month");
            Where(sb, conditions, keys, "branch_no", " AND a.branch_no like @branch_no");
            Where(sb, conditions, keys, "item_no", " AND a.item_no like @item_no");
            Where(sb, conditions, keys, "sup_no", " AND b.main_supcust LIKE @sup_no");
            Where(sb, conditions, keys, "item_clsno", " AND b.item_clsno LIKE @item_clsno");
            Where(sb, conditions, keys, "branch_area", " AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area");
            Where(sb, conditions, keys, "item_brand", " AND isnull(b.item_brand, '') like @item_brand");
            Where(sb, conditions, keys, "year_no", " AND b.year_no like @year_no");
            Where(sb, conditions, keys, "season_id", " AND b.season_no = @season_id");
            sb.Append(grant);
            return string.Format(@"SELECT {0},
                SUM(case when b.item_stock='1' then isnull(a.init_qty,0) else 0 end) as init_qty,
                SUM(case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end) as init_amt,
                SUM(case when b.item_stock='1' then isnull(a.init_amt2,0) else 0 end) as init_amt2,
                SUM(a.pi_qty) as pi_qty, SUM(a.pi_amt) as pi_amt, SUM(a.pi_amt/(1+isnull(b.purchase_tax,0))) as pi_nottax_amt,
                SUM(a.so_qty) as so_qty, SUM(a.so_amt) as so_amt, SUM(a.pos_qty) as pos_qty, SUM(a.pos_amt) as pos_amt,
                SUM(a.mi_qty) as mi_qty, SUM(a.mi_amt) as mi_amt, SUM(a.mo_qty) as mo_qty, SUM(a.mo_amt) as mo_amt,
                SUM(a.oo_qty) as oo_qty, SUM(a.oo_amt) as oo_amt, SUM(a.avg_cost_amt) as avg_cost_amt, SUM(a.avg_profit_amt) as avg_profit_amt,
                SUM(a.settle_qty) as settle_qty, SUM(a.settle_amt) as settle_amt, SUM(a.settle_amt2) as settle_amt2,
                SUM(a.settle_amt/(1+isnull(b.purchase_tax,0))) as nottax_amt, SUM(a.cost_change_amt) as cost_change_amt,
                SUM(isnull(a.oo_cost_amt,0)) as oo_cost_amt, SUM(isnull(a.mo_cost_amt,0)) as mo_cost_amt,
                SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) as mi_cost_amt,
                SUM((a.init_amt + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt - isnull(a.mo_cost_amt,0)) - a.settle_amt) as diff_cost_amt
                FROM t_da_jxc_month a, t_bd_item_info b, t_bd_branch_info
                WHERE 1=1 {1}
                GROUP BY {2}", keyColumns, sb, groupBy);
        }

        /// <summary>各报表 GetParams 可送出的全部条件</summary>
        internal static readonly string[] AllKeys = { "month", "branch_no", "item_no", "sup_no", "item_clsno", "branch_area", "item_brand", "year_no", "season_id" };

        /// <summary>列与分组：门店、门店区域、类别、商品、单位、年份季节</summary>
        internal const string Branch = "a.branch_no, branch_name=(select top 1 branch_name from t_bd_branch_info where branch_no=a.branch_no)";
        internal const string BranchArea = "t_bd_branch_info.branch_clsno, branch_clsname=(select top 1 branch_clsname from t_bd_branch_area where branch_clsno=t_bd_branch_info.branch_clsno)";
        internal const string Cls = "b.item_clsno, item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_clsno=b.item_clsno)";
        internal const string Item = @"a.item_no, b.item_name, b.item_size, b.item_sup_flag, b.pro_code1, b.pro_code2, b.pro_code3, b.pro_code4, b.pro_code5, b.pro_code6,
                b.item_brand as brand, brandname=(select top 1 item_brandname from t_bd_item_brand where item_brand=b.item_brand),
                b.main_supcust, sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_no=b.main_supcust)";
        internal const string Season = "b.year_no, season_name=(select top 1 season_name from t_bd_season_code where season_id=b.season_no)";
        internal const string BranchGroup = "a.branch_no";
        internal const string BranchAreaGroup = "t_bd_branch_info.branch_clsno";
        internal const string ClsGroup = "b.item_clsno";
        internal const string ItemGroup = "a.item_no, b.item_name, b.item_size, b.item_sup_flag, b.pro_code1, b.pro_code2, b.pro_code3, b.pro_code4, b.pro_code5, b.pro_code6, b.item_brand, b.main_supcust";
        internal const string SeasonGroup = "b.year_no, b.season_no";

        private static void Where(StringBuilder sb, Dictionary<string, JToken> conditions, string[] keys, string key, string where)
        {
            if (System.Array.IndexOf(keys, key) >= 0 && conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>()?.Trim()))
            {
                sb.Append(where);
            }
        }
    }
}
