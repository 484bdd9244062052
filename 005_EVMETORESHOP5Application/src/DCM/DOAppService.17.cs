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
            // empty, and list2[0] then throws ArgumentOutOfRangeException.
            var list = (from c in Repository.t_bd_supcust_info
                        where c.supcust_no == item.main_supcust
                        from d in Repository.t_bd_item_cls
                        where d.item_clsno == item.item_clsno
                        select new
                        {
                            sup_name = c.sup_name,
                            item_clsname = d.item_clsname
                        }).Select(dto => new DODetailDTO
                        {
                            sup_name = dto.sup_name,
                            item_clsname = dto.item_clsname
                        });

            // One database query. With several matches on either side only the first pair is used.
            var list2 = list.ToList();
            // sup_name and item_clsname must be non-null because ToString is called on them. Tax
            // comes from purchase_tax here, unlike the barcode expansion, which uses sale_tax.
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
                sup_name = list2[0].sup_name.ToString(),
                item_clsname = list2[0].item_clsname.ToString(),
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return retValue;
        }
        /// <summary>
        /// Makes one line per variant in items with the same item_no. For example, three variant
        /// rows for that product give three lines that differ only in barcode, colour and size.
        /// </summary>
        protected override List<DOItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            var retList = new List<DOItemDTO>();
            // Without variant data, the single-argument overload builds the result instead.
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            // Repeated variant rows are not merged, so each repeat adds its own line.
            var src = items.Where(m => m.item_no == item.item_no).ToList();
            if (src == null || src.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            src.ForEach(p =>
                {
                    // Product fields come from item, including item_clsname, so no database lookup
                    // is made here. Only the variant fields come from p.
                    retList.Add(new DOItemDTO
                    {
                        item_no = item.item_no,
                        item_name = item.item_name,
                        item_subno = item.item_subno,
                        item_rem = item.item_rem,
                        unit_no = item.unit_no,
                        item_size = item.item_size,
                        spec = item.purchase_spec,
                        base_price = item.base_price,
                        tax = item.sale_tax,
                        sale_price = item.sale_price,
                        pro_code1 = item.pro_code1,
                        pro_code2 = item.pro_code2,
                        pro_code3 = item.pro_code3,
                        pro_code4 = item.pro_code4,
                        pro_code5 = item.pro_code5,
                        pro_code6 = item.pro_code6,
                        stock_type = item.stock_type,
                        stock_qty = item.stock_qty,
                        item_clsno = item.item_clsno,
                        item_brand = item.item_brand,
                        cost_price = item.avg_cost,
                        main_supcust = item.main_supcust,
                        valid_days = item.valid_days,
                        place_no = item.place_no,
                        place_name = item.place_name,
                        price = item.price,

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
