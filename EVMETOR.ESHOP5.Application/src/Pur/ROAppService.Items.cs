/*
 * Looks up items for this purchase sheet service and turns them into ROItemDTO rows. GetItems
 * reads its options from queryParams and builds a LIKE pattern. It runs the base item SQL as a
 * read-uncommitted query, then applies either the main-supplier and item-type checks or
 * ValidItemSup. After that come base validation, distinct grouping and a bundle check, and
 * getItemsEx finally fills itemDTO. Every rejection returns 0 and leaves its reason in msg.
 * Convert2ItemDTO2New copies distinct rows into DTOs, and GetDIInnerDetails pages
 * t_im_sheet_detail rows of one sheet.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns the number of DTOs produced, or 0 with msg set; itemDTO stays null on every
        /// early return.
        /// </summary>
        public override int GetItems(
            string stockNo,
            Dictionary<string, object> queryParams,
            string curOperId,
            string curBranchNo,
            out List<ROItemDTO> itemDTO,
            ref string msg,
            string gridPattern = "Standard")
        {
            List<InnerItemInfo> qItems;
            List<InnerItemInfo> validItems = null;
            itemDTO = null;
            var pro_code_open = base.SysSettingSrv.IsProCodeOpen();
            var useMainSupply = _poSetSrv.UseMainSupply();
            var posPluFreshNo = _poSetSrv.PosPluFreshNo();
            var isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            var popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            // Fuzzy means the caller typed a wildcard, and it is read before wrapping, so the
            // automatic % below does not count.
            var useFuzzy = itemNo.Contains("%");
            // Unless exact match is requested, the code is wrapped for a contains-style LIKE, e.g.
            // "A12" becomes "%A12%".
            if (!isItemExactMatch) itemNo = string.Concat("%", itemNo, "%"); 
            var sqlParams = new List<SqlParameter> {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };

            //单一商品档案
            var sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo, gridPattern);
            qItems = base.Repository.QueryReadUncommitted<InnerItemInfo>(sql, sqlParams.ToArray()).ToList();

            // Strips leading and trailing % so messages show the bare code: "%A12%" gives "A12",
            // and a typed "A12%" also gives "A12".
            itemNo = itemNo.Trim(new char[] { '%' });

            // The supplier and type checks run only when the query found exactly one row,
            // main-supplier mode is on and no wildcard was typed. Otherwise ValidItemSup decides.
            if (qItems.Count == 1 && useMainSupply && !useFuzzy)
            {
                // A missing supplyNo becomes "", so any item whose main_supcust is not empty is
                // rejected.
                var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                qItems = qItems.Where(p => p.main_supcust == supplyNo).ToList();
                if (qItems.Count == 0)
                {
                    msg = string.Concat("该商品【", itemNo, "】的主供应商与当前选择的供应商不符！");
                    return 0;
                }

                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // filterItemNoType is matched as a string, so a row is dropped when its
                    // combine_sta occurs anywhere inside it.
                    qItems = qItems.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                    if (qItems.Count == 0)
                    {
                        var itemNoType_Desc = base.GetItemNoTypeDesc(filterItemNoType);
                        msg = string.Concat("该商品【", itemNo, "】属于【", itemNoType_Desc, "】,不允许", itemNoType_Desc, "发生业务！");
                        return 0;
                    }
                }
            }
            else
            {
                //判断档案存在料号
                if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }
            }

            // validItems receives the rows that pass base validation, and later steps use only
            // that list.
            var count = base.ValidateItems(qItems, itemNo, out validItems, ref msg);
            if (count == 0)
            {
                return 0;
            }
            #region distinct
            // Only the first distinct row is checked for the bundle status "1", so the grid
            // pattern that decides the grouping also decides which row is checked.
            var distItems = DistinctQueryableItems(validItems, gridPattern);
            var distItem = distItems.First();
            if (string.Equals(distItem.combine_sta, "1"))
            {
                msg = string.Concat("款号【", itemNo, "】类型为捆绑商品, 不允许发生业务！");
                return 0;
            }
            #endregion

            // itemDTO is filled here, so the count returned next depends on this call having
            // assigned it.
            this.getItemsEx(ref itemDTO, ref msg, pro_code_open, distItems);

            return itemDTO.Count;
        }

        /// <summary>
        /// Maps distinct rows field by field: both spec and purchase_spec come from purchase_spec,
        /// tax comes from purchase_tax, and cost_price comes from avg_cost.
        /// </summary>
        protected List<ROItemDTO> Convert2ItemDTO2New(List<DistinctInnerItemInfo> items)
        {
            List<ROItemDTO> itemDTOs = items.Select(item => new ROItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_brand = item.item_brand,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                item_clsno = item.item_clsno,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,

                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,

                stock_type = item.stock_type,

                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,

                purchase_spec = item.purchase_spec,
                item_barcode = item.item_barcode,

                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                item_picture = item.item_picture,
                size_name = item.size_name,

                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,

                package_ratio = item.package_ratio

            }).ToList();

            return itemDTOs;
        }

        private void getItemsEx(ref List<ROItemDTO> itemDTO, ref string msg, bool isProCodeOpen, DistinctInnerItemInfo item)
        {
            #region custom attrs
            // Custom-attribute names are filled in only when the pro-code setting is on.
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    // A failure here does not stop the conversion. Its reason is appended as
                    // "previous;text:error", and the item still becomes a DTO.
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }

            #endregion
            itemDTO = Convert2ItemDTO2(item);
            // RefreshItemDTO runs on each converted DTO after mapping.
            itemDTO.ForEach(e =>
            {
                RefreshItemDTO(e);
            });
        }

        #region 导入直送单

        /// <summary>
        /// Filters detail rows by sheet number and pages them ordered by row_id. total comes from
        /// the repository's out value, and null page arguments are passed through unchanged.
        /// </summary>
        protected virtual IQueryable<t_im_sheet_detail> GetDIInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            var funList = new List<Expression<Func<t_im_sheet_detail, bool>>>();
            funList.Add((d => d.sheet_no == sheetNo));
            var list = base.Repository.Query<t_im_sheet_detail, decimal?>(funList, d => d.row_id, true, pageIndex, pageSize,
out total);
            return list;
        }
        #endregion
    }

}
