using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application
{
    public partial class ItemTVShowSetAppService
    {
        /// <summary>
        /// 取出商品并转为电视商品DTO
        /// </summary>
        private List<ItemTVBaseDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(i => new ItemTVBaseDTO
            {
                item_no = i.item_no,
                item_subno = i.item_subno,
                item_name = i.item_name,
                item_size = i.item_size,
                unit_no = i.unit_no,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                item_supcust = i.item_supcust,
                main_supcust = i.main_supcust,
                item_rem = i.item_rem,
                stock_type = i.stock_type,
                combine_sta = i.combine_sta,
                product_area = i.product_area,
                place_no = i.place_no,
                place_name = i.place_name,
                purchase_spec = i.purchase_spec,
                valid_days = i.valid_days,
                stock_qty = i.stock_qty,
                price = i.sale_price,
                item_price = i.price,
                vip_price = i.vip_price ?? 0,
                vip_price2 = i.vip_price2 ?? 0,
                vip_price3 = i.vip_price3 ?? 0,
                vip_price4 = i.vip_price4 ?? 0,
                vip_price5 = i.vip_price5 ?? 0
            }).ToList();
        }
    }
}
