/*
 * Reads an uploaded stocktake file in Excel or text form, turns its first-column codes into
 * count-sheet detail rows, and reports the codes that could not be used. GetImportNo loads the
 * file into a DataTable and resolves each code. In SerialNumber mode a code is an item number;
 * otherwise it is looked up in the barcode table. It then queries matching items for the stock
 * with the caller's filters and builds one detail DTO per item, or one per barcode. Codes that
 * fail are collected and written to an Excel file in serverMapPath, and its relative path comes
 * back through txtFilePath. GetImportColumns reads the same file types but returns only the column
 * names, so a caller can inspect the file's layout before importing.
 */
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region 业务单据----》盘点相关----》盘点导入
        /// <summary>
        /// 盘点导入-获取导入的数据(可以导入Excel/TXT格式数据)
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="fileExtension">文件扩展名</param>
        /// <param name="stockNo">仓库号</param>
        /// <param name="dicQueryParams">筛选条件</param>
        /// <param name="currentOperId">当前用户工号</param>
        /// <param name="currentBranchNo">当前用户仓库号</param>
        /// <param name="serverMapPath">根目录物理路径</param>
        /// <param name="total">需要创建实体的导入数据记录总数</param>
        /// <param name="txtFilePath">导出文本文件路径</param>
        /// <param name="hasHeadCol">是否有标题列</param>
        /// <returns>返回能够创建盘点单明细的记录BusinessDetailDTO集合</returns>
        public virtual List<CRDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo, string serverMapPath, out int total, out string txtFilePath, out bool hasHeadCol, out string invailditems)
        {
            // Every out parameter is assigned first, because C# requires that before any return,
            // including the early exits below.
            List<CRDetailDTO> rtnLst = new List<CRDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;
            invailditems = string.Empty;
            hasHeadCol = false;
            List<string> lstInvalidItemSrcNo = new List<string>();//用于存储不能创建明细记录的物料编码(注意,这不是物料本身的编码,而只是条形码,物料编码不知道,需要依靠这些条型码查询得到)
            List<int> lstInvalidItemNoRowIndex = new List<int>();//不符合条件的记录行索引
            // The grid pattern decides how column 0 is read: as item numbers in SerialNumber mode,
            // as barcodes otherwise. A missing key gives an empty string, which fails TryParse.
            string gridPattern = dicQueryParams.ContainsKey("gridPattern") ? dicQueryParams["gridPattern"] : "";
            GridPattern enumGridPattern = GridPattern.StandardTableView;
            // An unparsable or UnKnown pattern ends the import with an empty list and no
            // invalid-item file.
            if (!Enum.TryParse<GridPattern>(gridPattern, out enumGridPattern) || enumGridPattern == GridPattern.UnKnown)
            {
                return rtnLst;
            }
            if (!System.IO.File.Exists(filePath))
            {
                return rtnLst;
            }
            DataTable dtSrc = null;//导入进来的数据
            // The extension is compared with == (ordinal, case-sensitive). Any other extension
            // leaves dtSrc null, which the next check turns into an ArgumentException.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                // The false argument reads the file without a header row, so a header line arrives
                // as data; the loop below detects it by the value "item_no".
                dtSrc = ExcelHelper.GetDataTable(filePath, false);
            }
            else if (fileExtension == ".txt")
            {
                dtSrc = TxtHelper.GetDatatable(filePath, false);
            }
            if (dtSrc == null || dtSrc.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // Only the column count matters later: with exactly two columns the second supplies
            // the counted quantity, and with any other count every quantity stays 0.
            int totalSrcColCount = dtSrc.Columns.Count;
            if (totalSrcColCount < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }
            // total counts every source row, including a header row and repeated codes.
            total = dtSrc.Rows.Count;//填充dtSrc所使用的参数需要在弹出的窗口中确认

            // Distinct first-column codes, so a code listed twice is processed once; in barcode
            // mode only the first matching row's quantity is used.
            List<string> lstItemSrcNo = dtSrc.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).Distinct().ToList();
            List<string> lstItemNo = new List<string>();//数据库中存在的物料编码
            // Maps each item number to all of its barcodes found in the file, so one item can
            // produce several detail rows.
            Dictionary<string, List<string>> itemBacodeMap = new Dictionary<string, List<string>>();

            if (enumGridPattern == GridPattern.SerialNumber)//款号模式，每行查询款号，如果输入的款号存在，创建DTO，不存在加入lstInvalidItemSrcNo
            {
                // In SerialNumber mode the file codes are used as item numbers with no barcode
                // lookup.
                lstItemNo = lstItemSrcNo;
            }
            else//非款号抬头模式，先查询条形码，得到款号集合，再继续
            {
                var itemBacodeResult = base.Repository.t_bd_item_barcode.Where(ib => lstItemSrcNo.Contains(ib.item_barcode));
                List<ItemBarcodePair<string, string>> itemBacodeLst = itemBacodeResult.Select(ib => new ItemBarcodePair<string, string>(ib.item_no, ib.item_barcode)).ToList();
                itemBacodeLst.ForEach(t =>
                {
                    // Grouping example: pairs (A, 111) and (A, 222) give A -> [111, 222].
                    if (itemBacodeMap.Keys.Contains(t.item_no))
                    {
                        itemBacodeMap[t.item_no].Add(t.item_barcode);
                    }
                    else
                    {
                        List<string> barList = new List<string>();
                        barList.Add(t.item_barcode);
                        itemBacodeMap.Add(t.item_no, barList);
                    }
                });
                lstItemNo = itemBacodeLst.Select(t => t.item_no).Distinct().ToList();

                // Each file code with no barcode match, compared trimmed and lower-cased, is
                // recorded once as invalid.
                foreach (var item in lstItemSrcNo)
                {
                    var searchResult = itemBacodeLst.Where(t => t.item_barcode.ToLower().Trim() == item.ToLower().Trim()).ToList();
                    if (searchResult == null || searchResult.Count() < 1)
                    {
                        if (!lstInvalidItemSrcNo.Contains(item.Trim()))
                        {
                            lstInvalidItemSrcNo.Add(item.Trim());
                        }
                        continue;
                    }
                }
            }

            //先查询
            var whereExpr = CreateImportDataWhereExpr(dicQueryParams);
            // filterItemType holds combine_sta values to exclude; these items are checked one by
            // one in the loop below.
            string filterItemType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // Without exact match the item filter is wrapped in % wildcards, e.g. "AB" becomes
            // "%AB%".
            if (!isItemExactMatch)
            {
                itemNo = "%" + itemNo + "%";
            }
            List<SqlParameter> parames = new List<SqlParameter>() {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo)//填充查询组件的前又继续过滤
                };
            // The SQL is restricted to the stock and to lstItemNo; the @branchno and @itemno
            // parameters are bound to it.
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, currentOperId, currentBranchNo, lstItemNo, false, "Standard");//这级的模式不重要
            var srcLst = base.Repository.QueryReadUncommitted<InnerItemInfo>(sql, parames.ToArray());
            var queryableItems = srcLst.AsQueryable();

            var invaildItemNoResult = string.Empty;
            // Invalid items found in the query result are returned as a string through
            // invailditems, separately from the Excel file.
            GetInValidQueryableItems(queryableItems, ref invaildItemNoResult);
            if (!string.IsNullOrWhiteSpace(invaildItemNoResult))
            {
                invailditems = invaildItemNoResult;
            }

            queryableItems = GetValidQueryableItems(queryableItems);//过滤掉部份款式

            // Each expression narrows the previous result, so all of them must hold for an item to
            // stay.
            if (whereExpr != null && whereExpr.Count > 0)
            {
                foreach (var expr in whereExpr)//开始过滤
                {
                    queryableItems = queryableItems.Where(expr);
                }
            }
            // Materialised once, then searched for every item number in the loop below.
            List<InnerItemInfo> parentList = queryableItems.ToList();

            // When this setting is off, negative counts are clamped, e.g. -3 becomes 0.
            var realQtyOpen = base.IsShowSysSetFunc("cr_sheet_realqty");//如果开启允许输入负的盘点数量，则负数也可以，否则设为０
            // Each resolved item number ends in exactly one branch: invalid, header row, excluded
            // by type, SerialNumber DTO, or barcode DTOs.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                var srcItem = lstItemNo[i];
                var tmpItem = GetFirstItem(srcItem, parentList);
                if (tmpItem == null)
                {
                    // An unmatched value equal to "item_no" is the file's header row, so it sets
                    // hasHeadCol instead of being reported.
                    if (srcItem != "item_no")//如果有抬头就不用加入无效列表
                    {
                        lstInvalidItemSrcNo.Add(srcItem);
                        lstInvalidItemNoRowIndex.Add(i + 1);
                    }
                    else
                    {
                        hasHeadCol = true;
                    }
                }
                else if (!string.IsNullOrEmpty(filterItemType) && filterItemType.Contains(((DistinctInnerItemInfo)tmpItem).combine_sta))//在过滤不掉部份款式，所以用这个方式判断
                {
                    lstInvalidItemSrcNo.Add(srcItem);
                    lstInvalidItemNoRowIndex.Add(i);
                }
                else if (enumGridPattern == GridPattern.SerialNumber)
                {
                    // SerialNumber mode ignores any quantity column and sets real_qty to 0;
                    // barcode details are added after the loop.
                    CRDetailDTO dto = Convert2TDetailDTO(tmpItem);
                    dto.real_qty = 0;
                    rtnLst.Add(dto);
                }
                else//其它模式则需要匹配条码也存在并且必须至少存在一条条码
                {
                    // qty stays 0 unless the file has exactly two columns.
                    decimal qty = 0;
                    // Every barcode of the item that came from the file yields its own DTO.
                    List<string> barcodeLst = itemBacodeMap[srcItem];
                    foreach (var barc in barcodeLst)
                    {
                        try
                        {
                            if (totalSrcColCount == 2)
                            {
                                // Takes the first row whose trimmed, lower-cased first cell equals
                                // the barcode; e.g. row "6901, 5" gives qty 5 for barcode 6901.
                                var tmpQtyItem = dtSrc.AsEnumerable().FirstOrDefault(r => SIConverter.TryStr(r[0]).ToLower().Trim() == barc.ToLower().Trim());
                                if (tmpQtyItem == null)
                                {
                                    if (!lstInvalidItemSrcNo.Contains(barc.Trim()))
                                    {
                                        lstInvalidItemSrcNo.Add(barc.Trim());
                                    }
                                    continue;
                                }
                                qty = tmpQtyItem == null ? 0 : SIConverter.TryDec(tmpQtyItem[1]);
                            }
                            CRDetailDTO dto = Convert2TDetailDTO(tmpItem, barc);
                            if (!realQtyOpen)
                            {
                                dto.real_qty = qty < 0 ? 0 : qty;
                            }
                            else
                            {
                                dto.real_qty = qty;
                            }
                            // Called after real_qty is set, so the refresh sees the imported
                            // quantity.
                            RefreshImportDetailDTO(dto);
                            rtnLst.Add(dto);
                        }
                        catch (Exception)//继续读取其它条码尝试模式
                        {
                            lstInvalidItemSrcNo.Add(barc);
                        }
                    }
                }
            }
            if (enumGridPattern == GridPattern.SerialNumber)
            {
                rtnLst = AddBarcodeInfoToStandDetail(rtnLst);
            }
            string dirName = "ExportFiles";
            if (lstInvalidItemSrcNo.Count() > 0)
            {
                // The timestamp has one-second resolution, so two imports in the same second
                // produce the same file name.
                string excelFileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string excelPhysicalPath = serverMapPath;
                string targetFullPath = excelPhysicalPath + "\\" + excelFileName;
                // The caller gets a site-relative path under ExportFiles, while the file itself is
                // written directly into serverMapPath.
                txtFilePath = dirName + "/" + excelFileName;

                // The invalid codes, their row indexes and the pattern name go into the generated
                // sheet.
                ExcelHelper.GenerateExcel(lstInvalidItemSrcNo, lstInvalidItemNoRowIndex, targetFullPath, enumGridPattern.ToString().Trim());
            }
            return rtnLst;
        }

        /// <summary>
        /// 获取导入数据中所有列统计集合
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="fileExtension">文件扩展名</param>
        /// <param name="hasColumnHeader">第一列是否为统计抬头</param>
        /// <returns>返回导入数据中所有列统计集合</returns>
        public virtual List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            List<string> rtnLst = new List<string>();
            // Like GetImportNo, a missing file gives an empty list rather than an exception.
            if (!System.IO.File.Exists(filePath))
            {
                return rtnLst;
            }
            DataTable dtSrc = null;//导入进来的数据
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                // hasColumnHeader is passed to the reader, so when true the column names come from
                // the file's first row.
                dtSrc = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExtension == ".txt")
            {
                dtSrc = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dtSrc == null || dtSrc.Rows.Count == 0)
            {
                // A file with only a header row, or no rows at all, throws instead of returning
                // column names.
                throw new ArgumentException("导入文件没有任何数据！");
            }
            var columns = dtSrc.Columns;
            // Names are added in the table's column order, which matches the file's column order.
            foreach (DataColumn c in columns)
            {
                rtnLst.Add(c.ColumnName);
            }
            return rtnLst;
        }
        #endregion
    }
}
