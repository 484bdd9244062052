using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns the number of accepted items, or 0 with msg set. validItems is never null on
        /// return. A single match is rejected with a specific message; several matches are filtered
        /// without naming a reason.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated like an empty one and reported as not existing or invalid.
            var getItems = items ?? new List<InnerItemInfo>();
            //查询是否存在
            if (getItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            bool ct = false;
            bool op = false;
            List<string> autoConvertItems = null;
            // Only a single match gets per-reason checks. ct and op stay false for several
            // matches, so the filter below then requires stock management and drops combine_sta
            // "1" and "P".
            if (getItems.Count == 1)
            {
                InnerItemInfo dto = getItems.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                //查询是否淘汰
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.combine_sta.Equals("1"))
                {
                    ct = true;
                }
                if (dto.combine_sta.Equals("P"))
                {
                    op = true;
                }

                var autoConvert = from i in Repository.t_bd_item_info
                                  join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                  select new { i = i, c = c };
                // Rejects the item if it is listed as a component of any item whose combine_sta is
                // "4". Only existence matters, hence the constant projection.
                autoConvert = autoConvert.Where(e => e.i.combine_sta == "4" && e.c.item_no == dto.item_no);
                var autoGroup = autoConvert.Select(e => 1);
                if (autoGroup.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                    return 0;
                }

                // Not-stock-managed items are rejected unless they have combine_sta "1" or "P".
                if (!ct && !op && dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // Components of combine_sta "4" items are excluded from several matches only when
                // TradeVersions is "A". Otherwise autoConvertItems stays null and the exclusion
                // below is skipped.
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
                {
                    var itemNos = getItems.Select(e => e.item_no).ToList();
                    var autoConvert = from i in Repository.t_bd_item_info
                                      join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                      select new { i = i, c = c };
                    autoConvert = autoConvert.Where(e => e.i.combine_sta == "4" && itemNos.Contains(e.c.item_no));
                    autoConvertItems = autoConvert.Select(e => e.c.item_no).ToList();
                }
            }

            // When the single item has combine_sta "1" or "P", the stock-management requirement is
            // waived and only retired items (sale_flag "2") are dropped.
            if (!ct && !op)
            {
                validItems = getItems.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            }
            else
            {
                validItems = getItems.Where(e => e.sale_flag != "2").ToList();
            }
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                validItems = validItems.Where(m => !autoConvertItems.Contains(m.item_no)).ToList();
            }

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items that are neither retired ("2") nor stopped ("3") and are stock-managed
            // or have combine_sta "1". status is not checked here.
            var validItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// Checks run in a fixed order, so an item failing several gets the status message first.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            //查询是否淘汰
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Single line without variant fields. spec and tax take the purchase values, and
        /// cost_price takes avg_cost.
        /// </summary>
        protected override APItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            APItemDTO dto = new APItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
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
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };
            return dto;
        }

        /// <summary>
        /// Builds one line per row in items with the same item_no. Barcode, colour and size come
        /// from that row; everything else comes from item. For example, three variant rows give
        /// three DTOs. With no list or no matching rows it uses the single-argument overload.
        /// </summary>
        protected override List<APItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            List<APItemDTO> retList = new List<APItemDTO>();
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            var cItems = items.Where(m => m.item_no == item.item_no).ToList();
            if (cItems == null || cItems.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            cItems.ForEach(p =>
            {
                retList.Add(new APItemDTO
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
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
                    product_area = item.product_area,
                    stock_qty = item.stock_qty,
                    item_barcode = p.item_barcode,
                    color_id = p.color_id,
                    color_name = p.color_name,
                    size_id = p.size_id,
                    size_name = p.size_name,
                    item_picture = item.item_picture,
                    item_brandname = item.item_brandname,
                    item_clsname = item.item_clsname,
                    lining_no = item.lining_no,
                    lining_name = item.lining_name,
                    fabric_no = item.fabric_no,
                    fabric_name = item.fabric_name
                });
            });

            return retList;
        }
    }
}
