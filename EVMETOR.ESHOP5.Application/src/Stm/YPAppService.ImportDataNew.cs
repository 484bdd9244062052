/*
 * Turns an Excel or text file of scanned barcodes and counted quantities into stock-check detail
 * DTOs for one warehouse, and reports the barcodes that cannot be used. GetImportDataNew reads the
 * file into a DataTable and queries the matching items. It drops items flagged invalid or rejected
 * by the query filters, then merges repeated barcode rows by summing their quantity columns. It
 * builds one detail per known barcode through RefreshImportDetailDTO, which also derives the
 * difference fields. Rejected barcodes are written to a timestamped .xls file whose relative path
 * is returned through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品盘点应用服务类
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<
        YPMasterDTO,
        YPDetailDTO,
        YPOrderDTO,
        t_im_checkrecord_master,
        t_im_checkrecord_detail>
    {

        /// <summary>
        /// Copies an item's identity, supplier, unit, property codes and stock fields field by
        /// field into a new YPItemDTO; the source item is not changed.
        /// </summary>
        protected YPItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var dto = new YPItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                stock_qty = item.stock_qty,
            };
            return dto;
        }





        protected void RefreshScanDetailDTO(YPDetailDTO d)
        {
            // do nothing now...
        }

        /// <summary>
        /// 刷新从Excel或Txt导入的明细数据（重新计算相关数量）
        /// </summary>
        /// <param name="d"></param>
        protected void RefreshImportDetailDTO(YPDetailDTO d)
        {
            // A missing quantity counts as zero, so c_qty=10, f_qty=8, m_qty=null gives
            // cf_diversity=2 and m_diversity=8.
            d.cf_diversity = d.c_qty.GetValueOrDefault(0) - d.f_qty.GetValueOrDefault(0);
            d.m_diversity = d.f_qty.GetValueOrDefault(0) - d.m_qty.GetValueOrDefault(0);
        }

        /// <summary>
        /// 刷新从Excel或Txt导入的明细数据（重新计算相关数量）
        /// </summary>
        /// <param name="d"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
        protected void RefreshImportDetailDTO(YPDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the four destinations below are read from the row, and a later map with the
            // same dest overwrites an earlier one; any other dest is ignored.
            foreach (var m in columnMaps)
            {
                switch (m.dest)
                {
                    case "c_qty":
                        d.c_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "f_qty":
                        d.f_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "m_qty":
                        d.m_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[m.source]);
                        break;
                    default: break;
                }
            }
            // The differences are computed after every mapped column is applied, so they always
            // match the quantities just set.
            d.cf_diversity = d.c_qty.GetValueOrDefault(0) - d.f_qty.GetValueOrDefault(0);
            d.m_diversity = d.f_qty.GetValueOrDefault(0) - d.m_qty.GetValueOrDefault(0);
        }

        /// <summary>
        /// Output order follows the order of the checks below, not the input order, and a code
        /// repeated in the input yields its label once; an input such as "13" gives two labels
        /// joined by a comma.
        /// </summary>
        protected string GetItemNoTypeDesc(string itemNoTypes)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                if (itemNoTypes.Contains("0"))
                {
                    sb.Append("普通商品,");
                }
                if (itemNoTypes.Contains("1"))
                {
                    sb.Append("捆绑商品,");
                }
                if (itemNoTypes.Contains("2"))
                {
                    sb.Append("制单拆分,");
                }
                if (itemNoTypes.Contains("3"))
                {
                    sb.Append("制单组合,");
                }
                if (itemNoTypes.Contains("4"))
                {
                    sb.Append("自动转货,");
                }
                if (itemNoTypes.Contains("A"))
                {
                    sb.Append("混售商品,");
                }
                if (itemNoTypes.Contains("P"))
                {
                    sb.Append("自动加工,");
                }
            }
            if (sb.Length > 0)
            {
                // Removes the comma left after the last label; an empty or unmatched input returns
                // an empty string.
                return sb.ToString().TrimEnd(',');
            }
            return sb.ToString();
        }

        /// <summary>
        /// The table must already have c_qty, f_qty and m_qty columns; unparsable or empty source
        /// cells become 0.
        /// </summary>
        public virtual void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                var row = bdTable.Rows[i];
                var c_qty = SIConverter.TryDec(row["qty"], 0);
                var f_qty = SIConverter.TryDec(row["qty2"], 0);
                var m_qty = SIConverter.TryDec(row["qty3"], 0);
                row["c_qty"] = c_qty;
                row["f_qty"] = f_qty;
                row["m_qty"] = m_qty;
            }
            //删除数量列
            bdTable.Columns.Remove("qty");
            // The qty columns are gone after one call, so a second call on the same table fails
            // when it reads or removes them.
            bdTable.Columns.Remove("qty2");
            bdTable.Columns.Remove("qty3");
        }


        /// <summary>
        /// 导入商品,如果有没有查到的商品，则生成一份不规范商品的明细表，返回List<Dto>
        /// </summary>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="filePath"></param>
        /// <param name="hasClumnHeader"></param>
        /// <param name="columnMaps"></param>
        /// <returns></returns>
        public List<YPDetailDTO> GetImportDataNew(string filePath,//导入文件的相对路径
            bool hasColumnHeader, //是否有标题
            List<ImportColumnMap> columnMaps, //导入的数据跟目标数据的映射列
            string stockNo, //要盘点的仓库
            Dictionary<string, object> dicQueryParams,
            string currentOperId,
            string currentBranchNo,
            out List<InvalidItemDTO> lstInvalidItemNo,
            out string invailditems,
            string serverMapPath,
            out string txtFilePath)
        {
            //商品明细表集合
            var lstDetailDto = new List<YPDetailDTO>();
            //不正确的商品集合
            lstInvalidItemNo = new List<InvalidItemDTO>();
            //不正确商品编号
            invailditems = string.Empty;
            //返回的文件相对路径
            txtFilePath = string.Empty;

            // A missing file returns an empty list without throwing and without writing an
            // invalid-item file.
            if (!File.Exists(filePath))
            {
                return lstDetailDto;
            }

            DataTable dt = null;
            //取出从web端传来的路径扩展名
            string extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            // The extension is lower-cased first, so ".XLSX" also works; any other extension
            // leaves dt null and ends in the exception below.
            if (extension == ".xls" || extension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (extension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            //获取商品编码和商品条码对照Map
            var imapBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            // Without a barcode mapping there is no key to match rows to items, so nothing is
            // imported.
            if (imapBarcode == null)
            {
                return lstDetailDto;
            }
            var sourceItemNoCol = imapBarcode.source;
            // Keeps every row's barcode, duplicates included; it is passed to the item query and
            // later de-duplicated.
            var lstItemNo = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).ToList();
            var itemNoStr = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            if (!isItemExactMatch)
            {
                // Without exact matching the item filter is wrapped for a SQL LIKE contains-match.
                itemNo = "%" + itemNo + "%";
            }

            //一.条件关键字查找商品
            /*提高查询并保证一次性查询到商品的数量，需加flowTypes条件*/
            var sqlParams = new List<SqlParameter>()
            {
                new SqlParameter("@branchno",  stockNo),
                new SqlParameter("@itemno", itemNo),
                new SqlParameter("@items", string.Join(",", lstItemNo))
            };

            var itemSql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, currentOperId, currentBranchNo, lstItemNo, true, GridPattern.MergeAttrGrid.ToString());
            var lstItems = Repository.QueryReadUncommitted<InnerItemInfo>(itemSql, sqlParams.ToArray()).AsQueryable();
            //将查出的商品根据statics分为异常的商品和正常的商品
            var invaildItems = string.Empty;
            // Collects the invalid item numbers through the ref string before those items are
            // filtered out on the next step.
            GetInValidQueryableItems(lstItems, ref invaildItems);
            if (!string.IsNullOrWhiteSpace(invaildItems))
            {
                invailditems = invaildItems;
            }
            //将了异常商品库存状态的商品过滤掉
            lstItems = GetValidQueryableItems(lstItems);
            //将lstItem中的查询状态的商品过滤掉
            var lstWhereExpr = CreateImportDataWhereExpr(dicQueryParams);
            if (lstWhereExpr != null && lstWhereExpr.Count > 0)
            {
                foreach (var c in lstWhereExpr)
                {
                    // Each expression is chained as another Where, so an item must satisfy all of
                    // them.
                    lstItems = lstItems.Where(c);
                }
            }
            var strNoTypes = string.Empty;
            if (!string.IsNullOrEmpty(itemNoStr))
            {
                strNoTypes = GetItemNoTypeDesc(itemNoStr);
            }
            // Runs the composed query once; every later lookup uses this list.
            var lstAllItems = lstItems.ToList();

            lstItemNo = lstItemNo.Distinct().ToList();
            // 1.将获取的商品集合转成字典,以商品条码为key,在Excel文件中有重复的商品会自动去重
            var dicItems = lstAllItems.ToDictionary(key => key.item_barcode, value => value);

            // 2.将明细单中的商品转成字典，使用Excel文件的商品条码去字典查询，找到装后进行去重

            Dictionary<string, DataRow> dicItemNo2 = new Dictionary<string, DataRow>();
            var colc_qty = columnMaps.FirstOrDefault(m => m.dest == "c_qty");
            var colf_qty = columnMaps.FirstOrDefault(m => m.dest == "f_qty");
            var colm_qty = columnMaps.FirstOrDefault(m => m.dest == "m_qty");

            // The first row for a barcode is kept and later rows with that barcode add their
            // quantities into it, so the original DataTable row is changed in place.
            foreach (DataRow dr in dt.Select())
            {
                var itemBarcode = SIConverter.TryStr(dr[sourceItemNoCol]);
                //去重
                if (!dicItemNo2.Keys.Contains(itemBarcode))
                {
                    dicItemNo2.Add(itemBarcode, dr);
                }
                //两条相同的数据,如果数据列设置成相同，合并数据列
                else if (colc_qty != null && colf_qty != null && colm_qty != null
                    && colc_qty.source == colf_qty.source && colf_qty.source == colm_qty.source)
                {
                    // When all three quantities map to one source column, it is summed only once;
                    // summing it per quantity would add each value three times.
                    var c_qty = Converter.Get<decimal>(dr[colc_qty.source], 0.00M);
                    dicItemNo2[itemBarcode][colc_qty.source] = Converter.Get<decimal>(dicItemNo2[itemBarcode][colc_qty.source], 0M) + c_qty;
                }
                else
                {
                    // Each distinct source column is summed once; a column shared with an earlier
                    // quantity is skipped. Rows A(c=2) and A(c=3) leave 5 in the first row.
                    if (colc_qty != null)
                    {
                        var c_qty = Converter.Get<decimal>(dr[colc_qty.source], 0.00M);
                        dicItemNo2[itemBarcode][colc_qty.source] = Converter.Get<decimal>(dicItemNo2[itemBarcode][colc_qty.source], 0M) + c_qty;
                    }
                    if (colf_qty != null && (colc_qty == null || colf_qty.source != colc_qty.source))
                    {
                        var f_qty = Converter.Get<decimal>(dr[colf_qty.source], 0.00M);
                        dicItemNo2[itemBarcode][colf_qty.source] = Converter.Get<decimal>(dicItemNo2[itemBarcode][colf_qty.source], 0M) + f_qty;
                    }
                    if (colm_qty != null && (colc_qty == null || colm_qty.source != colc_qty.source)
                        && (colf_qty == null || colm_qty.source != colf_qty.source))
                    {
                        var m_qty = Converter.Get<decimal>(dr[colm_qty.source], 0.00M);
                        dicItemNo2[itemBarcode][colm_qty.source] = Converter.Get<decimal>(dicItemNo2[itemBarcode][colm_qty.source], 0M) + m_qty;
                    }
                }
            }

            //Excel文件中的条码去字典查询,只有找到才会加入结果集
            var ynum = 0;
            // The list now holds distinct barcodes in first-seen order, so ynum is a position in
            // that list, not a row number of the file: for A,B,A,C, C gets 3.
            foreach (var v in lstItemNo)
            {
                ynum++;
                // 商品不存在处理
                if (!dicItems.Keys.Contains(v))
                {
                    lstInvalidItemNo.Add(new InvalidItemDTO(v, ynum, "商品不存在或已淘汰"));
                    continue;
                }

                var item = dicItems[v];
                // Items whose combine_sta appears in the filter string are rejected even though
                // they exist.
                if (!string.IsNullOrEmpty(itemNoStr) && itemNoStr.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(new InvalidItemDTO(v, ynum, string.Format("过滤的商品类型：[{0}](组合,拆分,自动转货等)", itemNoStr)));
                    continue;
                }
                // Every barcode here came from the same column that filled dicItemNo2, so its
                // merged row is looked up here.
                if (dicItemNo2.Keys.Contains(v))
                {
                    var dr = dicItemNo2[v];
                    // The detail starts from the item's data, then quantities and the barcode come
                    // from the merged row and the differences are recomputed.
                    var detailItem = Convert2TDetailDTO(item);
                    detailItem.item_barcode = item.item_barcode;
                    RefreshImportDetailDTO(detailItem, columnMaps, dr);
                    lstDetailDto.Add(detailItem);
                }
            }

            if (lstInvalidItemNo.Count() > 0)
            {
                // The timestamp down to the second keeps file names apart between imports; two
                // imports in the same second share a name.
                var fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var serverImportPath = serverMapPath;
                var serverFilePath = serverImportPath + "\\" + fileName;
                // The caller gets the path under the export directory, while the file itself is
                // written under serverMapPath.
                txtFilePath = _exportDirName + "/" + fileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, serverFilePath);
            }
            return lstDetailDto;
        }
    }

}
