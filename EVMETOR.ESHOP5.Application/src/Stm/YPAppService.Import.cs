/*
 * Turns an Excel or text import file into check-record detail DTOs, and saves edits to an existing
 * sheet. GetImportNo and GetImportData read the file into a DataTable and take item numbers from
 * the first or mapped column. They fetch candidates through GetInQueryableItems, narrow them with
 * GetValidQueryableItems and the CreateImportDataWhereExpr expressions, run the query once, then
 * match each file value in memory with GetFirstItem. GetImportColumns returns only the column
 * names, which a caller can use to build the column map that GetImportData expects.
 * GetAuthorizationSQL builds an SQL filter fragment from brand and class rights, and SaveUpdate
 * writes detail changes, replaces the sheet's barcode quantity rows in batches, then updates the
 * master.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        #region 扩展方法
        #region 查询款式
        /// <summary>
        /// 生成数据权控制SQL脚本
        /// </summary>
        public virtual string GetAuthorizationSQL(string curOperId)
        {
            // The result is a string of " and ..." clauses against the alias ii, appended to a
            // caller's query; an empty string adds no restriction.
            StringBuilder sb = new StringBuilder();
            // When the price data-authorization setting is off, nothing is appended and the empty
            // string is returned.
            if (_sysSetSrv.UsePriceDataAuthorization())
            {
                // 查询数据权限
                List<Domain.Admin.Contract.DataRight> dataRights = _grantSrv.GetDataRights(curOperId);
                // An operator with no data rights at all gets " and 1 = 2", which is false for
                // every row, so the query returns nothing.
                if (dataRights.Count > 0)
                {
                    // If any right is of Price type, no brand or class clauses are built and the
                    // result stays empty.
                    if (!dataRights.Any(e => e.dataRightType == Domain.Admin.Contract.DataRightType.Price))
                    {
                        // 未设置价格带权限时，按品牌、品类控制
                        int wordCount = 2; // 默认2位
                        // wordCount is the length of the first code in each right's list, and
                        // codes are compared as prefixes of that length. For example, class codes
                        // ["01","02"] give wordCount 2 and the clause substring(ii.item_clsno,1,2)
                        // in ('01','02').
                        List<string> typeList;
                        foreach (var dataRight in dataRights)
                        {
                            if (dataRight.typeList.Count() > 0)
                            {
                                wordCount = dataRight.typeList[0].Count();
                            }

                            // Each code is wrapped in quotes with inner single quotes doubled, so
                            // O'K becomes 'O''K'; a null code formats as ''.
                            typeList = dataRight.typeList.Select(e => string.Format("'{0}'", e == null ? e : e.Replace("'", "''"))).ToList();
                            if (dataRight.dataRightType == DataRightType.Brand)
                            {
                                //品牌数据权
                                if (dataRight.typeList.Count > 0)
                                {
                                    // The setting defaults to "0" when absent; only "1" compares
                                    // the whole brand code instead of a prefix.
                                    var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                    if(brand_one_level_6bit=="1")
                                    {
                                        sb.Append(" and ii.item_brand in (" + string.Join(",", typeList) + ")");
                                    }
                                    else
                                    {
                                        // Prefix match: brand "ABC123" with wordCount 3 passes
                                        // when 'ABC' is in the list.
                                        sb.Append(" and substring(ii.item_brand,1," + wordCount + ") in (" + string.Join(",", typeList) + ")");
                                    }
                                }
                            }
                            // Brand and class clauses are all joined with "and", so each extra
                            // right narrows the result further.
                            if (dataRight.dataRightType == DataRightType.Class)
                            {
                                // 品类数据权
                                if (dataRight.typeList.Count > 0)
                                {
                                    sb.Append(" and substring(ii.item_clsno,1," + wordCount + ") in (" + string.Join(",", typeList) + ")");
                                }
                            }
                        }
                    }

                }
                else
                {
                    return " and 1 = 2";
                }
            }
            return sb.ToString();
        }
        #endregion

        #region 查询盘点款式
        /// <summary>
        /// 导入款号及数量生成盘点明细
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<YPDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo,
            Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, out int total)
        {
            // total counts every data row in the file, including rows whose item is never found.
            total = 0;
            var dtos = new List<YPDetailDTO>();
            // A missing file returns an empty list with total 0 instead of throwing.
            if (!File.Exists(filePath))
            {
                return dtos;
            }
            DataTable dt = null;
            // The extension is compared exactly as passed, so ".XLS" matches neither branch,
            // leaves dt null and leads to the no-data exception below.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                // false as the header flag makes the first row count as data.
                dt = ExcelHelper.GetDataTable(filePath, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            if (dt.Columns.Count < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }
            // The filterItemNoType value is cast through dynamic so the stored object converts to
            // string at runtime; without the key the filter is empty and no status is excluded.
            string combine_sta = dicQueryParams.ContainsKey("filterItemNoType") ? (dynamic)dicQueryParams["filterItemNoType"] : "";
            total = dt.Rows.Count;
            // Duplicates are kept, so an item number listed twice produces two details.
            var lstItemNoInFile = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).ToList();
            // 先把要查询的数据全部查询出来，最后再一并赋值
            var items = GetInQueryableItems(stockNo, currentOperId, lstItemNoInFile);

            #region 可用状态控制
            // items is still a deferred query; the Where calls below compose into it before
            // anything runs.
            items = GetValidQueryableItems(items);

            // 检索条件
            List<Expression<Func<InnerItemInfo, bool>>> whereExpr = CreateImportDataWhereExpr(dicQueryParams);
            // 检索条件
            if (whereExpr != null)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> expr in whereExpr)
                {
                    items = items.Where(expr);
                }
            }
            #endregion

            // One database round trip; all matching after this point happens in memory against
            // fItems.
            var fItems = items.ToList(); // 执行查询
            // When the setting is on, negative quantities pass through unchanged.
            var canRealQtyEdit = base.IsShowSysSetFunc("cr_sheet_realqty"); // 盘点实盘数量是否可编辑[可编辑则允许负数]
            // 实际赋值要一条一条的，因为数量不同
            foreach (var itemNo in lstItemNoInFile)
            {
                // 判断依据：item_no、item_subno、item_supcust、item_rem、item_barcode
                var item = GetFirstItem(itemNo, fItems);
                if (item == null)
                {
                    continue;
                }
                #region 排除款式状态不可转单的
                // This is a substring test on the filter string: with filter "AB", items whose
                // combine_sta is "A", "B" or "AB" are skipped.
                if (!string.IsNullOrEmpty(combine_sta) && combine_sta.Contains(item.combine_sta))
                {
                    continue;
                }
                #endregion
                // The quantity comes from the first file row whose first column equals itemNo
                // exactly, with 0 as the fallback. Repeated item numbers therefore all get that
                // first row's quantity, and a one-column file gives 0.
                var qty = dt.Columns.Count > 1 ? SIConverter.TryDec(dt.AsEnumerable().First(r => SIConverter.TryStr(r[0]) == itemNo)[1], 0) : 0;
                var dto = Convert2TDetailDTO(item);
                // 盘点实盘数量不可编辑时，负数按0处理
                if (!canRealQtyEdit)
                {
                    // Negatives are clamped, e.g. -3 becomes 0 while 5 stays 5.
                    dto.c_qty = qty < 0 ? 0 : qty;
                }
                else
                {
                    dto.c_qty = qty;
                }
                // Runs after c_qty is set so values that depend on the quantity are refreshed.
                RefreshImportDetailDTO(dto);
                dtos.Add(dto);
            }
            return dtos;
        }
        #endregion


        /// <summary>
        /// With hasColumnHeader false, the names are whatever defaults the helper assigns.
        /// </summary>
        public virtual List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            var lstColumns = new List<string>();
            if (!File.Exists(filePath))
            {
                return lstColumns;
            }

            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // Names are returned in DataTable column order.
            foreach (DataColumn colHeader in dt.Columns)
            {
                lstColumns.Add(colHeader.ColumnName);
            }
            return lstColumns;
        }
        #region 导入数据
        /// <summary>
        /// 导入货号
        /// </summary>
        public virtual List<YPDetailDTO> GetImportData(string filePath,
            bool hasColumnHeader, List<ImportColumnMap> columnMaps,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo,
            out List<string> lstInvalidItemNo,
            out string invailditems
            )
        {
            invailditems = string.Empty;
            var ret = new List<YPDetailDTO>();
            lstInvalidItemNo = new List<string>();
            if (!File.Exists(filePath))
            {
                return ret;
            }

            DataTable dt = null;
            // Unlike GetImportNo, the extension is taken from the path and lower-cased, so ".XLSX"
            // is accepted.
            string ext = Path.GetExtension(filePath);
            ext = ext.ToLower(); //.xls,.xlsx,.txt
            if (ext == ".xls" || ext == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (ext == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // 动态列检索款式信息
            string combine_sta = dicQueryParams.ContainsKey("filterItemNoType") ? (dynamic)dicQueryParams["filterItemNoType"] : "";
            // A map whose dest is "item_no" is required; without it an empty list is returned and
            // no exception is raised.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            if (mapItemNo == null)
            {
                return ret;
            }
            string sourceItemNoCol = mapItemNo.source;
            // source names the DataTable column that holds item numbers.
            var lstItemNoInFile = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).ToList();
            var items = GetInQueryableItems(stockNo, currentOperId, lstItemNoInFile);

            var strInvailditems = string.Empty;
            // Invalid items are described from the unfiltered query; this must run before the next
            // line replaces items with the valid subset.
            GetInValidQueryableItems(items, ref strInvailditems);
            if (!string.IsNullOrWhiteSpace(strInvailditems))
            {
                invailditems = strInvailditems;
            }
            items = GetValidQueryableItems(items);

            // 检索条件
            List<Expression<Func<InnerItemInfo, bool>>> whereExpr = CreateImportDataWhereExpr(dicQueryParams);
            // 检索条件
            if (whereExpr != null)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> expr in whereExpr)
                {
                    items = items.Where(expr);
                }
            }
            var fItems = items.ToList();
            // Distinct makes each item number run once; repeated rows for "P" items are still
            // picked up by the row scan below.
            lstItemNoInFile = lstItemNoInFile.Distinct().ToList();
            foreach (var itemNo in lstItemNoInFile)
            {
                var item = GetFirstItem(itemNo, fItems);
                if (item == null)
                {
                    // File values that match no item in any lookup field are reported back through
                    // lstInvalidItemNo.
                    lstInvalidItemNo.Add(itemNo);
                    continue;
                }

                #region 添加对非法款号的收集
                if (!string.IsNullOrEmpty(combine_sta) && combine_sta.Contains(item.combine_sta))
                {
                    // Items excluded by the status filter are reported as invalid rather than
                    // silently skipped.
                    lstInvalidItemNo.Add(itemNo);
                    continue;
                }
                #endregion
                #region stock_type为P：文件中每一行生成一条明细
                // For stock_type "P", each file row with this item number becomes its own detail;
                // three rows of "A01" give three details. Every other type uses only the first
                // matching row.
                if (item.stock_type == "P")
                {
                    var rows = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                    // 循环添加明细数据
                    if (rows != null)
                    {
                        var list = rows.ToList();
                        list.ForEach(row =>
                        {
                            var dto = Convert2TDetailDTO(item);
                            RefreshImportDetailDTO(dto, columnMaps, row);
                            ret.Add(dto);
                        });
                    }
                }
                #endregion
                #region 其他：取文件中第一行
                else
                {
                    var dto = Convert2TDetailDTO(item);
                    // Rows are found by exact string equality on the raw file value, without the
                    // trimming that GetFirstItem applies.
                    var drItem = dt.AsEnumerable().FirstOrDefault(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                    if (drItem != null)// 判空注意
                    {
                        RefreshImportDetailDTO(dto, columnMaps, drItem);
                        ret.Add(dto);
                    }
                }
                #endregion
            }

            return ret;
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// Fields are tried in order: item_no, item_subno, item_supcust, item_rem, then
        /// item_barcode. The first field with a match wins, and within a field the first item in
        /// list order. Both sides are trimmed, so " A01 " matches "A01". Returns null when no field
        /// matches.
        /// </summary>
        protected virtual InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items)
        {
            // 判断依据：item_no、item_subno、item_supcust、item_rem、item_barcode
            var item = items.FirstOrDefault(p =>
                                        p.item_no != null
                                        && p.item_no.Trim() == itemNo.Trim() //忽略前后空格
                                        );
            if (item != null)
            {
                return item;
            }
            item = items.FirstOrDefault(p =>
                                        p.item_subno != null
                                        && p.item_subno.Trim() == itemNo.Trim() //忽略前后空格
                                        );
            if (item != null)
            {
                return item;
            }
            item = items.FirstOrDefault(p =>
                                        p.item_supcust != null
                                        && p.item_supcust.Trim() == itemNo.Trim() //忽略前后空格
                                        );
            if (item != null)
            {
                return item;
            }
            item = items.FirstOrDefault(p =>
                                        p.item_rem != null
                                        && p.item_rem.Trim() == itemNo.Trim() //忽略前后空格
                                        );
            if (item != null)
            {
                return item;
            }
            item = items.FirstOrDefault(p =>
                                        p.item_barcode != null
                                        && p.item_barcode.Trim() == itemNo.Trim() //忽略前后空格
                                        );

            return item;
        }

        /// <summary>
        /// Returns a new empty list; dicQueryParams is not read.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {

            List<Expression<Func<InnerItemInfo, bool>>> lst = new List<Expression<Func<InnerItemInfo, bool>>>();
            return lst;
        }
        #endregion
        #region 条码明细
        /// <summary>
        /// 创建条码数量明细
        /// </summary>
        /// <param name="master"></param>
        /// <param name="barcodeQtyDTo"></param>
        /// <returns></returns>
        protected virtual t_im_sheet_barcode_qty CreateBarcodeDetail(t_im_checkrecord_master master, YPBarcodeQtyDTO barcodeQtyDTo)
        {
            // line_no is fixed at 0; when the master has no trans_no, the first two characters of
            // sheet_no are used, e.g. "PD0001" gives "PD".
            t_im_sheet_barcode_qty detBarcode = new t_im_sheet_barcode_qty()
            {
                item_barcode = barcodeQtyDTo.item_barcode,
                item_no = barcodeQtyDTo.item_no,
                qty = barcodeQtyDTo.qty, // BarcodeQtyDTO.qty——>t_im_sheet_barcode_qty.qty
                qty2 = barcodeQtyDTo.qty2,
                qty3 = barcodeQtyDTo.qty3,
                sheet_no = master.sheet_no,
                line_no = 0,
                trans_no = master.trans_no ?? master.sheet_no.Substring(0, 2),
            };
            return detBarcode;
        }
        #endregion
       

        #region 更新
        protected virtual bool SaveUpdate(t_im_checkrecord_master master,
           List<t_im_checkrecord_detail> details,
           List<t_im_checkrecord_detail> addedDetails, List<t_im_checkrecord_detail> deletedDetails, List<t_im_checkrecord_detail> updatedDetails,
           List<t_im_sheet_barcode_qty> barcodeDetail,
           string operId, string branchNo, ref string err)
        {
            // The hook runs before any write, so it sees the lists as passed and can act on them
            // first.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // Deletes, adds and property updates are each saved separately, in that order.
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                this.Repository.Remove<t_im_checkrecord_detail>(deletedDetails);
                this.Repository.Save();
            }
            if (addedDetails != null && addedDetails.Count > 0)
            {
                this.Repository.Add(addedDetails);
                this.Repository.Save();
            }
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                // Only the properties listed by GetDetailUpdateProperties are written for updated
                // rows.
                List<Expression<Func<t_im_checkrecord_detail, object>>> fields = GetDetailUpdateProperties();
                this.Repository.UpdateProperties(updatedDetails, fields);
                this.Repository.Save();
            }

            // 1、删除张数量明细
            string deleteSql = "delete from t_im_sheet_barcode_qty where sheet_no=@sheet_no";
            // The parameter is typed VarChar to match the sheet_no column.
            var deleteParam = new SqlParameter[]{
                    new SqlParameter("@sheet_no", SqlDbType.VarChar)
                    };
            deleteParam[0].Value = master.sheet_no;
            // All existing barcode rows for the sheet are removed whatever barcodeDetail holds; a
            // null or empty list leaves the sheet with none.
            this.Repository.Database.ExecuteSqlCommand(deleteSql, deleteParam);
            // 2、新增张数量明细
            if (barcodeDetail != null && barcodeDetail.Count > 0)
            {
                // Statements and their parameters are grouped into batches; the outer lists hold
                // one entry per batch.
                List<List<string>> lstinsertLst = new List<List<string>>();
                List<List<SqlParameter>> lstinsertParamLst = new List<List<SqlParameter>>();
                List<string> lstinsert = new List<string>();
                List<SqlParameter> insertPara = new List<SqlParameter>();
                for (int i = 0; i < barcodeDetail.Count; i++)
                {
                    var bd = barcodeDetail[i];
                    // The row index is built into the statement, and each parameter name gets the
                    // same suffix so names stay unique within one batch.
                    string insertSql = GetInsertBarcodeSQL(i);
                    lstinsert.Add(insertSql);
                    insertPara.Add(new SqlParameter("@sheet_no_" + i, (object)bd.sheet_no));
                    insertPara.Add(new SqlParameter("@item_no_" + i, (object)bd.item_no));
                    insertPara.Add(new SqlParameter("@item_barcode_" + i, (object)bd.item_barcode));
                    insertPara.Add(new SqlParameter("@c_qty_" + i, (object)bd.qty));
                    insertPara.Add(new SqlParameter("@f_qty_" + i, (object)bd.qty2));
                    insertPara.Add(new SqlParameter("@m_qty_" + i, (object)bd.qty3));
                    // Each row adds six parameters, so a batch closes at 334 rows (2004
                    // parameters), below SQL Server's limit of 2100 parameters per command.
                    if (insertPara.Count >= 2000)
                    {
                        // A SqlParameter whose Value is null is not sent at all, so nulls are
                        // replaced with DBNull.Value to insert SQL NULL.
                        insertPara.Where(e => e.Value == null).ToList().ForEach(e => { e.Value = DBNull.Value; });
                        var lst = new List<string>();
                        var lstParam = new List<SqlParameter>();
                        // The batch is copied before Clear because the working lists are reused
                        // for the next batch.
                        lst.AddRange(lstinsert);
                        lstParam.AddRange(insertPara);
                        lstinsertLst.Add(lst);
                        lstinsertParamLst.Add(lstParam);
                        lstinsert.Clear();
                        insertPara.Clear();
                    }
                }
                // Flushes the remainder; 700 rows become batches of 334, 334 and 32.
                if (lstinsert.Count > 0)
                {
                    insertPara.Where(e => e.Value == null).ToList().ForEach(e => { e.Value = DBNull.Value; });
                    var lst = new List<string>();
                    var lstParam = new List<SqlParameter>();
                    lst.AddRange(lstinsert);
                    lstParam.AddRange(insertPara);
                    lstinsertLst.Add(lst);
                    lstinsertParamLst.Add(lstParam);
                }
                for (var i = 0; i < lstinsertLst.Count; i++)
                {
                    var lst = lstinsertLst[i];
                    var lstParam = lstinsertParamLst[i];
                    // Each batch is sent as one command, with its insert statements joined by ";".
                    this.Repository.Database.ExecuteSqlCommand(string.Join(";", lst), lstParam.ToArray());
                }
            }
            // The master is updated last, and only the properties listed by
            // GetMasterUpdateProperties are written.
            List<Expression<Func<t_im_checkrecord_master, object>>> updateFields = GetMasterUpdateProperties();
            this.Repository.UpdateProperties(master, updateFields);
            this.Repository.Save();

            // Returns true whenever no exception is thrown; err is not assigned here.
            return true;
        }
        #endregion
        #endregion
    }
}
