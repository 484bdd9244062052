/*
 * Fills in prices and a total row for this service's sheet details, and supplies the item-lookup
 * filters. Price completion reads branch numbers from the query dictionary and gets scheme prices
 * from the inherited GetSchemePrice and sale prices from getItemPriceBase. It then copies the
 * first matching row onto each item and leaves items with no match unchanged. Every item-lookup
 * filter hook shares one helper that returns an empty condition list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// A missing "loginBranchNo" key throws, and so does a value that is not a string. The two
        /// branch numbers reach the base lookup in the order they arrive.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            var loginBranchNo = (string)queryParams["loginBranchNo"];

            var prices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);

            return prices;
        }
        /// <summary>
        /// Sums the five quantity and amount fields over all lines, counting null as zero. It
        /// returns exactly one row, labeled with the fixed item_no. For example, lines with
        /// large_qty 2 and 3 give a row with large_qty 5. A null or empty list gives that single
        /// row with only the label set.
        /// </summary>
        public override List<MDDetailDTO> GetFooterDTO(List<MDDetailDTO> details)
        {
            var listd = new List<MDDetailDTO>();


            if (details != null && details.Count > 0)
            {

                decimal qty = 0M;
                decimal amt = 0M;
                decimal sub_amt = 0M;
                decimal sale_amt = 0m;
                decimal tax_amt = 0m;
                foreach (var detail in details)
                {
                    qty += detail.large_qty ?? 0;
                    amt += detail.real_qty ?? 0;
                    sub_amt += detail.sub_amt ?? 0;
                    sale_amt += detail.sale_total ?? 0;
                    tax_amt += detail.tax_amt ?? 0;

                }
                var m = new MDDetailDTO() { item_no = "合计", large_qty = qty, real_qty = amt, sub_amt = sub_amt, sale_total = sale_amt, tax_amt = tax_amt };

                listd.Add(m);
            }
            if (listd.Count == 0)
            {
                var m = new MDDetailDTO() { item_no = "合计" };
                listd.Add(m);
            }

            return listd;
        }

        /// <summary>
        /// The scan, select-item and import hooks below do the same: none of them adds an item
        /// condition.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
           
        }

        /// <summary>
        /// A missing "dBranchNo" or "branchNo" key becomes an empty string. Only the first row of
        /// each one-item lookup is used.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var schemePrices = this.GetSchemePrice(new List<string> { item.item_no }, toBranchNo, fromBranchNo, curBranchNo);
            var salePrices = this.getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (schemePrices.Any())
            {
                item.price = schemePrices.First().price;
            }

            if (salePrices.Any())
            {
                item.sale_price = salePrices.First().price;
            }


        }
 
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);

        }



        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);

        }



        /// <summary>
        /// Runs one lookup per price kind for all items and matches rows back by item_no. Items
        /// sharing an item_no therefore get the same price.
        /// </summary>
        public override void CompletePriceInfo(List<MDDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            List<string> itemNos = items.Select(p => p.item_no).ToList();
            // The variable names are swapped compared with the single-item overload, but the
            // values reach the base lookup in the same positions: dBranchNo second, branchNo
            // third.
            var fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
    
            // Keeps the first four characters of each trimmed branch number, so " 0012AB " becomes
            // "0012". A value shorter than four characters makes Substring throw; this includes
            // the empty string from a missing key.
            fromBranchNo = fromBranchNo.Trim().Substring(0, 4);
            toBranchNo = toBranchNo.Trim().Substring(0, 4);
            var priceLst = base.GetSchemePrice(itemNos, fromBranchNo, toBranchNo, curBranchNo);

            // Here the sale price is looked up by stockNo, as in the single-item overload.
            var salePriceLst = base.getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                // An item with no scheme price or no sale price row keeps its old price, as in
                // the single-item overload.
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null)
                {
                    p.price = schemePrice.price;
                }
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });

        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Builds a new list on each call, so conditions one caller adds never appear in another
        /// hook's list.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> listWhereExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            return listWhereExpr;
        }
    }
}
