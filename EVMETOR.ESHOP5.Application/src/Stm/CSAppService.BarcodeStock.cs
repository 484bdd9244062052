/*
 * Serves barcode stock data for the combine/split sheet service, working from the
 * t_im_barcode_stock table and in-memory item lists. One helper flattens item rows into
 * DistinctInnerItemInfo and removes duplicates. The two query methods build filtered IQueryable
 * results, one for barcode lookup by item and branch, one for a paged listing, and neither runs
 * SQL until the caller enumerates.
 */
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// Copies each item field by field, then keeps one row per group that InnerItemInfoComparer
        /// treats as equal; the result is a new list, so the input stays untouched.
        /// </summary>
        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            var distinctItems = items
                .Select(i => new DistinctInnerItemInfo()
                {
                    item_no = i.item_no,
                    valid_days = i.valid_days,
                    item_name = i.item_name,
                    item_subno = i.item_subno,
                    item_size = i.item_size,
                    item_price = i.item_price,
                    item_rem = i.item_rem,
                    item_supcust = i.item_supcust,
                    item_clsno = i.item_clsno,
                    item_brand = i.item_brand,
                    unit_no = i.unit_no,
                    pro_code1 = i.pro_code1,
                    pro_code2 = i.pro_code2,
                    pro_code3 = i.pro_code3,
                    pro_code4 = i.pro_code4,
                    pro_code5 = i.pro_code5,
                    pro_code6 = i.pro_code6,
                    main_supcust = i.main_supcust,
                    purchase_spec = i.purchase_spec,
                    shipment_spec = i.shipment_spec,
                    purchase_tax = i.purchase_tax,
                    sale_tax = i.sale_tax,
                    combine_sta = i.combine_sta,
                    item_stock = i.item_stock,
                    status = i.status,
                    stock_type = i.stock_type,
                    branch_no = i.branch_no,
                    sale_flag = i.sale_flag,
                    price = i.price,
                    sale_price = i.sale_price ?? 0,
                    vip_price = i.vip_price,
                    scheme_price = i.scheme_price,
                    vip_price2 = i.vip_price2,
                    vip_price3 = i.vip_price3,
                    vip_price4 = i.vip_price4,
                    vip_price5 = i.vip_price5,
                    base_price = i.base_price,
                    base_price1 = i.base_price1,
                    base_price2 = i.base_price2,
                    base_price3 = i.base_price3,
                    base_price4 = i.base_price4,
                    base_price5 = i.base_price5,
                    base_price6 = i.base_price6,
                    base_price7 = i.base_price7,
                    base_price8 = i.base_price8,
                    product_area = i.product_area,
                    stock_qty = i.stock_qty,
                    avg_cost = i.avg_cost
                });
            return distinctItems.Distinct(new InnerItemInfoComparer()).ToList();
        }
        protected virtual IQueryable<ItemBarcodeDTO> GetLikeQueryableBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo)
        {
            // A missing "query" or "itemNo" key yields an empty string rather than a failure.
            string query = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string itemNo = queryParams.ContainsKey("itemNo") ? ((dynamic)queryParams["itemNo"]).ToObject<string>() : "";
            var branchNo = stockNo;
            var whereConditions = new List<System.Linq.Expressions.Expression<System.Func<t_im_barcode_stock, bool>>>();
            // The barcode filter is added only when the trimmed text is non-blank; a blank query
            // matches every barcode of the item.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                whereConditions.Add(e => e.item_barcode.Contains(query.Trim()));
            }
            // The item filter is always added, so a missing itemNo matches only rows whose item_no
            // is an empty string.
            whereConditions.Add(e => e.item_no == itemNo);
            whereConditions.Add(e => e.branch_no == branchNo);
            // The projection keeps just the barcode, dates, item and branch, so callers never
            // receive the full entity.
            var datas =
                Repository.Query<t_im_barcode_stock, string>(whereConditions, e => e.item_barcode, true)
                          .Select(e => new ItemBarcodeDTO()
                          {
                              item_no = e.item_no,
                              item_barcode = e.item_barcode,
                              produce_date = e.produce_date,
                              valid_date = e.valid_date,
                              branch_no = e.branch_no
                          });
            return datas;
        }


        /// <summary>
        /// Pages are 1-based: with pageSize 20 and pageIndex 3, the query skips 40 rows and takes
        /// 20.
        /// </summary>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<t_im_barcode_stock> data = Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);
            // Filters built from dicQueryParams are chained onto the branch filter; a null or
            // empty list leaves only the branch condition.
            List<System.Linq.Expressions.Expression<System.Func<t_im_barcode_stock, bool>>> whereExprs = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    data = data.Where(whereExpr);
                }
            }

            // total counts all matching rows before paging, so callers can work out the page
            // count.
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Paging needs both values; ordering by barcode gives Skip/Take a stable sequence
                // across pages.
                return data.OrderBy(i => i.item_barcode).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
            }
            // Without paging, every matching row is returned with a date-based descending order.
            return data.OrderByDescending(e=>e.produce_date).OrderByDescending(e=>e.valid_date);
            
        }
    }
}
