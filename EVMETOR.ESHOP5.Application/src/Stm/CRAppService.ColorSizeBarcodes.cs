/*
 * Finds the colours, or the sizes, that have barcodes for one article, optionally filtered by
 * search text and paged. Both methods follow the same path: they build filters on the code table,
 * page the matching codes through Repository.Query, join that page with the article's barcode
 * rows, then fold the joined rows back into one entry per code that lists the paired sizes or
 * colours. The out total comes from the paged code query, so it counts codes, not barcodes.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.Common;
using Quartz;
using Quartz.Impl;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        public virtual List<ColorBarcodeDTO> QueryColorBarcodeWithItemNo(string query, string item_no, int? pageIndex, int? pageSize, out int total)
        {
            var filters = new List<Expression<Func<t_bd_color_code, bool>>>();
            // query is trimmed before the empty check, so a null query throws here instead of
            // meaning no filter, and whitespace-only text adds no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.color_id.Contains(query.Trim()) || e.color_name.Contains(query.Trim()));
            }
            // Keeps only colour codes used by at least one barcode of item_no, so the page and
            // total leave out colours the article lacks.
            filters.Add(e => Repository.t_bd_item_barcode.Any(b => b.item_no == item_no && b.color_id == e.color_id));
            // Paging is requested on the colour codes that have a barcode for this article, before
            // the join with the article's barcodes.
            var codes = Repository.Query<t_bd_color_code, string>(filters, e => e.color_id, asc: true, pageIndex: pageIndex, pageSize: pageSize, total: out total);

            // Yields one row per barcode, so a colour with barcodes in sizes S and M appears twice
            // before grouping.
            var result = codes.Join(Repository.t_bd_item_barcode, e => e.color_id, b => b.color_id, (e, b) => new { e, b }).Where(e => e.b.item_no == item_no)
                .Select(e => new ColorBarcodeDTO { id = e.e.color_id, name = e.e.color_name, size_id = e.b.size_id, item_barcode = e.b.item_barcode }).ToList();

            // GroupBy keeps first-appearance order; every group holds at least one row, which
            // makes item[0] valid below.
            var result_group = result.GroupBy(t => t.id).Select(e => e.ToList()).ToList();
            var current_result = new List<ColorBarcodeDTO>();
            foreach (var item in result_group)
            {
                var group = new ColorBarcodeDTO(){ id = item[0].id, name = item[0].name };
                group.size_group = new List<SizeDTO>();
                item.ForEach(e => {
                    // Each barcode row adds its size, so two barcodes with the same colour and
                    // size give a repeated size entry.
                    group.size_group.Add(new SizeDTO { id = e.size_id });
                });
                // Per-barcode fields are blanked because a grouped entry stands for several
                // barcodes.
                group.size_id = string.Empty;
                group.item_barcode = string.Empty;
                current_result.Add(group);
            }
            return current_result;
        }

        public virtual List<SizeBarcodeDTO> QuerySizeBarcodeWithItemNo(string query, string item_no, int? pageIndex, int? pageSize, out int total)
        {
            var filters = new List<Expression<Func<t_bd_size_code, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.size_id.Contains(query.Trim()) || e.size_name.Contains(query.Trim()));
            }
            // As for colours, only sizes with a barcode for item_no are paged and counted.
            filters.Add(e => Repository.t_bd_item_barcode.Any(b => b.item_no == item_no && b.size_id == e.size_id));
            var codes = Repository.Query<t_bd_size_code, string>(filters, e => e.size_id, asc: true, pageIndex: pageIndex, pageSize: pageSize, total: out total);

            var result = codes.Join(Repository.t_bd_item_barcode, e => e.size_id, b => b.size_id, (e, b) => new { e, b }).Where(e => e.b.item_no == item_no)
                .Select(e => new SizeBarcodeDTO { id = e.e.size_id, name = e.e.size_name, color_id = e.b.color_id, item_barcode = e.b.item_barcode }).ToList();

            // Example: size M with barcodes in colours 01 and 02 becomes one SizeBarcodeDTO with
            // id M and color_group holding 01 and 02.
            var result_group = result.GroupBy(t => t.id).Select(e => e.ToList()).ToList();
            var current_result = new List<SizeBarcodeDTO>();
            foreach (var item in result_group)
            {
                var group = new SizeBarcodeDTO() { id = item[0].id, name = item[0].name };
                group.color_group = new List<ColorDTO>();
                item.ForEach(e => {
                    group.color_group.Add(new ColorDTO() { id = e.color_id });
                });
                group.color_id = string.Empty;
                group.item_barcode = string.Empty;
                current_result.Add(group);
            }
            return current_result;
        }
    }
}
