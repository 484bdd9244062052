/*
 * Builds a DOItemDTO from a DistinctInnerItemInfo by copying its item, price, stock and location
 * fields, then adds a supplier name and a category name taken from the supplier and category
 * tables. The two names come from one combined query that is run once, and only its first row is
 * read. A few fields are renamed on the way: purchase_spec becomes spec, purchase_tax becomes tax
 * and avg_cost becomes cost_price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using InnerItemInfo = EVMETOR.ESHOP5.Application.Core.InnerItemInfo;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 数据转换
        /// </summary>
        protected override DOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Cross join of the supplier rows matching main_supcust and the category rows matching
            // item_clsno. It runs only at ToList below. Either lookup having no match leaves it
            // empty, and sup_name and item_clsname are then left null.
            var list = (from c in Repository.t_bd_supcust_info
                        where c.supcust_no == item.main_supcust
                        from d in Repository.t_bd_item_cls
                        where d.item_clsno == item.item_clsno
                        select new
                        {
                            // The anonymous pair is projected into DODetailDTO only to carry these
                            // two names; no other member of it is set.
                            sup_name = c.sup_name,
                            item_clsname = d.item_clsname
                        }).Select(dto => new DODetailDTO
                        {
                            sup_name = dto.sup_name,
                            item_clsname = dto.item_clsname
                        });

            // ToList runs the query once, so the Count checks and the [0] reads below do not each
            // run it again.
            var list2 = list.ToList();
            // When several supplier or category rows match, only the first result row is used, and
            // the query sets no order for which row that is.
            var retValue = new DOItemDTO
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
                valid_days = item.valid_days,
                sup_name = list2.Count > 0 ? list2[0].sup_name.ToString() : null,
                item_clsname = list2.Count > 0 ? list2[0].item_clsname.ToString() : null,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            // A new DOItemDTO is built on each call, and nothing from the lookup is kept between
            // items.
            return retValue;
        }
    }
}
