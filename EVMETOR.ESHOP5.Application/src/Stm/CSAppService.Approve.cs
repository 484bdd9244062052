/*
 * Approval hooks for the t_im_comb_split sheet, plus small lookup helpers. Before approval, detail
 * rows with zero quantity are dropped from the list, validated and saved, and then the base checks
 * run. After approval, a t_im_barcode_stock row is created for each barcoded detail and for the
 * barcoded master item that has none yet in the sheet's branch. The helpers read detail rows by
 * sheet number, branch stock, and the sale and cost prices of a reference item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {

        /// <summary>
        /// Changes the caller's details list in place. Any failure returns false with err set, and
        /// a thrown exception becomes its message in err.
        /// </summary>
        protected override bool BeforeApprove(t_im_comb_split_master master, List<t_im_comb_split_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Example: rows with qty 5, 0 and 3 give one zero row, and details shrinks to the
                // two others.
                List<t_im_comb_split_detail> zeroDetails = details.Where(x => x.qty == 0).ToList();
                if (zeroDetails != null && zeroDetails.Count > 0)
                {
                    foreach (var item in zeroDetails)
                    {
                        // Removing from the passed list means the base check and any later step
                        // see only the nonzero rows.
                        details.Remove(item);
                    }
                    // If every row had zero quantity, nothing is left to approve, so approval is
                    // refused.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The pruned list and the stripped rows are validated and saved first, so the
                    // stored sheet matches what the base check then approves.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroDetails, ref err, null))
                        return false;
                    if (!SaveUpdate(master, details, null, zeroDetails, null, operId, branchNo, ref err))
                        return false;
                }
                // Also reached directly when no row has zero quantity.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Only creates missing barcode stock rows and never updates existing ones. Each new row is
        /// saved at once.
        /// </summary>
        protected override bool AfterApprove(t_im_comb_split_master master, List<t_im_comb_split_detail> details, string operId, string branchNo, ref string err)
        {

            foreach (var item in details)
            {
                if (!string.IsNullOrEmpty(item.item_barcode))
                {
                    t_bd_item_info itemInfo = this.Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == item.item_no);
                    // Details whose item is not found, or whose stock_type is "B", are skipped.
                    if (itemInfo != null && itemInfo.stock_type != "B")
                    {
                        t_im_barcode_stock stock = this.Repository.t_im_barcode_stock.FirstOrDefault(x => x.branch_no == master.branch_no && x.item_no == item.item_no && x.item_barcode == item.item_barcode);
                        if (stock == null)
                        {
                            stock = new t_im_barcode_stock();
                            stock.branch_no = master.branch_no;
                            stock.item_no = item.item_no;
                            stock.item_barcode = item.item_barcode;
                            // A new row starts with the detail's quantity and dates.
                            stock.stock_qty = item.qty;
                            stock.valid_date = item.valid_date;
                            stock.produce_date = item.produce_date;
                            this.Repository.t_im_barcode_stock.Add(stock);
                            this.Repository.SaveChanges();
                        }
                    }
                }
            }
            // The master item uses a narrower rule than the details: only stock_type "P"
            // qualifies.
            if (!string.IsNullOrEmpty(master.item_barcode))
            {
                t_bd_item_info itemInfo = this.Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == master.item_no);
                if (itemInfo != null && itemInfo.stock_type == "P")
                {
                    t_im_barcode_stock stock = this.Repository.t_im_barcode_stock.FirstOrDefault(x => x.branch_no == master.branch_no && x.item_no == master.item_no && x.item_barcode == master.item_barcode);
                    if (stock == null)
                    {
                        stock = new t_im_barcode_stock();
                        stock.branch_no = master.branch_no;
                        stock.item_no = master.item_no;
                        stock.item_barcode = master.item_barcode;
                        stock.stock_qty = master.qty;
                        stock.valid_date = master.valid_date;
                        stock.produce_date = master.produce_date;
                        this.Repository.t_im_barcode_stock.Add(stock);
                        this.Repository.SaveChanges();
                    }
                }
            }
            // Runs after every barcode row is saved.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        protected override CSMasterDTO GetMasterDTO(t_im_comb_split_master master)
        {
            CSMasterDTO masterDTO = new CSMasterDTO();
            return masterDTO;
        }
        public List<t_im_comb_split_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Returns an empty list when no row has this sheet_no.
            return this.Repository.t_im_comb_split_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 查询分店库存
        /// </summary>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }
        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Uses an empty branch number when the key is absent.
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            // Both lookups are for the one item. The "2" result sets sale_price and the "3" result
            // sets price.
            List<PriceDTO> saleprice = _priceSrv.GetItemPriceBase(new List<string>() { obj.item_no }, branchNo, "2");
            List<PriceDTO> costprice = _priceSrv.GetItemPriceBase(new List<string>() { obj.item_no }, branchNo, "3");
            // Only the first entry is used, and an empty result leaves the field unchanged.
            if (saleprice.Any())
                obj.sale_price = saleprice.First().price;

            if (costprice.Any())
                obj.price = costprice.First().price;
        }

    }
}
