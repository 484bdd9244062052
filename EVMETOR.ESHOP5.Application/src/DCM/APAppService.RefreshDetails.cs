/*
 * Builds and recalculates the line DTOs of the purchase-order service. Convert2TDetailDTO turns
 * distinct item records into blank detail lines that carry only item master data. The refresh
 * methods then derive box count, amounts, tax and margin rate from quantity, unit spec, prices and
 * tax rate. The import overload first copies mapped spreadsheet columns onto the line and then
 * runs the same calculation, so imported values flow into every derived field.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 采购订单应用服务
    /// </summary>
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Projects each item into a new detail line, taking spec and tax from the purchase fields
        /// and cost_price from the average cost. Quantities and amounts start at zero and memo
        /// starts empty. ToList runs the query and returns a detached list.
        /// </summary>
        protected override List<APDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var detailDTOs = items.Select(item => new APDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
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
                product_area = item.product_area,     //快衣产地
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            }).ToList();

            return detailDTOs;
        }

        /// <summary>
        /// Each step reads fields set by the steps before it, so the order matters. Example:
        /// real_qty 12, spec 6, price 10, sale_price 15 and tax 0.13 give large_qty 2, sub_amt 120,
        /// sale_total 180, tax_amt 120*0.13/1.13 ≈ 13.81 and avg_rate (180-120)/180 ≈ 0.333.
        /// </summary>
        protected override void RefreshScanDetailDTO(APDetailDTO d)
        {
            // A null spec counts as 1, so large_qty then equals real_qty.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Treats sub_amt as tax-inclusive and extracts the tax share from it rather than
            // adding tax on top.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var temp = d.sale_total.GetValueOrDefault(0);
            // When sale_total is 0, the divisor becomes 1, so avg_rate is -sub_amt instead of a
            // division by zero.
            d.avg_rate = (temp - d.sub_amt.GetValueOrDefault(0)) / (temp == 0 ? 1 : temp);
        }
        protected override void RefreshImportDetailDTO(APDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var temp = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (temp - d.sub_amt.GetValueOrDefault(0)) / (temp == 0 ? 1 : temp);
        }
        /// <summary>
        /// Item lines have no spec, so this skips large_qty and computes only amounts, tax and
        /// margin, in the same order as the detail lines.
        /// </summary>
        protected override void RefreshItemDTO(APItemDTO d)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var temp = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (temp - d.sub_amt.GetValueOrDefault(0)) / (temp == 0 ? 1 : temp);
        }

        /// <summary>
        /// The column overrides must be applied before the recalculation so that the derived
        /// amounts use the imported quantity and price.
        /// </summary>
        protected override void RefreshImportDetailDTO(APDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var columnMap in columnMaps)
            {
                // Matches on the destination field name. Unrecognised names are ignored, and if
                // two maps share a destination, the later one wins.
                switch (columnMap.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[columnMap.source]);
                        break;
                    case "produce_date":    //生产日期
                        d.produce_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                    case "valid_date":      //有效日期
                        d.valid_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                    default:
                        break;
                }
            }

            // Recomputes every derived field with the same formulas as the other refresh methods.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var temp = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (temp - d.sub_amt.GetValueOrDefault(0)) / (temp == 0 ? 1 : temp);
        }

    }
}
