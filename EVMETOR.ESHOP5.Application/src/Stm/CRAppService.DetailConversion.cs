/*
 * Supplies the check-sheet service with four helpers: listing every master voucher number, mapping
 * item information to blank detail DTOs, filling detail fields from an imported data row and then
 * deriving quantities and amounts, and a barcode lookup. The lookup reports through its count
 * whether one unique item was found. The import step depends on spec and tax already being set on
 * the DTO, as Convert2TDetailDTO does.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using EVMETOR.ESHOP5.Application.Core;

    using Newtonsoft.Json;
    using EVMETOR.ESHOP5.Entity;
    using System.Data;
    using System.Data.Entity;
    using EVMETOR.ESHOP5.Common;
    using System.Linq.Expressions;

    public partial class CRAppService
        : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {

        /// <summary>
        /// 获取单据的单号
        /// </summary>
        /// <returns></returns>
        public List<string> getVoucherNo()
        {
            // Reads voucher_no from every master row with no filter or ordering.
            var query = Repository.t_im_check_master.Select(m => m.voucher_no);
            return query.ToList();
        }

        protected List<CRDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Each item becomes a detail row with zero quantities and amounts and an empty memo;
            // spec, tax and cost_price come from purchase_spec, purchase_tax and avg_cost, and
            // stock_qty and cr_stock_qty both take cr_stock_qty.
            return items.Select(item => new CRDetailDTO()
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
                sale_price = item.sale_price,

                valid_days = item.valid_days,

                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,

                sub_amt = 0,
                tax_amt = 0,
                
                stock_type = item.stock_type,
                memo = "",

                stock_qty = item.cr_stock_qty,
                cr_stock_qty = item.cr_stock_qty,

                fabric_name = item.fabric_name,
                lining_name = item.lining_name,

                item_picture = item.item_picture
            }).ToList();
        }

        /// <summary>
        /// 为CRDetailDTO生成计算字段。
        /// </summary>
        protected void RefreshImportDetailDTO(CRDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the five listed destination names are applied and any other dest is ignored; if
            // two maps share a dest, the later one wins.
            foreach (var dc in columnMaps)
            {
                switch (dc.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[dc.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[dc.source].TryDec();
                        break;
                    case "produce_date":
                        d.produce_date = importData[dc.source].TryDateTime();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[dc.source].TryStr();
                        break;
                    case "valid_date":
                        d.valid_date = importData[dc.source].TryDateTime();
                        break;
                }
            }
            // Derived after the import loop so they use the imported values; a null spec counts as
            // 1, so real_qty 24 with spec 12 gives large_qty 2.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            // Null price or quantity counts as 0, so price 5 and real_qty 24 give sub_amt 120.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            // Extracts the tax contained in a tax-inclusive amount: sub_amt 120 at tax 0.2 gives
            // 120 × 0.2 / 1.2 = 20.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
        }

        /// <summary>
        /// The return value is the match count; itemDTO is set only on exactly one match, and msg
        /// only on none.
        /// </summary>
        public virtual int GetBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo, out ItemBarcodeDTO itemDTO, ref string msg)
        {
            // Cleared first so the out value stays null for zero or several matches.
            itemDTO = null;

            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            #region 调用业务要求的通用获取商品信息接口
            var doWhere = this.GetLikeQueryableBarcodes(stockNo, queryParams, curOperId, curStockNo);
            List<ItemBarcodeDTO> items = doWhere.ToList();

            var mathcedCount = items.Count();
            if (mathcedCount == 0)
            {
                msg = "没有找到该批次信息!";
                return 0;
            }
            else if (mathcedCount == 1)
            {
                var matchedItem = items.First();
                itemDTO = matchedItem;
                return 1;
            }
            else
            {
                // With several matches only the count is returned, and the caller must narrow the
                // query.
                return items.Count;
            }
            #endregion
        }
    }
}
