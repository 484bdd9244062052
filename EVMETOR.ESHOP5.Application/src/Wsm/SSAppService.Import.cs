/*
 * Imports detail lines from an Excel or text file into the sheet's detail DTOs, and maps stored
 * details back to entity rows. GetImportData reads the file into a DataTable and collects the item
 * numbers from the column mapped to item_no. It queries matching items, drops invalid ones and
 * applies extra filters from the query parameters. For each matched row it builds a DTO, may
 * refresh its price, then copies mapped columns and recomputes derived amounts. Item numbers that
 * match nothing are written to a spreadsheet whose relative path is returned through txtFilePath.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        public override List<SSDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
            string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            List<SSDetailDTO> ret = new List<SSDetailDTO>();
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;

            List<int> lstInvalidRowCol = new List<int>();
            // A missing file gives an empty list without an error, and the out parameters keep
            // their empty defaults.
            if (!File.Exists(filePath))
            {
                return ret;
            }
            DataTable dt = null;
            string extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            if (extension == ".xls" || extension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (extension == ".txt") {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            // An extension other than .xls, .xlsx or .txt leaves dt null, so it ends up here too.
            if (dt == null || dt.Rows.Count == 0)
                throw new ArgumentException("导入文件没有任何数据！");
            ImportColumnMap mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            // Without an item_no mapping no row can be matched, so nothing is imported.
            if (mapItemNo == null)
            {
                return ret;
            }
            string sourceItemNoCol = mapItemNo.source;

            // One string per file row, in file order and with duplicates; the item query is built
            // from this list.
            var lstImpItemNoStr = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).ToList();

            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            var branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");

            IQueryable<InnerItemInfo> queryableItems;
            // A non-empty requirePlace switches to the item query variant that includes places.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, currentOperId, lstImpItemNoStr);//入库商品
            }
            else {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, currentOperId, lstImpItemNoStr);//入库商品
            }
            string allInValidReasons = string.Empty;            
            // The invalid-item reasons come back through the ref string and are passed out as
            // invailditems before the query is narrowed to valid items.
            GetInValidQueryableItems(queryableItems, ref allInValidReasons);
            if (!string.IsNullOrWhiteSpace(allInValidReasons))
            {
                invailditems = allInValidReasons;
            }
            queryableItems = this.GetValidQueryableItems(queryableItems);

            // Each extra condition is chained with Where; nothing runs until ToList below.
            var whereExprList = CreateImportDataWhereExpr(dicQueryParams);
            if (whereExprList != null && whereExprList.Count > 0)
            {
                foreach (var whereExpr in whereExprList)
                {
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }

            if (!string.IsNullOrEmpty(filterItemNoType)) {
                var itemNoTypeName = GetItemNoTypeDesc(filterItemNoType);
            }
            List<InnerItemInfo> lstDistinctItemInfo = queryableItems.ToList();
            // De-duplicating here means each item number is looked up once, while the row lookup
            // below still yields every file row carrying it.
            lstImpItemNoStr = lstImpItemNoStr.Distinct().ToList();
            int rowCount = 0;
            foreach (string itemNo in lstImpItemNoStr)
            {
                // rowCount is the position in the de-duplicated list, which is what gets recorded
                // next to each invalid item number.
                ++rowCount;
                InnerItemInfo item = GetFirstItem(itemNo, lstDistinctItemInfo);
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowCol.Add(rowCount);
                    continue;
                }
                // This is a substring test: a filter of "12" rejects items whose combine_sta is
                // "1" or "2".
                if (!string.IsNullOrEmpty(filterItemNoType) &&
                    filterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowCol.Add(rowCount);
                    continue;
                }
                // Every file row with this item number becomes its own detail, so a number listed
                // three times gives three details.
                EnumerableRowCollection<DataRow> importData = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                if (importData != null)
                {
                    importData.ToList().ForEach(row =>
                    {
                        SSDetailDTO d = Convert2TDetailDTO(item);
                        // Price refresh runs before the mapped columns are copied, so an imported
                        // valid_price or orgi_price column overrides the refreshed value.
                        if (_sysSetSrv.GetSystemValByVarId("SO_import_price", "0") == "1")
                        {
                            RefreshImportPrice(d, branchNo, dicQueryParams, currentOperId, currentBranchNo);
                        }
                        
                        RefreshImportDetailDTO(d, columnMaps, row);
                        ret.Add(d);
                    });
                }
            }
            // 生成错误文件
            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries a timestamp to the second; it is saved under
                // serverMapPath, and the caller gets a path under _exportDirName with forward
                // slashes.
                string txtFileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string directoryPath = serverMapPath;
                string mapFilePath = directoryPath + "\\" + txtFileName;
                txtFilePath = _exportDirName + "/" + txtFileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidRowCol, mapFilePath, "");
            }
            return ret;

        }

        protected override void RefreshItemDTO(SSItemDTO d)
        {
            // large_qty converts to large units: real_qty 24 with spec 12 gives 2, and a null spec
            // counts as 1. Unlike the detail versions, total_qty here excludes send_qty.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.total_qty = d.real_qty.GetValueOrDefault();
            d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_amt = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Extracts tax from a tax-inclusive amount: sub_amt 113 with tax 0.13 gives 113 × 0.13
            // / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            d.orgi_amt = d.orgi_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
        }
        /// <summary>
        /// Same formulas as the mapping overload below, without reading any file columns.
        /// </summary>
        protected override void RefreshImportDetailDTO(SSDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_amt = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            d.total_qty = d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault();
            d.orgi_amt = d.orgi_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
        }

        protected override void RefreshImportDetailDTO(SSDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the five destinations in the switch are copied; if two maps share a
            // destination, the later one wins.
            foreach (ImportColumnMap columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "valid_price":
                        d.valid_price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "orgi_price":
                        d.orgi_price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "num1":
                        d.num1 = SIConverter.TryDec(importData[columnMap.source]); //数据量
                        break;
                    default:
                        break;
                }
            }
            // Derived values use the freshly imported quantities and prices; null inputs count as
            // zero, except spec, which counts as 1.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_amt = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            d.orgi_amt = d.orgi_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // total_qty counts both real and sent quantities, e.g. 10 real plus 2 sent gives 12.
            d.total_qty = d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault();
            // A num1 still null after mapping becomes 1.
            d.num1 = d.num1.GetValueOrDefault(1); //数据量
        }

        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            var lstDet = GetDetailDTOBySheetNo(sheetNo);
            // One entity per DTO, in the same order, each tagged with sheetNo through
            // CreateDetail.
            List<t_wm_sheet_detail> lstResult = lstDet.Select(d => CreateDetail(sheetNo, d)).ToList();
            return lstResult;
        }
    }
}
