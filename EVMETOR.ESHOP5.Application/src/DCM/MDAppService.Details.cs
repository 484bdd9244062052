/*
 * Supplies the detail-level hooks of the base sheet service for this sheet type. Item info is
 * turned into detail DTOs whose quantities and amounts start at zero. After a scan, an item edit
 * or a file import, the same formulas rebuild large quantity, amount, sale total, tax and rate
 * from quantity, price, spec and tax. It also pages the stored details of one sheet into DTOs and
 * reports whether a saved detail row differs in the fields that matter here.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///  报损单应用服务
    /// </summary>
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        protected override List<MDDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection goes through the IQueryable provider and ToList materializes it.
            // Unlike the single-item overload, it leaves stock_type, product_area, place_no and
            // place_name unset.
            var outDetails = items.Select(item => new MDDetailDTO()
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
                large_qty = 0m,
                real_qty = 0m,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0m,
                sale_total = 0m,
                tax_amt = 0m,
                memo = ""
            }).ToList();
            return outDetails;
        }

        protected override MDDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Each amount starts at zero and memo starts empty, so a new line adds nothing until a
            // quantity is entered and one of the refresh methods runs.
            return new MDDetailDTO()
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
                product_area = item.product_area,
                large_qty = 0m,
                real_qty = 0m,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0m,
                sale_total = 0m,
                tax_amt = 0m,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name
            };
        }

        protected override void RefreshScanDetailDTO(MDDetailDTO d)
        {
            // Only a null spec falls back to 1, so real_qty 12 with spec 6 gives large_qty 2. A
            // spec of zero still reaches the division.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            // The tax is taken out of a tax-inclusive amount: sub_amt 120 at tax 0.13 gives 120 ×
            // 0.13 / 1.13 ≈ 13.81.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            // With sale_price 15 and price 10 at qty 12, the rate is (180 − 120) / 180 ≈ 0.333. A
            // zero sale total divides by 1 instead, so the rate becomes −sub_amt.
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        protected override void RefreshItemDTO(MDItemDTO d)
        {
            // Uses the same formulas as the scan refresh, so the worked numbers there hold for
            // item rows too.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        protected override void RefreshImportDetailDTO(MDDetailDTO d)
        {
            // Recomputes with the values already on the DTO, because this overload does not read
            // any imported columns.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        /// <summary>
        ///  根据导入文档刷新明细
        /// </summary>
        protected override void RefreshImportDetailDTO(MDDetailDTO d, List<ImportColumnMap> columnMaps
            , DataRow importData)
        {
            // Each map names a source column in the row and a destination field. A destination not
            // listed below is ignored. If two maps share a destination, the later one wins.
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[item.source].TryDec();
                        break;

                    case "price":
                        d.price = importData[item.source].TryDec();
                        break;

                    case "item_barcode":
                        d.item_barcode = importData[item.source].TryStr();
                        break;

                    case "produce_date":
                        d.produce_date = importData[item.source].TryDateTime();
                        break;

                    case "valid_date":
                        d.valid_date = importData[item.source].TryDateTime();
                        break;
                }
            }

            // Runs after the mapping, so an imported real_qty or price is used. Spec, sale_price
            // and tax still come from the item data already on the DTO.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        public List<MDDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // pageIndex may be zero, but pageSize must be positive. Either one may be null.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<MDDetailDTO>();
            // total comes from the inner query and is set before any conversion. The returned list
            // can be shorter if the conversion drops rows.
            var originDatas = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var newDetails = GetDetailDTO(originDatas, branchNo);
            // A null or empty conversion result still gives the caller an empty list, never null.
            if (newDetails != null && newDetails.Any())
            {
                details.AddRange(newDetails);
            }
            return details;
        }

        /// <summary>
        /// Left empty, so the barcode detail table passes through unchanged for this sheet type.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
        }

        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            // Only item_no, valid_price, real_qty and memo are compared. A row that differs only
            // in other columns counts as unchanged.
            if (originModel.item_no != model.item_no) return true;
            if (originModel.valid_price != model.valid_price) return true;
            if (originModel.real_qty != model.real_qty) return true;
            if (originModel.memo != model.memo) return true;
            return false;
        }
    }
}
