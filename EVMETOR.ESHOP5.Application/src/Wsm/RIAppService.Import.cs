/*
 * Turns an uploaded Excel or text file into RI sheet detail rows and rebuilds stored sheet
 * details. GetImportData loads the file into a DataTable, looks up every item number from the
 * mapped column, and drops the ones that are unknown, filtered out or combination master items,
 * collecting them in an invalid list. Each remaining file row becomes its own detail DTO. The
 * DTO's price may be refreshed, then the column maps are copied onto it and its quantities and
 * amounts are recomputed. GetDetailBySheetNo turns the stored detail DTOs of a sheet into
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
		public override List<RIDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath,out string txtFilePath)
		{
			var ret = new List<RIDetailDTO>();
			lstInvalidItemNo = new List<string>();
			invailditems = string.Empty;
			txtFilePath = string.Empty;
			List<int> heanglist = new List<int>();
			if (!File.Exists(filePath))
				return ret;

			DataTable dt = null;
			string extension = Path.GetExtension(filePath);
			extension = extension.ToLower();
			// Only .xls, .xlsx and .txt are read; any other extension leaves dt null, so the check
			// below throws the "no data" error.
			if (extension == ".xls" || extension == ".xlsx")
			{
				dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
			}
			else if (extension == ".txt")
			{
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
			}

			if (dt == null || dt.Rows.Count == 0)
				throw new ArgumentException("导入文件没有任何数据！");
            // Without a map whose dest is "item_no", no row can be matched to an item, so an empty
            // list is returned rather than an error.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
			if (mapItemNo == null) return ret;
			var sourceItemNoCol = mapItemNo.source;

            // This holds one entry per file row, so duplicates stay in until the Distinct call
            // below; the lookups that follow receive the full list.
            var items = dt.AsEnumerable()
                .Select(e=> SIConverter.TryStr( e[sourceItemNoCol]))
                .ToList();
			var itemNoTypeConTxt = (string)Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
			var requirePlace = (string)Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
			var branchNo = (string)Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
			IQueryable<InnerItemInfo> itemsInfo;
			// A non-empty "requirePlace" parameter switches to the lookup that also carries place
			// data.
			if (string.IsNullOrEmpty(requirePlace))
			{
				itemsInfo = GetInQueryableItems(stockNo, currentOperId, items);
			}
			else
			{
				itemsInfo = GetInQueryableItemsWithPlaces(stockNo, currentOperId, items);
			}
			string invalidsCodes = string.Empty;
			// Any invalid item codes are gathered into one string and passed back through
			// invailditems, apart from the per-item list.
			GetInValidQueryableItems(itemsInfo, ref invalidsCodes);
			if (!string.IsNullOrWhiteSpace(invalidsCodes))
				invailditems = invalidsCodes;
			itemsInfo = GetValidQueryableItems(itemsInfo);

			var whereExprs = CreateImportDataWhereExpr(dicQueryParams);

			if (whereExprs != null && whereExprs.Count > 0)
			{
				foreach (var expr in whereExprs)
				{
					// Each extra condition built from the query parameters narrows the query
					// further, so all of them must hold for an item to stay.
					itemsInfo = itemsInfo.Where(expr);
				}
			}

			//排除种类过滤
			if (!string.IsNullOrEmpty(itemNoTypeConTxt))
			{  
				GetItemNoTypeDesc(itemNoTypeConTxt);
			}
			var itemsInfoData = itemsInfo.ToList();
			// The list is made distinct so that each item number is handled once; its file rows
			// are gathered again below.
			items = items.Distinct().ToList();
            var i = 0;
			foreach (var itemNo in items)
			{
				i += 1;
                var item = GetFirstItem(itemNo, itemsInfoData);

                if (item == null)
				{
					lstInvalidItemNo.Add(itemNo);
					heanglist.Add(i);
					continue;
				}

                // This is a substring test on the filter text, so an item counts as excluded
                // whenever its combine_sta appears anywhere in that text.
                if (!string.IsNullOrEmpty(itemNoTypeConTxt) && itemNoTypeConTxt.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    heanglist.Add(i);
                    continue;
                }
          
                // Every file row with this item number gets its own detail. If the same item
                // appears on three rows, it produces three details, each with that row's own
                // quantities.
                var queryRow = from e in dt.AsEnumerable()
							   where SIConverter.TryStr(e[mapItemNo.source]) == itemNo
                               select e;

                foreach (var row in queryRow.ToList())
                {
                    //根据导入设置，重新补充信息
                    var dtlDTO = Convert2TDetailDTO(item);

                    // The price is refreshed only when the system setting is "1", and this happens
                    // before the column maps run, so a mapped price column still overrides it.
                    if (_sysSetSrv.GetSystemValByVarId("SO_import_price", "0") == "1")
                        RefreshImportPrice(dtlDTO, branchNo, dicQueryParams, currentOperId, currentBranchNo);

                    RefreshImportDetailDTO(dtlDTO, columnMaps, row);

                    ret.Add(dtlDTO);
                }
            }
            return ret;
			
		}

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // combine_sta "1" marks a combination master item, which cannot be imported as a
            // detail line.
            items = items.Where(e => e.combine_sta != "1"); //组合主信息 非法
            return items;
        }




        /// <summary>
        /// Recomputes the derived fields, with null read as 0 and a null spec read as 1. For
        /// example, valid_price 10, real_qty 3, send_qty 1 and tax 0.13 give sub_amt 30, total_qty
        /// 4, send_amt 10 and tax_amt 30*0.13/1.13 ≈ 3.45, which is the tax held inside a
        /// tax-inclusive amount.
        /// </summary>
        protected override void RefreshImportDetailDTO(RIDetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);
        }

        protected override void RefreshImportDetailDTO(RIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var mapItem in columnMaps)
            {
                switch (mapItem.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[mapItem.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[mapItem.source]);
                        break;
                    case "valid_price":
                        d.valid_price = SIConverter.TryDec(importData[mapItem.source]);
                        break;
                    case "orgi_price":
                        d.orgi_price = SIConverter.TryDec(importData[mapItem.source]);
                        break;
					case "item_barcode":
						// Inside the foreach, continue skips to the next column map, so a barcode
						// is copied only for stock_type "P".
						if (String.IsNullOrEmpty(d.stock_type) || !d.stock_type.Equals("P"))
							continue;
						d.item_barcode = SIConverter.TryStr(importData[mapItem.source]);
						break;
					case "produce_date":
						// A production date is taken for stock_type "P", or for any item when
						// IgnoreItemBatch is true.
						if ((String.IsNullOrEmpty(d.stock_type) || !d.stock_type.Equals("P")) && !_ssSetSrv.IgnoreItemBatch())
							continue;
						d.produce_date = SIConverter.TryDateTime(importData[mapItem.source]);
						break;
					case "valid_date":
						// This uses the same condition as produce_date, written the other way
						// round.
						if ((!String.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
							d.valid_date = SIConverter.TryDateTime(importData[mapItem.source]);
						break;
					default:
                        break;
                }
            }
            // sub_amt must be set before tax_amt, which is derived from it; the formulas match the
            // one-argument overload.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.total_qty = (d.real_qty ?? 0)+ (d.send_qty ?? 0);
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);
        }

        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            var dtlDTOs = GetDetailDTOBySheetNo(sheetNo);
            // Each detail DTO is turned into an entity tagged with the given sheet number, keeping
            // the DTOs' order.
            var ret = dtlDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
            return ret;
        }


    }
}
