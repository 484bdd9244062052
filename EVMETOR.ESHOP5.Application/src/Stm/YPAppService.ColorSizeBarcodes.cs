/*
 * Looks up one item's barcodes, grouped either by colour or by size. Each method builds filter
 * expressions over the colour or size code table and pages those codes through Repository.Query.
 * It then joins the page to the item's barcode rows and loads the result. Finally it groups the
 * rows by code id and folds each group into one DTO that holds a list of id and barcode pairs. The
 * size method mirrors the colour method with the two roles swapped, and in both the total counts
 * codes, not barcode rows.
 */
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Drawing.Drawing2D;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// query must not be null, because Trim is called on it before any check; item_no is
        /// compared as given.
        /// </summary>
        public virtual List<ColorBarcodeDTO> QueryColorBarcodeWithItemNo(string query, string item_no, int? pageIndex, int? pageSize, out int total)
        {
            var conditions = new List<System.Linq.Expressions.Expression<Func<t_bd_color_code, bool>>>();
            // A blank or whitespace-only query adds no search condition, so every colour code of the item is paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                conditions.Add(e => e.color_id.Contains(query.Trim()) || e.color_name.Contains(query.Trim()));
            }
            // Keeps only colour codes that have at least one barcode row for this item, so every
            // code on the page yields at least one joined row.
            conditions.Add(e => Repository.t_bd_item_barcode.Any(b => b.item_no == item_no && b.color_id == e.color_id));
            // Paging and total apply to the colour codes that have a barcode for this item,
            // before the join.
            var q0 = Repository.Query(conditions, e => e.color_id, true, pageIndex, pageSize, out total);
            // The join turns each paged colour into one row per matching barcode; for example,
            // colour R with sizes S and M gives two rows.
            var q3 = from e in q0
                     join b in Repository.t_bd_item_barcode on e.color_id equals b.color_id
                     where b.item_no == item_no
                     select new ColorBarcodeDTO
                     {
                         id = e.color_id,
                         name = e.color_name,
                         size_id = b.size_id,
                         item_barcode = b.item_barcode,
                     };
            var list = q3.ToList();
            // Grouping runs in memory after ToList, and the groups keep the order in which each id
            // first appears in the joined rows.
            var list2 = list.GroupBy(t => t.id).Select(e => e.ToList()).ToList();
            var result = new List<ColorBarcodeDTO>();
            foreach (var list4 in list2)
            {
                // Id and name come from the first row, since every row in a group shares the same
                // colour code.
                ColorBarcodeDTO color = new ColorBarcodeDTO()
                {
                    id = list4[0].id,
                    name = list4[0].name,
                    size_group = new List<SizeDTO>(),
                };
                list4.ForEach(e =>
                {
                    color.size_group.Add(new SizeDTO() { id = e.size_id, barcode = e.item_barcode });
                });
                // The flat size and barcode fields are set to empty strings, because the per-size
                // values now sit in size_group.
                color.size_id = string.Empty;
                color.item_barcode = string.Empty;
                result.Add(color);
            }
            return result;
        }

        public virtual List<SizeBarcodeDTO> QuerySizeBarcodeWithItemNo(string query, string item_no, int? pageIndex, int? pageSize, out int total)
        {
            var conditions = new List<System.Linq.Expressions.Expression<Func<t_bd_size_code, bool>>>();
            // A blank or whitespace-only query adds no filter here either.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                conditions.Add(e => e.size_id.Contains(query.Trim()) || e.size_name.Contains(query.Trim()));
            }
            // Only sizes that have a barcode for this item are counted in total and paged.
            conditions.Add(e => Repository.t_bd_item_barcode.Any(b => b.item_no == item_no && b.size_id == e.size_id));
            var q0 = Repository.Query(conditions, e => e.size_id, true, pageIndex, pageSize, out total);
            var q3 = from e in q0
                     join b in Repository.t_bd_item_barcode on e.size_id equals b.size_id
                     where b.item_no == item_no
                     select new SizeBarcodeDTO
                     {
                         id = e.size_id,
                         name = e.size_name,
                         color_id = b.color_id,
                         item_barcode = b.item_barcode,
                     };
            var list = q3.ToList();
            var list2 = list.GroupBy(t => t.id).Select(e => e.ToList()).ToList();
            var result = new List<SizeBarcodeDTO>();
            foreach (var list4 in list2)
            {
                // Each size appears once, with one ColorDTO per barcode row of that size.
                SizeBarcodeDTO size = new SizeBarcodeDTO()
                {
                    id = list4[0].id,
                    name = list4[0].name,
                    color_group = new List<ColorDTO>(),
                };
                list4.ForEach(e =>
                {
                    size.color_group.Add(new ColorDTO() { id = e.color_id, barcode = e.item_barcode });
                });
                // Flat colour and barcode fields are emptied, because the values now sit in
                // color_group.
                size.color_id = string.Empty;
                size.item_barcode = string.Empty;
                result.Add(size);
            }
            return result;
        }
    }
}
