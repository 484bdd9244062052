/*
 * Fills in money fields on a stock sheet's lines before new and updated sheets are saved, looks up
 * cost and retail prices for an item, recalculates totals on detail and item DTOs, and narrows the
 * item query. Each save hook sets line amounts first and then calls the base hook, so the base
 * code always receives computed amounts.
 */
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        protected virtual ICHValidator Validator
        {
            get {
                // An explicit cast, so a base validator of another type throws
                // InvalidCastException here.
                return ( ICHValidator ) base.SheetValidator;
            }
        }

        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, String operId, String branchNo)
        {
            foreach (t_im_sheet_detail detail in details)
            {
                // Line amount is valid price times actual quantity, e.g. 2.5 * 4 = 10.
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails
            , List<t_im_sheet_detail> deletedDetails, List< t_im_sheet_detail> updatedDetails, String operId, String branchNo)
        {
            // Null lists become empty lists so the loops below do not throw, and the base hook
            // then gets these empty lists instead of null; deletedDetails is passed on unchanged.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }

            // A detail held in more than one list is recalculated each time and ends with the same
            // value.
            foreach (t_im_sheet_detail detail in details)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            foreach (t_im_sheet_detail detail in addedDetails)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            foreach (t_im_sheet_detail detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams
            , String curOperId, String curBranchNo)
        {
            // Missing keys fall back to an empty string rather than null.
            dynamic oDbranch = queryParams.ContainsKey("dBranchNo") == true ? Convert.ToString(queryParams["dBranchNo"]) : ""; //调出方
            dynamic oRbranch = queryParams.ContainsKey("branchNo") == true ? Convert.ToString(queryParams["branchNo"]) : ""; //调入方

            // The receiving branch is passed before the sending branch.
            List<PriceDTO> priceList = GetSchemePrice(new List<string>() { item.item_no }, oRbranch, oDbranch, curBranchNo);  //获取销售价（调达方定价）
            List<PriceDTO> salePriceList = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");//零售价 取现行零售价 
            // Only the first returned price is used; if a lookup finds nothing, the item keeps its
            // current price.
            if (priceList.Any()) { item.price = priceList.First().price; }
            if (salePriceList.Any()) { item.sale_price = salePriceList.First().price; }
        }

        /// <summary>
        /// 构造查询条件
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lstWhereExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            return lstWhereExpr;
        }

        /// <summary>
        /// Large-package quantity divides real_qty by spec, with a null spec treated as 1, e.g. 12
        /// / 6 = 2.
        /// </summary>
        protected override void RefreshScanDetailDTO(CHDetailDTO d)
        {
            // 计算大包装数量
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            // 进价金额 = 进价 * 实盘数量
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            // 零售金额 = 零售价 * 实盘数量
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // 税额 = 进价金额 * 税率 / (1 + 税率)
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            //  均价差比 = (零售金额 - 进价金额)/零售金额
            decimal saleTotal = d.sale_total ?? 0;
            // Tax is taken out of a tax-inclusive amount, e.g. 113 * 0.13 / 1.13 = 13; margin rate
            // is, e.g., (100 - 80) / 100 = 0.2, and a zero retail total divides by 1, giving the
            // negative cost amount.
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        /// <summary>
        /// Same arithmetic as the scan detail refresh, except that large-package quantity is not
        /// computed.
        /// </summary>
        protected override void RefreshItemDTO(CHItemDTO d)
        {
            // 进价金额 = 进价 * 实盘数量
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            // 零售金额 = 零售价 * 实盘数量
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // 税额 = 进价金额 * 税率 / (1 + 税率)
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            //  均价差比 = (零售金额 - 进价金额)/零售金额
            decimal saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Each Where is chained onto the previous query, so an item has to pass every status
            // and flag check to remain.
            var query = items.Where(e => e.status != "0");
            query = query.Where(e => e.item_sup_flag != "C");
            query = query.Where(e => e.sale_flag != "2");
            query = query.Where(e => e.combine_sta != "1");
            // ToList runs the join at once and loads the component item numbers of every combined
            // item whose combine_sta is "4".
            var itemList = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit
             , i => i.item_no, c => c.comb_item_no, (i, c) => new { i = i, c = c })
             .Where(h => h.i.combine_sta == "4").Select(h => h.c.item_no).ToList();
            // Removes those component items from the query result, which is still not executed.
            query = query.Where(e => !itemList.Contains(e.item_no));
            return query;
        }
    }
}
