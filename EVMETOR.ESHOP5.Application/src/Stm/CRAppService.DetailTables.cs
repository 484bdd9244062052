/*
 * Builds the detail query for a check sheet, reshapes detail and barcode rows into flat
 * DataTables, and loads the items offered for selection. The two merge methods follow the same
 * steps. They turn the lists into DataTables and build a combined column set that keeps item_no
 * only once. They then inner-join the rows on trimmed item_no and concatenate each detail row's
 * values with the barcode row's values minus its first column. RefreshBarcodeDetailTable works on
 * such a table afterwards, copying qty into real_qty. LoadSelectItems picks item SQL by type,
 * binds @branchno and @itemno, runs it, then fills barcode stock and sorts the rows before
 * counting them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region **Details
        /// <summary>
        /// 单据明细sql语句
        /// </summary>
        /// <param name="dicParams">查询参数</param>
        /// <param name="sheetNo">单据号</param>
        /// <param name="branchNo">单据店仓号</param>
        /// <returns></returns>
        public string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            // The caller must supply @sheetNo when running this text. The inner join to the master
            // limits rows to that sheet. Every join after it is a left join starting from
            // barcodeQty, so an item gets one row per barcode quantity record. A detail line with
            // no barcode record still appears once, with null barcode fields and real_qty 0.
            // sale_total is sale_price times that quantity, e.g. 12.50 * 4 = 50.00.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"
                SELECT detail.flow_id,
		                detail.row_id,
		                RTRIM(detail.item_no) AS item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                ISNULL(brand.item_brandname,'') AS item_brandname,
		                detail.sheet_no,
		                detail.memo,
		                ISNULL(barcodeQty.qty,0.00) AS real_qty,
		                detail.sale_price,
		                detail.produce_date,
		                detail.valid_date,
		                bd.stock_type,
		                bd.valid_days,
		                isnull(barcodeStock.stock_qty,0.00) as stock_qty,
		
		                barcode.item_barcode,
		                barcode.color_id,
                        color.color_name,
                        barcode.size_id,
                        size.size_name,
                        bd.lining_no,
                        isnull(lining.lining_name,'') as lining_name,
                        bd.fabric_no,
                        isnull(fabric.fabric_name,'') as fabric_name,
                        bd.item_picture,
		                (ISNULL(detail.sale_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sale_total,
                        isnull(size.sort_no,0) as sort_no
                FROM t_im_check_detail detail
                inner JOIN t_im_check_MASTER master ON detail.sheet_no = master.sheet_no AND detail.sheet_no = @sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_im_barcode_stock barcodeStock ON master.branch_no = barcodeStock.branch_no AND barcode.item_barcode = barcodeStock.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id

			");
            // orderBy is appended verbatim after the query, so it has to carry its own ORDER BY
            // keyword; null or empty falls back to sorting by row_id.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sbSql.Append(orderBy);
            }
            else
            {
                sbSql.Append(" order by detail.row_id");
            }
            return sbSql.ToString();
        }

        /// <summary>
        /// 将按条码导入的明细整理汇总记录集
        /// </summary>
        /// <param name="details">单据明细</param>
        /// <param name="barcodeDetails">条码明细</param>
        /// <returns></returns>
        public virtual DataTable MergeSizeGroupDetailTable(List<t_im_check_detail> details, List<BarcodeInfoDTO> barcodeDetails)
        {
            //单据明细表
            DataTable dt = details.ToDataTable();

            //得到按颜色分组的每一条码的组合
            DataTable dtBarcode = new DataTable();
            // Columns added without a type are string columns, so qty is held as text here and
            // keeps that type in the merged table.
            dtBarcode.Columns.Add("item_no");
            dtBarcode.Columns.Add("color_name");
            dtBarcode.Columns.Add("size_group");
            dtBarcode.Columns.Add("qty");
            // Barcodes are grouped by item and colour; each group becomes one row whose sizes are
            // joined with commas in list order and whose quantities are summed, e.g. sizes S, M, L
            // with 2, 3, 1 give "S,M,L" and 6. The colour name is taken from the group's first
            // element.
            List<List<BarcodeInfoDTO>> groupList = barcodeDetails.GroupBy(t => new { t.item_no, t.color_id }).Select(e => e.ToList()).ToList();
            foreach (var barcodeDTO in groupList)
            {
                var item_no = barcodeDTO[0].item_no;
                var color_name = barcodeDTO[0].color_name;
                StringBuilder sbSize_group = new StringBuilder();

                decimal qty = 0;
                barcodeDTO.ForEach(o => { if (sbSize_group.Length > 0) { sbSize_group.Append(","); } sbSize_group.Append(o.size_name); qty += o.real_qty; });
                string size_groups = sbSize_group.ToString();

                DataRow drBarcode = dtBarcode.NewRow();
                drBarcode.ItemArray =
                    new object[]
                    {
                        item_no,
                        color_name,
                        size_groups,
                        qty
                    };
                dtBarcode.Rows.Add(drBarcode);
            }

            //新增表
            DataTable allDt = new DataTable();

            //添加dt列
            foreach (DataColumn dataColumn in dt.Columns)
            {

                // Only name and data type are copied, so the merged table has no keys or
                // constraints from the detail table.
                DataColumn cloumn = new DataColumn(dataColumn.ColumnName, dataColumn.DataType);
                allDt.Columns.Add(cloumn);
            }
            //添加过滤表列
            foreach (DataColumn dataColumn in dtBarcode.Columns)
            {
                // item_no is already present from the detail columns; leaving it out here matches
                // the Skip(1) below, since item_no is the first column of dtBarcode.
                if (dataColumn.ColumnName == "item_no")
                {
                    continue;
                }
                DataColumn cloumn = new DataColumn(dataColumn.ColumnName, dataColumn.DataType);
                allDt.Columns.Add(cloumn);
            }

            //将两假表联接后取出规格字段
            var query = from dt1 in dt.AsEnumerable()
                        join boq in dtBarcode.AsEnumerable() on dt1.Field<string>("item_no").Trim() equals boq.Field<string>("item_no").Trim()
                        select dt1.ItemArray.Concat(boq.ItemArray.Skip(1));

            //在新表内加入记录
            foreach (var v in query)
            {
                // Each joined array is the detail row's values followed by colour, size group and
                // qty, in the same order as allDt's columns. Because the join is inner, detail
                // rows with no barcode group are dropped, and an item in three colours yields
                // three rows.
                DataRow dr = allDt.NewRow();
                dr.ItemArray = v.ToArray();
                allDt.Rows.Add(dr);
            }
            return allDt;
        }

        /// <summary>
        /// 将按条码导入的单据明细整理汇总记录集
        /// </summary>
        /// <param name="details">单据明细</param>
        /// <param name="barcodeDetails">条码明细</param>
        /// <returns></returns>
        public virtual DataTable MergeBarcodeDetailTable(List<t_im_check_detail> details, List<BarcodeInfoDTO> barcodeDetails)
        {
            DataTable dt = details.ToDataTable();
            DataTable barcodeDT = barcodeDetails.ToDataTable();

            //新增表
            DataTable allDt = new DataTable();

            // Detail columns that share a name with a barcode column are removed, so the barcode
            // value is the only one kept. item_no stays because it is the join key.
            foreach (DataColumn dataColumn in barcodeDT.Columns)
            {
                var columnName = dataColumn.ColumnName;
                if (columnName != "item_no" && dt.Columns.Contains(columnName))
                {
                    dt.Columns.Remove(columnName);
                }
            }

            //添加表列
            foreach (DataColumn dataColumn in dt.Columns)
            {

                DataColumn cloumn = new DataColumn(dataColumn.ColumnName, dataColumn.DataType);
                allDt.Columns.Add(cloumn);
            }
            //添加过滤表列
            foreach (DataColumn dataColumn in barcodeDT.Columns)
            {
                // The barcode table's item_no is skipped here and its first value is skipped by
                // Skip(1) below. The concatenated arrays line up with these columns only while
                // item_no is the first column produced for BarcodeInfoDTO.
                if (dataColumn.ColumnName == "item_no")
                {
                    continue;
                }
                DataColumn cloumn = new DataColumn(dataColumn.ColumnName, dataColumn.DataType);
                allDt.Columns.Add(cloumn);
            }

            //将两假表联接后取出条码字段
            var query = from t in dt.AsEnumerable()
                        join barcodeInfoDTO in barcodeDT.AsEnumerable() on t.Field<string>("item_no").Trim() equals barcodeInfoDTO.Field<string>("item_no").Trim()
                        select t.ItemArray.Concat(barcodeInfoDTO.ItemArray.Skip(1));

            //在新表内加入记录
            foreach (var v in query)
            {
                // One output row is produced per matching barcode record. Details whose item_no
                // has no barcode record are left out of the result.
                DataRow dr = allDt.NewRow();
                dr.ItemArray = v.ToArray();
                allDt.Rows.Add(dr);
            }
            return allDt;
        }

        /// <summary>
        /// 刷新明细表
        /// </summary>
        /// <param name="bdTable"></param>
        public virtual void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            DataRow dr;
            decimal requirQty;
            decimal qty;

            // Each row's real_qty is overwritten with the value TryDec gives for qty, using 0 as
            // its fallback argument; rows are changed in place and nothing is returned.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                dr = bdTable.Rows[i];
                requirQty = dr["real_qty"].TryDec(1);
                qty = dr["qty"].TryDec(0);
                dr["real_qty"] = qty;
            }
        }
        #endregion

        #region **LoadSelectItems
        /// <summary>
        /// 查询可选的商品
        /// </summary>
        /// <param name="type">brand或class</param>
        /// <param name="id">cls_no 或brand_no</param>
        /// <param name="stockNo">获取库存的仓店号</param>
        /// <param name="dicQueryParams">其他查询控制参数</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前分店仓号</param>
        /// <param name="total">总记录数</param>
        /// <returns></returns>
        public List<CRItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total, string gridPattern = "Standard")
        {
            List<CRItemDTO> resultList = new List<CRItemDTO>();
            total = 0;
            string Sql = string.Empty;
            // type selects how items are filtered: by class, brand or supplier, with id as that
            // key. Any other value leaves Sql empty.
            switch (type)
            {
                case "cls":
                    Sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                case "brand":
                    Sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                case "supply":
                    Sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
            }

            // Without exact matching the search text is wrapped in percent signs for a
            // contains-style match, e.g. "abc" becomes "%abc%". A missing itemNo key gives "%%".
            string itemNoOrName = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            if (!isItemExactMatch)
            {
                itemNoOrName = "%" + itemNoOrName + "%";
            }
            // These parameter names have to match the placeholders written by the three SQL
            // builders.
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemNoOrName),
            };
            var result = Repository.QueryReadUncommitted<CRItemDTO>(Sql, parameters.ToArray()).ToList();
            // Stock filling, sorting and counting run only when rows came back; otherwise the
            // method returns an empty list with total 0. total is the count of every row returned,
            // set after sorting.
            if ((result != null) && (result.Count > 0))
            {
                SetBarcodeStockQty(result, stockNo, gridPattern);
                result = SortList(result, dicQueryParams);
                total = result.Count;
                resultList.AddRange(result);
            }
            return resultList;
        }

        #endregion
    }
}
