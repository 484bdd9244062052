using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点记录单的子码：扫描子码录入、店仓的子码批次、单据的子码明细
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// 商品基础查询(明细模式，返回有限条)
        /// </summary>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId,
            string curBranchNo, string gridPattern = "Detail")
        {
            return GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern, false);
        }

        /// <summary>
        /// 扫描子码：子码所属商品唯一有效时 detailDTO 为该子码的明细(初盘数为扫描数量)，返回 1；否则返回 0，msg 为原因
        /// </summary>
        public virtual int GetScanDetail(string stockNo, string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, out YPDetailDTO detailDTO, out string msg)
        {
            detailDTO = null;
            msg = string.Empty;
            var prod = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            if (prod == null || string.IsNullOrEmpty(prod.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return 0;
            }
            string itemNo = prod.item_no;
            dicQueryParams["isItemExactMatch"] = true;
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, "Detail");
            List<InnerItemInfo> items = Repository.QueryReadUncommitted<InnerItemInfo>(sql,
                new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo))
                .Where(d => d.item_subno == d.item_no).ToList();
            List<InnerItemInfo> validItems;
            ValidateItems(items, itemNo, out validItems, ref msg);
            InnerItemInfo item = GetFirstItem(itemNo, validItems);
            if (item == null)
            {
                msg = string.Format("商品【{0}】不存在！", itemNo);
                return 0;
            }
            CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
            detailDTO = Convert2TDetailDTO(item, itemBarcode);
            detailDTO.c_qty = count;
            RefreshScanDetailDTO(detailDTO);
            return 1;
        }

        /// <summary>
        /// 店仓的子码批次；pageIndex 从 1 起，两者都给时按子码分页，否则按生产日期、有效期倒序
        /// </summary>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<t_im_barcode_stock> data = Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);
            foreach (var whereExpr in CreateLoadBarcodeStockWhereExpr(dicQueryParams))
            {
                data = data.Where(whereExpr);
            }
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                return data.OrderBy(i => i.item_barcode).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return data.OrderByDescending(e => e.valid_date).ThenByDescending(e => e.produce_date);
        }

        /// <summary>
        /// 单据的子码明细(t_im_sheet_barcode_qty 的三次盘点数)，带颜色、尺码名称
        /// </summary>
        public virtual List<YPBarcodeInfoDTO> GetBarcodeDetailBySheetNo(string sheetNo)
        {
            return BarcodeInfoDTO.BySheet(Repository, sheetNo);
        }
    }
}
