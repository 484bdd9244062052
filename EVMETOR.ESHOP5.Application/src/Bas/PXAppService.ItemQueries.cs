/*
 * Builds the item queries for the price sheet service. Three methods start from
 * GetItemsByBaseWhere and narrow it by class-code prefix, brand or main supplier. One searches
 * several text fields across all items from GetAllQueryableItems, one supplies a sale_flag filter
 * list, and one runs raw SQL to total branch stock per item. The IQueryable results stay deferred,
 * so callers can add more filters before the query runs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 价格单App服务
    /// </summary>
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        protected IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var baseWhere = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // 依类组号过滤商品
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Prefix match on the class code: id "01" keeps items whose item_clsno starts with
                // "01", such as "0102".
                baseWhere = baseWhere.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }

            return baseWhere;
        }

        protected IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var baseWhere = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // 依品牌过滤商品

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                string one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // If the system setting brand_one_level_6bit is "1", brands match exactly.
                // Otherwise, including the default "0", they match by prefix, the same way as
                // class codes.
                if ("1".Equals(one_level_6bit))
                {
                    baseWhere = baseWhere.Where(i => i.item_brand == id);
                }
                else {
                    baseWhere = baseWhere.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }


            return baseWhere;
        }

        protected IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var baseWhere = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // 依供应商过滤商品
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                baseWhere = baseWhere.Where(i => i.main_supcust == id);
            }

            return baseWhere;
        }

        protected IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            var baseWhere = GetAllQueryableItems(stockNo, curOperId);

            if (!string.IsNullOrEmpty(itemNo))
            {
                // Keeps an item if itemNo appears anywhere in any of these six fields. An empty
                // itemNo returns every item.
                baseWhere = baseWhere.Where(i => i.item_no.Contains(itemNo)
                    || i.item_subno.Contains(itemNo)
                    || i.item_supcust.Contains(itemNo)
                    || i.item_rem.Contains(itemNo)
                    || i.item_barcode.Contains(itemNo)
                    || i.item_name.Contains(itemNo));
            }

            return baseWhere;
        }

        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();


            // Leaves out items whose sale_flag is "2" or "3". dicQueryParams is not read.
            exprs.Add(t => (t.sale_flag != "2") && (t.sale_flag != "3"));

            return exprs;
        }


        protected List<tmpStock> getStockByItemAndBranch(List<string> item_no,string branch_no)
        {
            List<object> parameters = item_no.Select((x, i) => (object)new SqlParameter("@item" + i, x)).ToList();

            string itemNo2 = parameters.Select(x => ((SqlParameter)x).ParameterName)
                    .Aggregate((x, y) => x + "," + y);
            // A branch_no of "01" becomes "01%", so stock is summed over every branch whose code
            // starts with "01". A null stock_qty counts as 0.
            parameters.Add(new SqlParameter("@branch", branch_no.Trim() + "%"));
            string sql = $@"select item_no, sum(isnull(stock_qty,0)) as stock_qty from t_im_branch_stock with(nolock)
                            where ( item_no in ({itemNo2}))
                            and branch_no like @branch
                            group by item_no";

            return Repository.Database.SqlQuery<tmpStock>(sql.ToString(), parameters.ToArray()).ToList();

        }
    }
}
