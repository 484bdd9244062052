/*
 * Supplies the item stock report's totals expression, default sort and SQL parameters to the
 * BaseReportAppService<RptAItemStockQueryDTO> base. Text filters become LIKE prefix values, and
 * the stock_less and stock_more bounds become decimal values. Each parameter name has to match a
 * placeholder in the report's query text, so renaming only one side breaks that filter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptAItemStockQueryAppService : BaseReportAppService<RptAItemStockQueryDTO>
    {

        /// <summary>
        /// Only the quantity and the cost-based stock amount are summed for the totals row, so
        /// stock_sale and stock_base get no total from this expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt";
        }

        /// <summary>
        /// branch_no has no direction of its own, so SQL sorts it ascending by default, then
        /// item_no ascending within each branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,item_no asc";
        }

        /// <summary>
        /// Text filters become prefix matches: the trimmed value plus "%", so "01" matches "01",
        /// "0123" and so on. A key that is present but null is skipped like a blank value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // The ?. before Trim is what lets a JSON null be skipped; the second ToObject call
            // inside the block runs only after this check passes, so its Trim never sees null.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            { // 门店编号
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            { // 商品编号
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>()?.Trim()))
            { // 商品名称
                ps.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>()?.Trim()))
            { // 副条码
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>()?.Trim()))
            { // 助记符
                ps.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>()?.Trim()))
            { // 主供应商
                ps.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            { // 商品分类编号
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            { // 商品品牌编号
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            { // 主供应商编号
                ps.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            { // 门店分类
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The numeric bounds are neither trimmed nor given a % suffix; they go through a
            // string check first and a decimal check second.
            if (conditions.ContainsKey("stock_less")
                && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                // Only a value that converts to a decimal adds @stock_less, e.g. "5" becomes 5m.
                if (conditions["stock_less"].ToObject<decimal?>()!=null)
                {
                    ps.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
                
            }
            // Same two-step gate as stock_less, producing @stock_more.
            if (conditions.ContainsKey("stock_more")
                && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>() !=null)
                {
                    ps.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
                
            }

            // The parameters come back in the order of the checks above. An absent or blank key
            // adds nothing, so an empty conditions dictionary yields an empty list.
            return ps;
        }

    }
}
