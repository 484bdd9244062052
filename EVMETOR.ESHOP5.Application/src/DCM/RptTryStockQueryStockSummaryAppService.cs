/*
 * Builds the per-store stock report. GetSqlString fills a fixed SELECT over the branch stock table
 * with a WHERE fragment. StockWhere assembles that fragment from the request conditions, the
 * operator's store grants and their data rights, and GetSqlString then appends the store, area and
 * stock-bound filters. GetParams supplies the matching SqlParameter list: each "@name" appended to
 * the SQL is guarded by HasCondition, which uses the same key test as GetParams, so a filter and
 * its parameter appear together. The item-level summary service calls StockWhere and HasCondition
 * through this class, so changes to them alter both reports.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Stock summary per item and store. Totals and the item-then-store sort come from the
    /// overrides below.
    /// </summary>
    public class RptTryStockQueryStockSummaryAppService : BaseReportAppService<RptTryStockQueryStockSummaryDTO> {
        /// <summary>
        /// Read from the database config on every access, with "0" when the key is missing.
        /// StockWhere adds the store-permission filter only while it is "0".
        /// </summary>
        public string LookOtherStock {
            get { return ConfigManager.GetDBConfig<string>("Look_Other_Stock", "0"); }
        }

        /// <summary>
        /// 门店库存逐行（t_im_branch_stock）：成本为库存均价，售价、批发价取四位门店的分店价（批发价无时取商品档案），
        /// 大单位数量按进货规格折算；表与连接同组合商品库存查询（Bas RptAItemStockQuery）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            // The price join matches only the first four characters of the store numbers, so stock
            // at "000101" picks up price rows for any store starting "0001". large_qty converts by
            // purchase_spec, for example 24 units with a spec of 6 give 4.0000, while a spec of 1,
            // 0 or below keeps the raw quantity. sup_name takes a single supplier row for the
            // item's main supplier.
            string sql = @"
SELECT DISTINCT s.branch_no , br.branch_name , br.branch_clsno , ar.branch_clsname ,
        i.item_no , i.item_name , i.item_subno , i.item_rem , i.item_supcust , i.unit_no , i.item_size ,
        s.stock_qty ,
        large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4), s.stock_qty / i.purchase_spec) END) ,
        s.avg_cost AS cost_price , s.stock_qty * s.avg_cost AS stock_amt ,
        p.sale_price , s.stock_qty * p.sale_price AS stock_sale ,
        base_price = ISNULL(p.base_price, i.base_price) , stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price) ,
        i.item_clsno , cls.item_clsname , i.item_brand , brand.item_brandname ,
        sup_name = (SELECT TOP 1 sup_name FROM t_bd_supcust_info WHERE supcust_no = i.main_supcust)
FROM    t_im_branch_stock s
        LEFT JOIN t_pc_branch_price p ON LEFT(s.branch_no,4) = LEFT(p.branch_no,4) AND s.item_no = p.item_no
        INNER JOIN t_bd_item_info i ON i.item_no = s.item_no
        LEFT JOIN t_bd_item_cls cls ON cls.item_clsno = i.item_clsno
        LEFT JOIN t_bd_item_brand brand ON brand.item_brand = i.item_brand
        LEFT JOIN t_bd_branch_info br ON br.branch_no = s.branch_no
        LEFT JOIN t_bd_branch_area ar ON ar.branch_clsno = br.branch_clsno
WHERE 1=1 {0}";
            // Store-level filters are appended after the shared fragment. The stock bounds here
            // test each row's own stock_qty, whereas the item summary tests the summed quantity in
            // HAVING.
            StringBuilder where = new StringBuilder(StockWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            if(HasCondition(conditions, "branch_no")) where.Append(" AND s.branch_no LIKE @branch_no");
            if(HasCondition(conditions, "branch_area")) where.Append(" AND br.branch_clsno LIKE @branch_area");
            if(HasCondition(conditions, "stock_great")) where.Append(" AND s.stock_qty > @stock_great");
            if(HasCondition(conditions, "stock_less")) where.Append(" AND s.stock_qty < @stock_less");
            // The builder's text replaces {0}. An empty fragment leaves "WHERE 1=1", which is
            // still valid SQL.
            return string.Format(sql, where);
        }

        /// <summary>
        /// 商品条件（与两张库存汇总表的 GetParams 对应），及 LookOtherStock 为 "0" 时的门店权限、启用价格权限时的商品数据权限；
        /// 库存表别名 s，商品 i，各以 AND 开头
        /// </summary>
        internal string StockWhere(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo) {
            StringBuilder where = new StringBuilder();
            // Item number is matched on the stock table alias s, while the other item filters use
            // the item table alias i.
            if(HasCondition(conditions, "item_no")) where.Append(" AND s.item_no LIKE @item_no");
            if(HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if(HasCondition(conditions, "item_name")) where.Append(" AND i.item_name LIKE @item_name");
            if(HasCondition(conditions, "item_rem")) where.Append(" AND i.item_rem LIKE @item_rem");
            if(HasCondition(conditions, "main_supcust")) where.Append(" AND i.main_supcust LIKE @main_supcust");
            if(HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");
            if(HasCondition(conditions, "item_subno")) where.Append(" AND i.item_subno LIKE @item_subno");

            // The store restriction is skipped for operator "1001" and for branch "0000" unless it
            // is an area login. For example, operator "2001" at branch "0000" with isAreaLogin
            // false gets no store filter, while the same operator at branch "0001" does.
            if(LookOtherStock == "0" && currentOperId != "1001" && (currentBranchNo != "0000" || isAreaLogin)) {
                // The granted list goes verbatim into IN(...) and is compared with the first four
                // characters of s.branch_no. An empty list becomes "AND 1=2", so the report
                // returns no rows instead of emitting an empty IN().
                string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                where.Append(string.IsNullOrEmpty(branchNoStr) ? " AND 1=2" : " AND left(s.branch_no,4) IN(" + branchNoStr + ")");
            }

            DataRightType rightType;
            string rightStr;
            // CheckDataGrant is always called, but its result is used only when price data
            // authorization is on.
            bool bRight = CheckDataGrant(currentOperId, out rightType, out rightStr);
            if(UsePriceDataAuthorization()) {
                // With authorization on and no grant, the report is empty. For a brand grant, the
                // brand_one_level_6bit setting decides between an exact brand code match ("1") and
                // a match on the first one or two characters. A class grant always matches on the
                // first one or two characters of the category code. Any other right type adds no
                // filter.
                if(!bRight) {
                    where.Append(" AND 1=2");
                }
                else if(rightType == DataRightType.Brand) {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (i.item_brand IN({0})) " : " AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", rightStr);
                }
                else if(rightType == DataRightType.Class) {
                    where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", rightStr);
                }
            }
            // Each appended piece begins with " AND", so callers can drop the result straight
            // after "WHERE 1=1".
            return where.ToString();
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        internal static bool HasCondition(Dictionary<string, JToken> conditions, string key) {
            // Whitespace-only values count as absent, because the value is trimmed before the
            // emptiness check.
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        /// <summary>
        /// These totals are taken over the aliases produced by GetSqlString, so a column renamed
        /// there must be renamed here as well.
        /// </summary>
        protected override string GetSumSqlString() {
            // The totals cover the cost, sale and wholesale amounts. Each alias must equal the DTO
            // property name so the footer row lines up with the grid.
            return @"SUM(stock_qty) AS stock_qty,SUM(large_qty) AS large_qty,SUM(stock_amt) AS stock_amt,SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base";
        }

        protected override string GetDefaultSort() {
            // Store is the second sort key, so the rows for one item stay together ordered by
            // store.
            return "item_no asc, branch_no asc";
        }

        /// <summary>
        /// Same rules as the item stock summary: blank filters are skipped, and text filters become
        /// prefix matches with a trailing "%". This one adds store number, store area and
        /// lookotherstock.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            // Each key test below matches HasCondition. Dropping a branch here without also
            // changing GetSqlString or StockWhere would leave an "@name" in the SQL with no value.
            var result = new List<SqlParameter>();
            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                // The trailing "%" makes this a prefix match, so "0001" matches stores "000101"
                // and "000102".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())) {
                // The area filter is compared with the store's branch_clsno through LIKE, so a
                // short area code also matches its longer child codes.
                result.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("third_code") && !string.IsNullOrEmpty(conditions["third_code"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@third_code", conditions["third_code"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("not_zero") && !string.IsNullOrEmpty(conditions["not_zero"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@not_zero", conditions["not_zero"].ToObject<string>().Trim() + "%"));
            }
            // The numeric bounds and lookotherstock are passed exactly as trimmed, without "%".
            if(conditions.ContainsKey("stock_great") && !string.IsNullOrEmpty(conditions["stock_great"].ToObject<string>().Trim())) {
                // The comparison is strict: a value of 0 keeps only rows with positive stock, and
                // rows at exactly 0 are dropped.
                result.Add(new SqlParameter("@stock_great", conditions["stock_great"].ToObject<string>().Trim()));
            }
            if(conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>().Trim())) {
                // Also strict: a value of 5 keeps 4.9 but drops rows holding exactly 5.
                result.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<string>().Trim()));
            }
            // lookotherstock comes from the request conditions, not from the LookOtherStock config
            // property above.
            if(conditions.ContainsKey("lookotherstock") && !string.IsNullOrEmpty(conditions["lookotherstock"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@lookotherstock", conditions["lookotherstock"].ToObject<string>().Trim()));
            }

            // When no condition is set, the list is empty, matching a query that has no optional
            // filters.
            return result;
        }
    }
}
