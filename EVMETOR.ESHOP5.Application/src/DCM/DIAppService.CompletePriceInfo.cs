/*
 * Fills in the cost price and sale price of transfer-sheet items, either for a single scanned item
 * or for a batch of sheet lines. Both paths read the source and destination branch numbers from
 * the scan parameters under "dBranchNo" and "branchNo", take a price from GetSchemePrice and a
 * sale price from getItemPriceBase with type "2", and keep an item's existing price when no match
 * is found. The batch path first takes prices from an existing sheet named by "voucherNo", then
 * asks GetSchemePrice only for the items still unpriced, and finally recomputes each line's
 * amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO,
        DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 方法重写
        /// <summary>
        /// 重写完善库存商品价格
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="stockNo">仓库</param>
        /// <param name="queryParams">扫描参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前组织</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string _curBranchNo = string.Empty;

            string fromBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            // The branch used for the scheme-price lookup defaults to the caller's branch and may
            // be replaced below by the source branch's four-character prefix.
            _curBranchNo = curBranchNo;
            // Switching only happens when DcmInOut is on, the current branch prefix is "0000", and
            // the source branch has a different four-character prefix.
            if (this.DcmInOut && _curBranchNo.Trim().Substring(0, 4) == "0000"
                && fromBranchNo.Trim().Length >= 4
                && fromBranchNo.Trim().Substring(0, 4) != _curBranchNo.Trim().Substring(0, 4))
            {
                // Branch records are looked up by the first four characters of each branch number,
                // so sub-branches resolve to their parent record.
                t_bd_branch_info fromBranch = this.GetBranchInfo(fromBranchNo.Trim().Substring(0, 4));
                t_bd_branch_info toBranch = this.GetBranchInfo(toBranchNo.Trim().Substring(0, 4));
                // When both branches share trade type "2", or both share "3", prices come from the
                // source branch.
                if (fromBranch.trade_type == "2" && toBranch.trade_type == "2" ||
                    fromBranch.trade_type == "3" && toBranch.trade_type == "3")
                {
                    _curBranchNo = fromBranchNo.Trim().Substring(0, 4);
                }
                // When the destination has trade type "0", a source of type "3" or "8" supplies
                // the prices.
                if (toBranch.trade_type == "0")
                {
                    if (fromBranch.trade_type == "3" || fromBranch.trade_type == "8")
                    {
                        _curBranchNo = fromBranchNo.Trim().Substring(0, 4);
                    }
                }
                // A transfer between types "3" and "8", in either direction, also uses the source
                // branch's prices.
                if (fromBranch.trade_type == "3" && toBranch.trade_type == "8" ||
                    fromBranch.trade_type == "8" && toBranch.trade_type == "3")
                {
                    _curBranchNo = fromBranchNo.Trim().Substring(0, 4);
                }
            }
            // Only the first returned entry is used; an empty result leaves item.price unchanged.
            List<PriceDTO> priceLst = this.GetSchemePrice(new List<string>() { item.item_no }, toBranchNo, fromBranchNo, _curBranchNo);
            // The sale price is read for the given stock location with price type "2".
            List<PriceDTO> salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// 批量完善商品价格信息
        /// </summary>
        /// <param name="items">商品</param>
        /// <param name="stockNo">仓库</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前组织</param>
        /// <param name="queryParams">扫描参数</param>
        public override void CompletePriceInfo(List<DIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            // itemNos keeps the lines' item numbers untrimmed, while the lookups below compare
            // against trimmed numbers.
            var itemNos = items.Select(p => p.item_no).ToList();
            string fromBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            var voucherNo = Convert.ToString(queryParams.ContainsKey("voucherNo") ? queryParams["voucherNo"] : "");

            // Without a caller branch, the source branch's four-character prefix stands in for it.
            if (string.IsNullOrEmpty(curBranchNo))
            {
                curBranchNo = fromBranchNo.Trim().Substring(0, 4);
            }

            // Items are removed from this list as soon as a price is found, so later steps price
            // only what is left.
            List<string> unPriceItemNos = new List<string>(itemNos); //截止到现在未获取到价格的商品编码列表
            var allPriceLst = new List<PriceDTO>();
            #region [获取调出调入单据明细的价格]
            // Prices are first copied from the referenced sheet, limited to sheets whose
            // d_branch_no prefix matches the source branch prefix.
            if (!string.IsNullOrEmpty(voucherNo))
            {
                var x = new { voucherNo = voucherNo, tempNo = fromBranchNo.Substring(0, 4) };
                var queryResult = (from d in Repository.t_im_sheet_detail
                                   join m in Repository.t_im_sheet_master on d.sheet_no equals m.sheet_no
                                   where m.sheet_no == x.voucherNo
                                   && m.d_branch_no.Substring(0, 4) == x.tempNo
                                   select new { item_no = d.item_no, valid_price = d.valid_price }).ToList();
                List<PriceDTO> priceLst = new List<PriceDTO>();
                foreach (var q in queryResult)
                {
                    var itemNo = q.item_no.Trim();
                    // The first row for an item wins; a repeated item later in the sheet is
                    // skipped because it is already removed. A null valid_price becomes 0.
                    if (unPriceItemNos.Contains(itemNo))
                    {
                        priceLst.Add(new PriceDTO()
                        {
                            item_no = itemNo,
                            price = q.valid_price ?? 0
                        });
                        unPriceItemNos.Remove(itemNo);
                    }
                }
                if (priceLst.Count > 0)
                {
                    allPriceLst.AddRange(priceLst);
                }
            }
            #endregion
            #region [获取各商品方案价]
            // Scheme prices are requested only for items the sheet did not price.
            if (unPriceItemNos.Count > 0)
            {
                List<PriceDTO> priceLst = this.GetSchemePrice(unPriceItemNos, fromBranchNo, toBranchNo, curBranchNo);
                if (priceLst.Count > 0)
                {
                    allPriceLst.AddRange(priceLst);
                }
            }
            #endregion
            // Sale prices are read with the source branch number in the location argument.
            var salePriceLst = this.getItemPriceBase(itemNos, fromBranchNo, "2");
            items.ForEach(p =>
            {
                // Matching trims the line's item number; an unmatched line keeps its current
                // price.
                var priceItem = allPriceLst.FirstOrDefault(q => q.item_no == p.item_no.Trim());
                if (priceItem != null)
                {
                    p.price = priceItem.price;
                }
                var salePriceItem = salePriceLst.FirstOrDefault(q => q.item_no == p.item_no.Trim());
                if (salePriceItem != null)
                {
                    p.sale_price = salePriceItem.price;
                }
                // Quantity is rounded to two places before the amounts are derived, e.g. quantity
                // 2.5 and price 4 give buy_fee 10.
                p.buy_qty = MathExt.Round(p.buy_qty, 2);
                p.buy_fee = p.buy_qty * p.price;
                p.sale_fee = p.buy_qty * p.sale_price;
            });
        }
        #endregion

    }
}
