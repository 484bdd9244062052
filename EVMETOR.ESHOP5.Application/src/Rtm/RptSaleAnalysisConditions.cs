using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析（t_rm_daysum a / t_im_branch_stock a 连 t_bd_item_info b）的查询条件：先日期，再商品条件，最后门店限制。
    /// 参数名与各服务的 GetParams 一致；GetParams 不带的值（日期、门店与多选的列表）记入 values，由 Parameters 转为参数。
    /// 返回空列表且 hasDataGrant 为 false 时无可见数据。
    /// </summary>
    internal static class RptSaleAnalysisConditions
    {
        private static readonly string[][] ItemFilters =
        {
            new[] { "branch_no", "a.branch_no LIKE @branch_no" },
            new[] { "item_no", "a.item_no LIKE @item_no" },
            new[] { "supcust_no", "b.main_supcust LIKE @supcust_no" },
            new[] { "item_subno", "b.item_subno LIKE @item_subno" },
            new[] { "combine_sta", "b.combine_sta = @combine_sta" },
            new[] { "rm_counter", "EXISTS (SELECT 1 FROM t_pc_branch_price t1 WITH(NOLOCK) WHERE t1.branch_no = LEFT(a.branch_no, 4) AND t1.item_no = a.item_no AND t1.counter_id = @counter_id)" },
            new[] { "year_no", "b.year_no LIKE @year_no" },
            new[] { "season_id", "b.season_no = @season_id" },
            new[] { "online_year", "CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year" },
            new[] { "fabric_id", "b.fabric_no = @fabric_no" },
            new[] { "pricefea_id", "b.price_property = @price_property" },
            new[] { "age_id", "b.age_id = @age_id" },
        };

        /// <param name="multiSelect">参数 stock_quey_many_sel 为 "1" 时类别、品牌为分号分隔的列表，按 IN 精确匹配</param>
        /// <param name="getBranchInfo">四位门店（编号、门店类别、经营类型）</param>
        /// <param name="grantBranches">操作员的授权门店，null 为不限</param>
        /// <param name="values">条件用到的参数名与值（先清空）</param>
        public static List<string> Build(Dictionary<string, JToken> conditions, bool multiSelect, Func<List<t_bd_branch_info>> getBranchInfo,
            List<string> grantBranches, ref bool hasDataGrant, Dictionary<string, object> values)
        {
            values.Clear();
            List<string> sqlConditions = new List<string>();
            DateTime date;
            if (DateTime.TryParse(Text(conditions, "beginDate"), out date))
            {
                values["@sa_begin_date"] = date.Date;
                sqlConditions.Add("a.oper_date >= @sa_begin_date");
            }
            if (DateTime.TryParse(Text(conditions, "endDate"), out date))
            {
                values["@sa_end_date"] = date.Date;
                sqlConditions.Add("a.oper_date <= @sa_end_date");
            }
            foreach (string[] filter in ItemFilters)
            {
                if (Text(conditions, filter[0]).Length > 0)
                {
                    sqlConditions.Add(filter[1]);
                }
            }
            AddListFilter(sqlConditions, values, Text(conditions, "item_clsno"), "b.item_clsno", multiSelect);
            AddListFilter(sqlConditions, values, Text(conditions, "item_brand"), "b.item_brand", multiSelect);

            // 门店类别、经营类型与授权门店逐个取交集，任一为空则无数据
            List<string> branchNos = null;
            List<t_bd_branch_info> branchList = null;
            string clsNo = Text(conditions, "branch_clsno");
            if (clsNo.Length > 0)
            {
                bool exact = conditions.ContainsKey("exactFields") && conditions["exactFields"].ToObject<List<string>>().Contains("branch_clsno");
                branchList = getBranchInfo();
                branchNos = branchList.Where(b => exact ? b.branch_clsno == clsNo : b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
            }
            string tradeType = Text(conditions, "divOrganizationType");
            if (tradeType.Length > 0 && (branchNos == null || branchNos.Count > 0))
            {
                branchList = branchList ?? getBranchInfo();
                branchNos = Narrow(branchNos, branchList.Where(b => b.trade_type == tradeType).Select(b => b.branch_no).ToList());
            }
            if (grantBranches != null && (branchNos == null || branchNos.Count > 0))
            {
                branchNos = Narrow(branchNos, grantBranches);
            }
            if (branchNos != null)
            {
                if (branchNos.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                sqlConditions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", InList(values, "@sa_branch", branchNos)));
            }
            return sqlConditions;
        }

        /// <summary>Build 记下的值，每次新建参数（同一参数对象不能进两条命令）</summary>
        public static IEnumerable<SqlParameter> Parameters(Dictionary<string, object> values)
        {
            return values.Select(v => new SqlParameter(v.Key, v.Value));
        }

        /// <summary>列表的每个值记为 prefix0、prefix1 …，返回这些参数名（逗号分隔）</summary>
        private static string InList(Dictionary<string, object> values, string prefix, IEnumerable<string> list)
        {
            return string.Join(",", list.Select((v, i) =>
            {
                values[prefix + i] = v;
                return prefix + i;
            }));
        }

        private static string Text(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && conditions[key] != null ? conditions[key].ToString().Trim() : string.Empty;
        }

        private static List<string> Narrow(List<string> branchNos, List<string> others)
        {
            return branchNos == null ? others : branchNos.Intersect(others).ToList();
        }

        private static void AddListFilter(List<string> sqlConditions, Dictionary<string, object> values, string value, string column, bool multiSelect)
        {
            if (value.Length == 0)
            {
                return;
            }
            if (multiSelect)
            {
                sqlConditions.Add(string.Format("{0} IN ({1})", column, InList(values, "@sa_" + column.Substring(2), value.Split(';'))));
            }
            else
            {
                sqlConditions.Add(string.Format("{0} LIKE @{1}", column, column.Substring(2)));
            }
        }
    }
}
