/*
 * Builds sales-order detail DTOs from an uploaded Excel or text file. The file is read into a
 * DataTable, item codes are taken from the column mapped to item_no, and matching items are loaded
 * in one query. Depending on requirePlace that query is the plain or the place-aware one, and
 * combined items (combine_sta "1") and extra filters from CreateImportDataWhereExpr are removed.
 * Each file row of a matched code becomes a detail that gets an optional price refresh, the mapped
 * column values and computed amounts. Unmatched or filtered codes are written to an Excel file
 * whose relative path is returned through txtFilePath.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// 根据文件路径获取导入数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hasColumnHeader"></param>
        /// <returns></returns>
        public override List<SODetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            var ret = new List<SODetailDTO>();
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            var rowNo = new List<int>();
            // A missing file gives an empty list with no error, while a readable file with no rows
            // throws below.
            if (!File.Exists(filePath))
            {
                return ret;
            }

            DataTable dt = null;
            string ext = Path.GetExtension(filePath);
            ext = ext.ToLower();
            // Extensions are compared in lower case; any other extension leaves dt null, so it
            // ends in the "no data" exception.
            if (ext == ".xls" || ext == ".xlsx")
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            else if (ext == ".txt")
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            //取出导入数据的顶级集合（商品编码）
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            // Without an item_no mapping no row can be matched, so an empty list is returned.
            if (mapItemNo == null)
            {
                return ret;
            }
            var sourceItemNoCol = mapItemNo.source;
            var lstItemNo = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).ToList();

            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";

            var inItemsQueryable = string.IsNullOrEmpty(requirePlace) ? GetInQueryableItems(stockNo, currentOperId, lstItemNo) : GetInQueryableItemsWithPlaces(stockNo, currentOperId, lstItemNo);

            var strInValidItems = string.Empty;
            // Invalid items are gathered from the query before GetValidQueryableItems narrows it,
            // so invailditems reports what the narrowing will drop.
            GetInValidQueryableItems(inItemsQueryable, ref strInValidItems);
            if (!string.IsNullOrWhiteSpace(strInValidItems)) invailditems = strInValidItems;
            inItemsQueryable = GetValidQueryableItems(inItemsQueryable);

            var whereExprs = CreateImportDataWhereExpr(dicQueryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var exp in whereExprs)
                {
                    // Each expression adds another Where, so all of them must hold for an item to
                    // stay.
                    inItemsQueryable = inItemsQueryable.Where(exp);
                }
            }

            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                GetItemNoTypeDesc(filterItemNoType);
            }

            // The query runs once here; every later lookup by code searches this in-memory list.
            var lstInItems = inItemsQueryable.ToList();
            lstItemNo = lstItemNo.Distinct().ToList();
            // index is the 1-based position in the deduplicated code list, e.g. codes A, B, A, C
            // give C the index 3, and that is the number stored in rowNo.
            var index = 0;
            foreach (var itemNo in lstItemNo)
            {
                index += 1;
                var item = GetFirstItem(itemNo, lstInItems);
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    rowNo.Add(index);
                    continue;
                }
                else if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    rowNo.Add(index);
                    continue;
                }

                // Every file row carrying this code yields its own detail line, so a code listed
                // twice gives two lines.
                var rows = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                if (rows == null)
                    continue;
                rows.ToList().ForEach(row =>
                {
                    var detDTO = Convert2TDetailDTO(item);
                    // The SO_import_price system setting is read once per row; only "1" turns on
                    // the price refresh.
                    var isImportPrice = _sysSetSrv.GetSystemValByVarId("SO_import_price", "0");
                    if (isImportPrice == "1")
                    {
                        //查询特价
                        RefreshImportPrice(detDTO, branchNo, dicQueryParams, currentOperId, currentBranchNo);
                    }

                    // Mapped columns are applied after the price refresh, so a price column in the
                    // file overrides the refreshed price.
                    RefreshImportDetailDTO(detDTO, columnMaps, row);

                    ret.Add(detDTO);
                });
            }


            if (lstInvalidItemNo.Count() > 0)
            {
                // The name carries the time to the second, so two failed imports within the same
                // second target the same file.
                var fileName = string.Concat("InvalidItemNo_", DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), ".xls");
                var mapPath = serverMapPath;
                // The physical path is joined with a backslash, while the path handed back uses a
                // forward slash under _exportDirName.
                var strPath = string.Concat(mapPath, "\\", fileName);

                txtFilePath = string.Concat(_exportDirName, "/", fileName);

                // rowNo is filled in step with lstInvalidItemNo, one index per invalid code.
                ExcelHelper.GenerateExcel(lstInvalidItemNo, rowNo, strPath, "");
            }

            return ret;
        }
        #region 导入数据

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Items with combine_sta "1" are dropped; a null combine_sta is kept.
            items = items.Where(e => e.combine_sta != "1");

            return items;
        }

        protected override void RefreshImportDetailDTO(SODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Destinations without a case are ignored; if two maps name the same destination, the
            // later one wins.
            foreach (var cMap in columnMaps)
            {
                switch (cMap.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[cMap.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[cMap.source]);
                        break;
                    case "valid_price": //实价
                        d.valid_price = SIConverter.TryDec(importData[cMap.source]);
                        break;
                    case "orgi_price"://原价
                        d.orgi_price = SIConverter.TryDec(importData[cMap.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[cMap.source]);
                        break;
                    case "num1":
                        d.num1 = SIConverter.TryDec(importData[cMap.source]);
                        break;
                    case "cost_price":
                        d.cost_price = SIConverter.TryDec(importData[cMap.source]);
                        break;
                }
            }
            //大包装数量
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);//小计金额=实价*数量
            // Sale and original amounts use real plus send quantity, while sub_amt uses real
            // quantity only.
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // tax is a rate included in the price: sub_amt 113 with tax 0.13 gives tax_amt 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));//原价金额
            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);
            // num1 becomes 1 only when no mapped column set it.
            d.num1 = d.num1 ?? 1;
            // With sub_amt 113 and tax 0.13 this gives 100, so tax_amt plus untaxed_income equals
            // sub_amt.
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.cost_price = d.cost_price ?? 0;
        }
        #endregion 导入数据

        /// <summary>
        /// 根据单据编号获取业务单据详情
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Each detail DTO of the sheet becomes one detail entity built with the same sheetNo.
            var ret = GetDetailDTOBySheetNo(sheetNo)
                .Select(d => CreateDetail(sheetNo, d))
                .ToList();

            return ret;
        }


    }
}
