/*
 * Recomputes derived quantity and amount fields on sheet detail and item DTOs, loads barcode stock
 * rows for a branch with optional filters and paging, and copies a sheet detail row under a given
 * sheet number. The scan, import and item refresh paths share one formula: large_qty is real_qty
 * over spec, sub_amt and sale_total are unit price times real_qty, tax_amt is taken out of the
 * tax-inclusive sub_amt, and avg_rate is margin over sale_total. The column-mapped import overload
 * first fills fields from a DataRow and then applies the same formula.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///     要货单应用服务类
    /// </summary>
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        protected override void RefreshScanDetailDTO(DIDetailDTO d)
        {
            // A null spec defaults to 1, so large_qty then equals real_qty.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Extracts the tax already contained in a tax-inclusive amount: sub_amt 113 at tax
            // 0.13 gives 113*0.13/1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0)*d.tax.GetValueOrDefault(0)/(1+d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            // Margin as a fraction of sale_total: sale 100 and sub 80 give 0.2. When sale_total is
            // zero the divisor becomes 1, so the result is -sub_amt, e.g. -80.
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0))/(sa == 0 ? 1 : sa);
        }

        /// <summary>
        /// Item DTOs get the same amount formula, but large_qty is not computed here.
        /// </summary>
        protected override void RefreshItemDTO(DIItemDTO d)
        {
            d.sub_amt = d.price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault(0)*d.tax.GetValueOrDefault(0)/(1+d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0))/(sa == 0 ? 1 : sa);
        }

        protected override void RefreshImportDetailDTO(DIDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0)) / (sa == 0 ? 1 : sa);
        }

        /// <summary>
        /// Only the five listed dest names are read. Other mappings are ignored, and a later
        /// mapping for the same dest overwrites an earlier one. DTO fields without a mapping keep
        /// their prior values.
        /// </summary>
        protected override void RefreshImportDetailDTO(DIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        // Negative quantities are clamped to zero. A null from TryDec stays null,
                        // because a lifted comparison with null is false.
                        if (d.real_qty < 0) d.real_qty = 0;
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[map.source].TryDateTime();
                        break;
                }
                
            }
            // Runs after every mapping is applied, so the amounts use the imported price and
            // quantity.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0)) / (sa == 0 ? 1 : sa);
        }

        public override IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams,
            int? pageIndex, int? pageSize, out int total)
        {
            // A four-character branch number gets "01" appended, e.g. "0001" becomes "000101".
            branchNo = branchNo != "" && branchNo.Length == 4 ? branchNo + "01" : branchNo;
            // A non-empty dBranchNo parameter replaces the branch computed above. Its value is
            // converted through a dynamic ToObject<string>() call.
            string dNo = dicQueryParams.ContainsKey("dBranchNo") ? ((dynamic)dicQueryParams["dBranchNo"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(dNo))
            {
                branchNo = dNo;
            }
            var query = Repository.t_im_barcode_stock
                .Where(p => p.branch_no == branchNo);
            // Each returned expression is chained as another Where, so all of them must hold.
            var queryWheres = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            if (queryWheres != null && queryWheres.Count > 0)
            {
                foreach (var whereExp in queryWheres)
                {
                    query = query.Where(whereExp);
                }
            }
            // Counted before paging, so total reflects every matching row, not just one page.
            total = query.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 3 with size 20 skips 40 rows and takes 20.
                return query.OrderBy(i=>i.item_barcode)
                    .Skip(pageSize.Value * (pageIndex.Value - 1))
                    .Take(pageSize.Value);
            }
            // Without both paging values, all matching rows are returned, sorted by date instead
            // of item_barcode.
            query = query.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
            return query;
        }


        /// <summary>
        /// Builds a new entity bound to sheetNo with only the listed fields copied. Any other
        /// column keeps the new entity's default.
        /// </summary>
        protected t_im_sheet_detail CreateDetailByDiffer(string sheetNo, t_im_sheet_detail dto)
        {
            var newDetail = new t_im_sheet_detail();
            newDetail.flow_id = dto.flow_id;
            newDetail.row_id = dto.row_id;
            newDetail.item_no = dto.item_no;
            newDetail.memo = dto.memo;
            newDetail.real_qty = dto.real_qty;
            newDetail.sheet_no = sheetNo;
            newDetail.sub_amt = dto.sub_amt;
            newDetail.tax = dto.tax;
            newDetail.sale_price = dto.sale_price;
            newDetail.valid_price = dto.valid_price;
            return newDetail;
        }
    }
}
