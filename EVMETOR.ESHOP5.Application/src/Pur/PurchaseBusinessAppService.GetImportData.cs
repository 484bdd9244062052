/*
 * Reads an uploaded purchase import file (Excel or text) into a DataTable and looks up each
 * distinct item code from the column mapped to "item_no" against the stock's item query. That
 * query is narrowed by the branch's self-supply list, channel exclusion, caller-supplied where
 * expressions and the combine_sta filter. For every file row whose code survives, InsertData
 * builds a detail DTO. Rejected codes, with their counters, are written to an Excel file under
 * serverMapPath, and its relative path comes back through txtFilePath. All out parameters are set
 * before the first return, so early exits leave them empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Transactions;
using System.IO;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> : BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO      
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        public override List<TDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // 结果集
            var ret = new List<TDetailDTO>();
            // 文件的业务对应服务器路径
            txtFilePath = string.Empty;
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            bool u8 = dicQueryParams.ContainsKey("u8") ? Convert.ToBoolean(dicQueryParams["u8"]) : false;
            
            // 如果文件不存在，直接返回
            if (!File.Exists(filePath)) return ret;

            // invalid的数据行*********************
            List<int> lstInvalidRow = new List<int>();

            #region GetData
            // 获取数据集
            DataTable table = null;
            string extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            // Only these extensions are read; any other leaves table null, which the next check
            // turns into an ArgumentException.
            if (extension == ".xls" || extension == ".xlsx")
            {
                table = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (extension == ".txt")
            {
                table = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (table == null || table.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            #endregion

            //解析列映射关系
            var mapItemNo= columnMaps.FirstOrDefault(m => m.dest == "item_no");
            // Without an item_no mapping no row can be matched, so an empty list is returned even
            // though the file was already read.
            if (mapItemNo == null) return ret;

            // 行导入
            string sourceItemNoCol = mapItemNo.source; // 条码对应的excel列名
            #region GetItems               
            // Holds one entry per data row, duplicates included; the DataRow indexer throws if the
            // mapped column name is not in the table. Duplicates are removed later, after the
            // query is built.
            List<string> itemNos = table.AsEnumerable().Select(r => r[sourceItemNoCol].ToString()).ToList();
            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";//0 不出组合条码 1 不出散装条码 2 两者都出 
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            IQueryable<InnerItemInfo> items;
            if (string.IsNullOrEmpty(requirePlace))
                items = GetInQueryableItems(stockNo, currentOperId, itemNos);
            else
                items = GetInQueryableItemsWithPlaces(stockNo, currentOperId, itemNos);

            //为出供应链零库存做处理
            var branch = (from op in Repository.t_sys_operator
                                      join br in Repository.t_bd_branch_info
                                      on op.branch_no equals br.branch_no
                                      where op.oper_id == currentOperId
                                      select new { br.branch_header, br.trade_type }).FirstOrDefault();

            // Applies when the operator's branch has trade_type "1" or a header other than "0000".
            // In the first case the branch's own number is used; otherwise the header's number is
            // used. Example: trade_type "2" with header "0001" limits items to codes listed for
            // branch "0001" with status "1" in t_bd_item_self.
            if (branch != null && (branch.trade_type=="1"
                 || branch.branch_header!="0000")//b2转b1采购单的时候
                 )
            {
                string tradeType = branch.trade_type;
                string tempBranchNo = (tradeType == "1") ? currentBranchNo : branch.branch_header;//总部为自己的部门编码，门店为总部部门编码

                // The allowed codes are loaded into memory, and the Contains call then filters the
                // item query by that list.
                var supItemLst = Repository.t_bd_item_self.Where(its => its.branch_no == tempBranchNo && its.status == "1").Select(its => its.item_no).ToList();
                items = items.Where(i => supItemLst.Contains(i.item_no));
            }

            //渠道条码排除
            string invaliditems = string.Empty;
            // Collects excluded channel codes through the ref string; they are copied to the out
            // parameter only when non-blank.
            GetInValidQueryableItems(items, ref invaliditems);
            if (!string.IsNullOrWhiteSpace(invaliditems))
            {
                invailditems = invaliditems;
            }
            items = GetValidQueryableItems(items);

            //添加 ImportDataWhereExpr 的过滤条件
            var expList = CreateImportDataWhereExpr(dicQueryParams);
            if (expList != null && expList.Count > 0)
            {
                foreach (var exp in expList)
                {
                    // Each expression is chained with Where, so an item must satisfy all of them.
                    items = items.Where(exp);
                }
            }

            //散装条码和成组条码过滤
            string expr = "";
            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                expr = GetItemNoTypeDesc(filterItemNoType);
            }

            // Runs the composed query once; every lookup below works on this in-memory list.
            var itemInfos = items.ToList();
            itemNos = itemNos.Distinct().ToList();
            #endregion
            // Counts distinct codes in first-appearance order, not file row positions: codes A, B,
            // A, C give A=1, B=2, C=3.
            int rowNo = 0;
            foreach (string itemNo in itemNos)
            {
                Func<DataRow, bool> where = null;
                rowNo++;

                var item = GetFirstItem(itemNo, itemInfos);              
                // 条码不合法
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRow.Add(rowNo);
                    continue;
                }
                else if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta)) //散装条码和成组条码过滤
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRow.Add(rowNo);
                    continue;
                }
                where = row =>
                       {
                           #region row condition
                           if (!string.IsNullOrEmpty(itemNo))
                           {
                               if (row[sourceItemNoCol].ToString() == itemNo) return true;
                           }

                           return false;
                           #endregion
                       };
                
                // Each accepted code scans the whole table, so a code that appears on several rows
                // yields one InsertData call per row.
                var dataRow = table.AsEnumerable().Where(where);
                if (dataRow != null)
                {
                    dataRow.ToList().ForEach(row =>
                    {
                        #region map data

                        // Receives the shared result list ret, so details accumulate across all
                        // codes.
                        InsertData(item, columnMaps, row, ret);
                        #endregion
                    });
                }
            }

            
            if (lstInvalidItemNo.Count() > 0)
            {
                string fileName = string.Format(@"InvalidItemNo_{0}.xls", DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
                string parentFolder = serverMapPath;
                // The backslash path is the physical location on the server. The forward-slash
                // txtFilePath is the path relative to _exportDirName that is handed back to the
                // caller.
                string destFilePath = string.Format(@"{0}\{1}", parentFolder, fileName);
                txtFilePath = _exportDirName + "/" + fileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidRow, destFilePath, "");
            }

            return ret;
        }

    }
}
