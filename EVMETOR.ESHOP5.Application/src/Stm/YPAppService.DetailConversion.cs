/*
 * Builds check-record detail DTOs from distinct item info, and joins stored detail rows with
 * barcode info into one table. The three Convert2TDetailDTO overloads copy item fields into a new
 * YPDetailDTO and set its quantity and diversity fields to zero. The queryable overload does this
 * for a whole query. The two-argument overload also copies barcode, colour, size, fabric, lining
 * and picture data. MergeBarcodeDetailTable turns both lists into DataTables, drops detail columns
 * that the barcode table also has, and emits one row for each matching item_no pair.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {

        /// <summary>
        /// Projects every item inside the query and then calls ToList, so the source query runs
        /// here once and the result is a materialized list; an empty query gives an empty list.
        /// </summary>
        protected List<YPDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var itemsDTO = items.Select(item => new YPDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                c_qty = 0,
                f_qty = 0,
                m_qty = 0,
                cf_diversity = 0,
                m_diversity = 0,
            }).ToList();
            return itemsDTO;
        }
        /// <summary>
        /// Copies only the basic item fields; the colour, size, barcode and material fields keep
        /// their DTO defaults, unlike in the two-argument overload.
        /// </summary>
        protected YPDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            YPDetailDTO detailDTO = new YPDetailDTO();

            detailDTO.item_no = item.item_no;
            detailDTO.item_name = item.item_name;
            detailDTO.item_subno = item.item_subno;
            detailDTO.item_rem = item.item_rem;
            detailDTO.item_size = item.item_size;
            detailDTO.unit_no = item.unit_no;
            detailDTO.pro_code1 = item.pro_code1;
            detailDTO.pro_code2 = item.pro_code2;
            detailDTO.pro_code3 = item.pro_code3;
            detailDTO.pro_code4 = item.pro_code4;
            detailDTO.pro_code5 = item.pro_code5;
            detailDTO.pro_code6 = item.pro_code6;
            // The five quantity and diversity fields start at zero for every new line.
            detailDTO.c_qty = 0;
            detailDTO.f_qty = 0;
            detailDTO.m_qty = 0;
            detailDTO.cf_diversity = 0;
            detailDTO.m_diversity = 0;
            return detailDTO;
        }


        /// <summary>
        /// Virtual so a derived service can fill in more fields. itemBarcode is stored exactly as
        /// given, null included, while every other value comes from item.
        /// </summary>
        protected virtual YPDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            YPDetailDTO detailDTO = new YPDetailDTO();

            detailDTO.item_no = item.item_no;
            detailDTO.item_name = item.item_name;
            detailDTO.item_subno = item.item_subno;
            detailDTO.item_rem = item.item_rem;
            detailDTO.item_size = item.item_size;
            detailDTO.unit_no = item.unit_no;
            detailDTO.pro_code1 = item.pro_code1;
            detailDTO.pro_code2 = item.pro_code2;
            detailDTO.pro_code3 = item.pro_code3;
            detailDTO.pro_code4 = item.pro_code4;
            detailDTO.pro_code5 = item.pro_code5;
            detailDTO.pro_code6 = item.pro_code6;
            detailDTO.c_qty = 0;
            detailDTO.f_qty = 0;
            detailDTO.m_qty = 0;
            detailDTO.cf_diversity = 0;
            detailDTO.m_diversity = 0;

            detailDTO.item_barcode = itemBarcode;
            //兼容扫码盘点带的带出
            detailDTO.color_id = item.color_id;
            detailDTO.color_name = item.color_name;
            detailDTO.size_id = item.size_id;
            detailDTO.size_name = item.size_name;
            //fabric 面料  lnging 里料
            detailDTO.fabric_no = item.fabric_no;
            detailDTO.lining_no = item.lining_no;
            detailDTO.item_picture = item.item_picture;

            detailDTO.lining_name = item.lining_name;

            detailDTO.fabric_name = item.fabric_name;
            return detailDTO;
        }



        public virtual DataTable MergeBarcodeDetailTable(List<t_im_checkrecord_detail> details, List<YPBarcodeInfoDTO> barcodeDetails)
        {
            DataTable detailTable = details.ToDataTable();
            DataTable bdTable = barcodeDetails.ToDataTable();
            DataTable destTable = new DataTable();

            // Removes from the detail table every column that the barcode table also has, except
            // item_no, so the barcode values take their place. For example, details (item_no, qty,
            // item_barcode) and barcodes (item_no, item_barcode, color) leave the details as
            // (item_no, qty).
            foreach (var barColumn in bdTable.Columns)
            {
                var colName = ((DataColumn)barColumn).ColumnName;
                if (colName != "item_no")
                {
                    if (detailTable.Columns.Contains(colName))
                    {
                        detailTable.Columns.Remove(colName);
                    }
                }

            }

            // Copies the remaining detail column names and types into the result table, keeping
            // their order.
            foreach (var detailColumn in detailTable.Columns)
            {
                DataColumn detailCol = (DataColumn)detailColumn;

                if (detailCol.ColumnName == "item_no")
                {
                    DataColumn column = new DataColumn(detailCol.ColumnName, detailCol.DataType);
                    destTable.Columns.Add(column);
                    continue;
                }
                DataColumn column2 = new DataColumn(detailCol.ColumnName, detailCol.DataType);
                destTable.Columns.Add(column2);
            }

            // Appends the barcode columns after the detail columns, skipping item_no so it appears
            // only once; the example ends up as item_no, qty, item_barcode, color.
            foreach (var barColumn in bdTable.Columns)
            {
                DataColumn barCol = (DataColumn)barColumn;
                if (barCol.ColumnName == "item_no")
                {
                    continue;
                }
                DataColumn column = new DataColumn(barCol.ColumnName, barCol.DataType);
                destTable.Columns.Add(column);
            }

            // Inner join on trimmed item_no, so a detail row with no barcode match is left out,
            // and a detail row that matches three barcode rows yields three rows. Skip(1) drops
            // the first barcode value, which lines up with the header only while item_no is the
            // first barcode column.
            var groupTable = from dt in detailTable.AsEnumerable()
                             join bt in bdTable.AsEnumerable()
                             on dt.Field<string>("item_no").Trim() equals bt.Field<string>("item_no").Trim()
                             select dt.ItemArray.Concat(bt.ItemArray.Skip(1));
            foreach (var row in groupTable)
            {
                var dr = destTable.NewRow();
                // The concatenated values follow the column order built above, because ItemArray
                // assigns them by position.
                dr.ItemArray = row.ToArray();
                destTable.Rows.Add(dr);
            }
            return destTable;
        }

    }
}
