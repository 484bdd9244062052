using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 要货单的库存参考：要货门店(branchNo)与配送门店(dBranchNo)的库存，门店编号按前缀汇总其下属仓库
    /// </summary>
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 每个商品一行：本店库存、配送门店库存，开启可订货数量时为配送门店未订完的要货数量
        /// </summary>
        public List<StockModel> QueryStock(string branchNo, string dBranchNo, List<string> itemNos)
        {
            var stocks = Repository.t_im_branch_stock
                .Where(s => itemNos.Contains(s.item_no) && (s.branch_no.StartsWith(branchNo) || s.branch_no.StartsWith(dBranchNo)))
                .Select(s => new { s.item_no, s.branch_no, s.stock_qty }).ToList();
            List<StockModel> orderable = _dySetSrv.DYqty() ? QueryDY(dBranchNo, itemNos) : new List<StockModel>();
            return itemNos.Select(itemNo => new StockModel
            {
                item_no = itemNo,
                stock_qty = stocks.Where(s => s.item_no == itemNo && s.branch_no.StartsWith(branchNo)).Sum(s => s.stock_qty ?? 0),
                other_stock_qty = stocks.Where(s => s.item_no == itemNo && s.branch_no.StartsWith(dBranchNo)).Sum(s => s.stock_qty ?? 0),
                dyqty = orderable.Where(d => d.item_no == itemNo).Sum(d => d.dyqty ?? 0)
            }).ToList();
        }

        /// <summary>
        /// 商品的每个子码一行：本店与配送门店的子码库存
        /// </summary>
        public List<StockModel> QueryBarcodeStock(string branchNo, string dBranchNo, List<string> itemNos)
        {
            return BarcodeStock(branchNo, dBranchNo, Repository.t_bd_item_barcode.Where(b => itemNos.Contains(b.item_no)));
        }

        /// <summary>
        /// 横排模式：colorList 中各颜色的子码一行，本店与配送门店的子码库存
        /// </summary>
        public List<StockModel> QueryBarcodeHonStock(string branchNo, string dBranchNo, List<string> colorList)
        {
            return BarcodeStock(branchNo, dBranchNo, Repository.t_bd_item_barcode.Where(b => colorList.Contains(b.color_id)));
        }

        private List<StockModel> BarcodeStock(string branchNo, string dBranchNo, IQueryable<t_bd_item_barcode> barcodes)
        {
            List<t_bd_item_barcode> list = barcodes.OrderBy(b => b.item_no).ThenBy(b => b.item_barcode).ToList();
            List<string> codes = list.Select(b => b.item_barcode).ToList();
            var stocks = Repository.t_im_barcode_stock
                .Where(s => codes.Contains(s.item_barcode) && (s.branch_no.StartsWith(branchNo) || s.branch_no.StartsWith(dBranchNo)))
                .Select(s => new { s.item_barcode, s.branch_no, s.stock_qty }).ToList();
            return list.Select(b => new StockModel
            {
                item_no = b.item_no,
                item_barcode = b.item_barcode,
                color_id = b.color_id,
                size_id = b.size_id,
                stock_qty = stocks.Where(s => s.item_barcode == b.item_barcode && s.branch_no.StartsWith(branchNo)).Sum(s => s.stock_qty ?? 0),
                other_stock_qty = stocks.Where(s => s.item_barcode == b.item_barcode && s.branch_no.StartsWith(dBranchNo)).Sum(s => s.stock_qty ?? 0)
            }).ToList();
        }
    }
}
