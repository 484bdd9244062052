/*
 * Turns distinct inner item rows into purchase-in detail DTOs, as this service's override of the
 * base purchase service's conversion hook. A projection expression copies each item's identity,
 * category codes, prices and place fields into a fresh detail with zero quantities and amounts.
 * Applying it to the query and materializing the result gives the new detail lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// pi-采购入库单(提供对采购入库单操作的相关服务)
    /// </summary>
    public partial class PIAppService :
        PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO,
        PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO,
        t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 转化
        

        /// <summary>
        /// Because the input is an IQueryable and the mapping is an expression tree, the query
        /// provider can translate the projection rather than running it in memory.
        /// </summary>
        protected override List<PIDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // spec, tax and cost_price come from purchase_spec, purchase_tax and avg_cost;
            // nullable sale_price, price, avg_cost and package_ratio fall back to 0, so an item
            // with null avg_cost gets cost_price 0.
            Expression<Func<DistinctInnerItemInfo, PIDetailDTO>> ex1

                 = item => new PIDetailDTO
                 {
                     item_no = item.item_no,
                     item_name = item.item_name,
                     item_subno = item.item_subno,
                     item_supcust = item.item_supcust,
                     item_rem = item.item_rem,
                     item_size = item.item_size,
                     spec = item.purchase_spec,
                     tax = item.purchase_tax,
                     unit_no = item.unit_no,
                     item_price = item.item_price,
                     pro_code1 = item.pro_code1,
                     pro_code2 = item.pro_code2,
                     pro_code3 = item.pro_code3,
                     pro_code4 = item.pro_code4,
                     pro_code5 = item.pro_code5,
                     pro_code6 = item.pro_code6,
                     stock_type = item.stock_type,
                     large_qty = 0,
                     real_qty = 0,
                     send_qty = 0,
                     sale_price = item.sale_price ?? 0,
                     price = item.price ?? 0,
                     cost_price = item.avg_cost ?? 0,
                     sub_amt = 0,
                     sale_total = 0,
                     tax_amt = 0,
                     memo = "",
                     place_no = item.place_no, 
                     place_name = item.place_name,
                     package_ratio = item.package_ratio ?? 0,
                     untaxed_income = 0,
                     item_brandname = item.item_brandname,
                     item_clsname = item.item_clsname,
                     lining_name = item.lining_name,
                     fabric_name = item.fabric_name,
                     item_picture=item.item_picture,
                 };

            // Select only composes the query; nothing runs yet.
            var result = items.Select(ex1);

            // ToList runs the query once; an empty source gives an empty list.
            return (result.ToList());

        }


        #endregion
    }
}
