/*
 * Builds sheet detail and item DTOs for this app service and recomputes their derived amounts.
 * Query results become fresh detail rows with zero quantities. After a scan, an item edit or an
 * import, each refresh derives the case quantity, line amount, sale total, contained tax and
 * margin rate from real_qty and the prices. The import overload first copies mapped columns from a
 * DataRow, then runs the same arithmetic.
 */
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class DCAppService: BaseBusinessAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region//执行SQL，刷新单据中不同部分的值

        /// <summary>
        /// New rows start with zero quantities and amounts and an empty memo, so the refresh
        /// methods fill them in later. Spec and tax come from the purchase fields, and the cost
        /// price comes from avg_cost.
        /// </summary>
        protected override List<DCDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.Select(item => new DCDetailDTO()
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
                stock_type = item.stock_type,
                product_area = item.product_area,
                valid_days = item.valid_days,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost, //成本价
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                stock_qty = item.stock_qty
            }).ToList();
        }

        protected override void RefreshScanDetailDTO(DCDetailDTO d)
        {
            //如果是扫描进货，总金额为单价*数量
            d.large_qty = d.real_qty / d.spec;
            // Amounts are recomputed from real_qty each time rather than adjusted, so repeated
            // refreshes give the same result.
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            // Tax is extracted from a tax-inclusive amount, for example sub_amt 113 with tax 0.13
            // gives 113 * 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt * d.tax) / (1 + d.tax);
            decimal decTemp = d.sale_total ?? 0;
            // Margin over sale total, for example sale_price 10, price 8 and real_qty 5 give (50 -
            // 40) / 50 = 0.2. A zero sale total divides by 1 instead, giving the negative cost,
            // and a null sale total leaves avg_rate null.
            d.avg_rate = (d.sale_total - d.sub_amt) / (decTemp == 0 ? 1 : decTemp);
        }

        /// <summary>
        /// Applies the same formulas as the detail refresh to item DTOs, so both views of a line
        /// stay consistent.
        /// </summary>
        protected override void RefreshItemDTO(DCItemDTO d)
        {
            //如果是扫描进货，总金额为单价*数量
            d.large_qty = d.real_qty / d.spec;
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = (d.sub_amt * d.tax) / (1 + d.tax);
            decimal decTemp = d.sale_total ?? 0;
            d.avg_rate = (d.sale_total - d.sub_amt) / (decTemp == 0 ? 1 : decTemp);
        }

        protected override void RefreshImportDetailDTO(DCDetailDTO d)
        {
            //如果是扫描进货，总金额为单价*数量
            d.large_qty = d.real_qty / d.spec;
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = (d.sub_amt * d.tax) / (1 + d.tax);
            decimal decTemp = d.sale_total ?? 0;
            d.avg_rate = (d.sale_total - d.sub_amt) / (decTemp == 0 ? 1 : decTemp);
        }
        /// <summary>
        /// Assigns every mapped column before recalculating, so the amounts use the imported
        /// quantity and price.
        /// </summary>
        protected override void RefreshImportDetailDTO(DCDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var item in columnMaps)
            {
                // Only these four destination names are read, and mappings to any other field are
                // ignored.
                switch (item.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[item.source].TryDec();
                        // Negative imported quantities are clamped to zero.
                        if (d.real_qty < 0) d.real_qty = 0;
                        break;
                    case "price":
                        d.price = importData[item.source].TryDec();
                        break;
                    case "valid_date":
                        d.valid_date = importData[item.source].TryDateTime();
                        break;
                    case "produce_date":
                        d.produce_date = importData[item.source].TryDateTime();
                        break;
                }
            }
            // Uses the sale price and tax already on the row, since import does not map those
            // fields.
            d.large_qty = d.real_qty / d.spec;
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = (d.sub_amt * d.tax) / (1 + d.tax);
            decimal decTemp = d.sale_total ?? 0;
            d.avg_rate = (d.sale_total - d.sub_amt) / (decTemp == 0 ? 1 : decTemp);
        }
        #endregion
    }
}
