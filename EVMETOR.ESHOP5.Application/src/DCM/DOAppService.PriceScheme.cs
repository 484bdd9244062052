/*
 * Fills the price fields of delivery-order detail lines and imported item lines from three
 * sources: scheme prices, sale prices and branch base prices. Both CompletePriceInfo overloads
 * follow the same flow. They read dBranchNo and branchNo from the query parameters and cut them to
 * four characters. They then pick the branch whose scheme prices apply and decide whether the two
 * branches are passed in reverse order. After three bulk price lookups, they walk each item to set
 * unit price, tax rate, non-tax price, base price and money.
 */
using Microsoft.CSharp;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Prices each DODetailDTO in place; the base price lands in old_price, and the tax fields
        /// are set only when qty has a value.
        /// </summary>
        public override void CompletePriceInfo(List<DODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string batchBranchNo = string.Empty;
            // A missing key yields an empty string, and the Substring(0, 4) calls below throw
            // ArgumentOutOfRangeException on any value shorter than four characters after
            // trimming, so both branch numbers are required.
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            //先把门店处理成4位字符串，以前的DCM上传类型用门店类型区分  门店类型
            //TRADE_TYPE	ID  中转配送中心0   根仓1  
            //                自建门店2  DCM门店3  联营门店4
            // trade_type   5  DCM管理的门店类型     6	中转配送中心
            //                7	机器自贩4000	        8	DCM机器自贩门店  变更类型
            //                9	麦当劳门店	10	肯德基门店  
            dBranchNo = dBranchNo.Trim().Substring(0, 4);
            branchNo = branchNo.Trim().Substring(0, 4);
            // batchBranchNo starts as the full current branch code and becomes the four-character
            // branchNo only in the trade-type pairings checked below.
            batchBranchNo = curBranchNo;  //当前门店编码

            // isReverse turns true only in DCM in/out mode when the current branch starts with
            // "0000" and branchNo starts with "0000" too; the two branches are then swapped in the
            // GetSchemePrice call.
            bool isReverse = false;
            //20170224 由于服务台在中央DCM用户登录不用传递门店编码，但是DCM变更单的排价需要根据变更门店将排价转换成配送价,
            //考虑DCM只有变更单有（4位字符且都大于等于4000），而B2B的单据均是8位门店编码，切兼容其他的门店为4位的地方目前还经理漫长的测试期，暂且先这么做了
            if (DcmInOut && batchBranchNo.Trim().Substring(0, 4) == "0000")
            {
                if (branchNo.Trim().Substring(0, 4) != batchBranchNo.Trim().Substring(0, 4))
                {
                    //变更门店不一致，但是出入变更门店都是DCM或都是联营
                    t_bd_branch_info dStore = GetBranchInfo(dBranchNo.Trim().Substring(0, 4));
                    t_bd_branch_info store = GetBranchInfo(branchNo.Trim().Substring(0, 4));
                    // Using the trade types listed above, two type-2 stores or two type-3 stores
                    // switch the scheme branch to branchNo; for example, dBranchNo 4001 of type 3
                    // and branchNo 4002 of type 3 give batchBranchNo "4002".
                    if ((dStore.trade_type == "2" && store.trade_type == "2") ||
                        (dStore.trade_type == "3" && store.trade_type == "3"))
                    {
                        batchBranchNo = branchNo.Trim().Substring(0, 4);
                    }
                    // A type-0 dBranchNo hands scheme pricing to branchNo only when branchNo is of
                    // type 3 or 8.
                    if (dStore.trade_type == "0")   //当前门店是中心DCM
                    {
                        if (store.trade_type == "3" || store.trade_type == "8")    //变更门店是DCM的门店类型或者是DCM的机器编码
                        {
                            batchBranchNo = branchNo.Trim().Substring(0, 4);
                        }
                    }
                    // A type-3 branch paired with a type-8 branch, in either direction, also uses
                    // branchNo; any other pairing keeps the full current branch code.
                    if ((dStore.trade_type == "3" && store.trade_type == "8") ||
                        (dStore.trade_type == "8" && store.trade_type == "3"))
                    {
                        batchBranchNo = branchNo.Trim().Substring(0, 4);
                    }
                }
                else
                {
                    isReverse = true;
                }
            }


            // The first two branch arguments trade places when isReverse is set, while
            // batchBranchNo is passed unchanged.
            List<ItemPriceFromScheme> priceLst = GetSchemePrice(itemNos, isReverse ? branchNo : dBranchNo, isReverse ? dBranchNo : branchNo, batchBranchNo);
            // Sale prices are always looked up for branchNo, whatever isReverse says.
            List<SalePrice> salePriceLst = getItemPriceBase(itemNos, branchNo, "2");
            //基本售价
            List<t_pc_branch_price> basePriceList = Repository.t_pc_branch_price.Where(t => t.branch_no == curBranchNo && itemNos.Contains(t.item_no)).ToList();
            items.ForEach(p =>
            {
                // A null scheme list makes every item return here, so sale price, base price and
                // money stay untouched for all items.
                if (priceLst == null)
                {
                    return;
                }
                var orderPrice = priceLst.Where(q => q.ItemNo == p.item_no).FirstOrDefault();
                if (orderPrice != null)
                {
                    // A scheme price of 0 keeps the existing unit price, and so does a missing
                    // scheme entry: with unit_price 12.5, a scheme price of 0 leaves 12.5, while a
                    // scheme price of 10 sets 10.
                    p.unit_price = (decimal?)orderPrice.Price==0m ? p.unit_price : (decimal?)orderPrice.Price;
                    p.money = p.qty * p.unit_price;
                }

                // Sale prices match on ItemHeadNo. When several match, the one with the smallest
                // ItemNo wins, and that ItemNo, not the line's item_no, selects the tax rate.
                var salePrice = salePriceLst.Where(q => q.ItemHeadNo == p.item_no).OrderBy(o => o.ItemNo).FirstOrDefault();
                if (salePrice != null)
                {
                    // This issues one item query per matching line inside the loop.
                    t_im_item_info item = Repository.t_im_item_info.Where(c => c.item_no == salePrice.ItemNo).FirstOrDefault();
                    if (item != null && p.qty.HasValue)
                    {
                        p.GoodsRate = item.tax_rate;
                        // Strips tax at a percentage rate: price 113 with tax_rate 13 gives 113 *
                        // 100 / 113 = 100.
                        p.NonTaxPrice = salePrice.Price * 100 / (item.tax_rate + 100);
                    }
                }
                // The entry with the latest begin_date is taken; rows without a begin_date sort as
                // DateTime.MinValue and lose to any dated row.
                var basePrice = basePriceList.Where(q => q.item_no == p.item_no).OrderByDescending(o => (o.begin_date ?? DateTime.MinValue)).FirstOrDefault();
                if (basePrice != null)
                {
                    p.old_price = basePrice.inter_price ?? 0m;
                }
                // Money is recomputed after all price changes; a missing qty or unit price yields
                // 0 instead of null.
                if (p.qty != null && p.unit_price != null)
                {
                    p.money = p.qty * p.unit_price;
                }
                else
                {
                    p.money = 0;
                }
            });
        }

        /// <summary>
        /// Same flow for imported items, with three differences: the base price goes to
        /// origin_price, the tax fields do not depend on qty, and retail money is also computed.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string batchBranchNo = string.Empty;
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            //先把门店处理成4位字符串，以前的DCM上传类型用门店类型区分  门店类型
            //TRADE_TYPE	ID  中转配送中心0   根仓1  
            //                自建门店2  DCM门店3  联营门店4
            // trade_type   5  DCM管理的门店类型     6	中转配送中心
            //                7	机器自贩4000	        8	DCM机器自贩门店  变更类型
            //                9	麦当劳门店	10	肯德基门店  
            dBranchNo = dBranchNo.Trim().Substring(0, 4);
            branchNo = branchNo.Trim().Substring(0, 4);
            batchBranchNo = curBranchNo;  //当前门店编码

            bool isReverse = false;
            //20170224 由于服务台在中央DCM用户登录不用传递门店编码，但是DCM变更单的排价需要根据变更门店将排价转换成配送价,
            //考虑DCM只有变更单有（4位字符且都大于等于4000），而B2B的单据均是8位门店编码，切兼容其他的门店为4位的地方目前还经理漫长的测试期，暂且先这么做了
            if (DcmInOut && batchBranchNo.Trim().Substring(0, 4) == "0000")
            {
                if (branchNo.Trim().Substring(0, 4) != batchBranchNo.Trim().Substring(0, 4))
                {
                    //变更门店不一致，但是出入变更门店都是DCM或都是联营
                    t_bd_branch_info dStore = GetBranchInfo(dBranchNo.Trim().Substring(0, 4));
                    t_bd_branch_info store = GetBranchInfo(branchNo.Trim().Substring(0, 4));
                    if ((dStore.trade_type == "2" && store.trade_type == "2") ||
                        (dStore.trade_type == "3" && store.trade_type == "3"))
                    {
                        batchBranchNo = branchNo.Trim().Substring(0, 4);
                    }
                    if (dStore.trade_type == "0")   //当前门店是中心DCM
                    {
                        if (store.trade_type == "3" || store.trade_type == "8")    //变更门店是DCM的门店类型或者是DCM的机器编码
                        {
                            batchBranchNo = branchNo.Trim().Substring(0, 4);
                        }
                    }
                    if ((dStore.trade_type == "3" && store.trade_type == "8") ||
                        (dStore.trade_type == "8" && store.trade_type == "3"))
                    {
                        batchBranchNo = branchNo.Trim().Substring(0, 4);
                    }
                }
                else
                {
                    isReverse = true;
                }
            }

            List<ItemPriceFromScheme> priceLst = GetSchemePrice(itemNos, isReverse ? branchNo : dBranchNo, isReverse ? dBranchNo : branchNo, batchBranchNo);
            List<SalePrice> salePriceLst = getItemPriceBase(itemNos, branchNo, "2");
            //基本售价
            List<t_pc_branch_price> basePriceList = Repository.t_pc_branch_price.Where(t => t.branch_no == curBranchNo && itemNos.Contains(t.item_no)).ToList();
            items.ForEach(p =>
            {
                if (priceLst == null)
                {
                    return;
                }
                var orderPrice = priceLst.Where(q => q.ItemNo == p.item_no).FirstOrDefault();
                if (orderPrice != null)
                {
                    p.unit_price = (decimal?)orderPrice.Price == 0m ? p.unit_price : (decimal?)orderPrice.Price;
                    p.money = p.qty * p.unit_price;
                }

                var salePrice = salePriceLst.Where(q => q.ItemHeadNo == p.item_no).OrderBy(o => o.ItemNo).FirstOrDefault();
                if (salePrice != null)
                {
                    t_im_item_info item = Repository.t_im_item_info.Where(c => c.item_no == salePrice.ItemNo).FirstOrDefault();
                    // Unlike the detail overload, qty need not have a value for the tax rate and
                    // non-tax price to be set.
                    if (item != null)
                    {
                        p.GoodsRate = item.tax_rate;
                        p.NonTaxPrice = salePrice.Price * 100 / (item.tax_rate + 100);
                    }
                }
                var basePrice = basePriceList.Where(q => q.item_no == p.item_no).OrderByDescending(o => (o.begin_date ?? DateTime.MinValue)).FirstOrDefault();
                if (basePrice != null)
                {
                    p.origin_price = basePrice.inter_price ?? 0m;
                }
                if (p.qty != null && p.unit_price != null)
                {
                    p.money = p.qty * p.unit_price;
                    // RetailMoney uses retail_price as it arrives, since this method does not set
                    // it; in the else branch RetailMoney keeps its previous value.
                    p.RetailMoney = p.qty * p.retail_price;
                }
                else
                {
                    p.money = 0;
                }
            });
        }

        /// <summary>
        /// 创建商品信息导入的Where表达式集合
        /// </summary>
        /// <param name="dicQueryParams">其他的参数信息</param>
        /// <returns>返回商品信息导入的Where表达式</returns>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Delegates to CreateBaseWhereExpr, which does not read the parameters.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 创建基础商品查询的Where表达式
        /// </summary>
        /// <param name="dicQueryParams">其他的参数信息</param>
        /// <returns>返回基础商品查询的Where表达式</returns>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns a new empty list whatever dicQueryParams holds, so no filter conditions are
            // contributed.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> lstWhereExpr = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return lstWhereExpr;
        }
    }
}
