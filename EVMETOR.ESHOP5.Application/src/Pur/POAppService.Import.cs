/*
 * Fills in pricing for purchase-order item rows and builds the filters and SQL parameters used
 * when importing items. CompletePriceInfo loads four lists for the requested item numbers:
 * receiving price, per-area receiving price, retail price and average cost. It then updates each
 * item in place, matching entries by item_no and computing total_amt either by area or by plain
 * quantity. CreateImportDataWhereExpr and GetImportParams turn the query dictionary into import
 * filters and stored-procedure parameters, filling defaults for missing keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlTypes;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单应用服务实现
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, Entity.t_pm_sheet_master, Entity.t_pm_sheet_detail>
    {
        /// <summary>
        /// 补全价格信息（零售价，平方价，成本）
        /// </summary>
        /// <param name="items">需要补全价格信息的商品集合</param>
        /// <param name="stockNo">仓库编码</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作人标识</param>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo,Dictionary<string,object> queryParams, string curOperId,string curBranchNo)
        {
            // Leaves the items untouched when there is nothing to price or no operator id is
            // given.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            var itemNos = items.Select(p => p.item_no).ToList();
            // A missing supplyNo key passes an empty string as the supplier filter to the price
            // lookups.
            string QueryParams = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            //如果移动端页面提交成功后，会清理购物壳缓存，导致页面获取实时价格时报错。所以前面先校验参数。
            List<PriceDTO> priceLst = new List<PriceDTO> { };
            List<PriceDTO> salePriceLst = new List<PriceDTO> { };
            List<PriceDTO> costPriceList = new List<PriceDTO> { };
            List<PriceDTON> pfPriceLst = new List<PriceDTON> { };

            priceLst = GetValidPrice(stockNo, QueryParams, itemNos);//获取收货价
            // A failure in the per-area lookup is swallowed, so pfPriceLst stays empty and every
            // item gets pf_purchase_price 0.
            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, QueryParams, itemNos);//平方收货价
            }
            catch (Exception)
            { 
            }
            salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");//获取零售价
            // Average costs are used only to fill pf_avg_cost below.
            costPriceList = this.GetAvgCost(itemNos, stockNo);//获取成本价
            items.ForEach(p =>
            {
                var itemNo = p.item_no;

                //还原收货价
                PriceDTO invlid = priceLst.FirstOrDefault(e => e.item_no == itemNo);

                // invalid_purchase_price falls back to 0 when there is no match or the price is
                // null. purchase_price is overwritten only when a match exists, and a null price
                // is copied as is.
                if (invlid != null && invlid.purchase_price != null)
                {
                    p.invalid_purchase_price = invlid.purchase_price;
                }
                else
                {
                    p.invalid_purchase_price = 0;
                }
               
                if (invlid != null) p.purchase_price =invlid.purchase_price;

                //平米单价
                var pfPriceInfos = pfPriceLst.Where(e => e.item_no == itemNo).FirstOrDefault();
                // A missing per-area entry is replaced by a zero-priced object, so the null check
                // that follows always passes.
                if (pfPriceInfos == null)
                {
                    pfPriceInfos = new PriceDTON();
                    pfPriceInfos.purchase_price = 0;
                }
                if (pfPriceInfos != null)//如果为空代表无平米设置,则视为商品为非平方商品
                {
                    p.pf_purchase_price = Convert.ToDecimal(pfPriceInfos.purchase_price ?? 0);
                }

                //计算金额,先要判断是不是平方商品!
                PriceDTO pInfo = priceLst.Where(e => e.item_no == itemNo).FirstOrDefault();
                //是不是平方商品

                p.is_pf = false;           
                if (pInfo != null)//如果为空代表无平米设置,则视为商品为非平方商品
                {
                    p.is_pf = pInfo.is_pf ?? false;//判断是否平方商品
                    // pf_qty is qty * pf_num / 1,000,000, e.g. qty 10 and pf_num 360000 give 3.6.
                    // A null qty leaves pf_qty null.
                    p.pf_qty = p.qty * (pInfo.pf_num ?? 0) / 1000000M;
                    p.pf_num = pInfo.pf_num ?? 0;//平方数 
                    p.pf_discount = pInfo.pf_discount??0M;
                }

                //平米成本价
                var pfCostInfos = costPriceList.Where(e => e.item_no == itemNo).FirstOrDefault();
                // pf_avg_cost comes from the average-cost list and falls back to 0 when the item
                // has no entry.
                if (pfCostInfos != null)//如果为空代表无平米设置,则视为商品为非平方商品
                {
                    p.pf_avg_cost = Convert.ToDecimal(pfCostInfos.avg_cost ?? 0);
                }
                else
                {
                    p.pf_avg_cost = 0;
                }
                // For area items, total_amt = round(pf_purchase_price * pf_qty - pf_discount, 2),
                // e.g. 50 * 3.6 - 5 = 175.00, and the item's discount is replaced by pf_discount.
                if (p.is_pf ?? false)
                {
                    p.total_amt = Math.Round(((p.pf_purchase_price ?? 0) * (p.pf_qty ?? 0)) - (p.pf_discount ?? 0), 2);
                    p.discount = p.pf_discount;
                }
                else
                {
                    // Otherwise total_amt = round(purchase_price * qty - discount, 2), with nulls
                    // read as 0, e.g. 12.5 * 4 - 0 = 50.00.
                    p.total_amt = Math.Round(((p.purchase_price ?? 0) * (p.qty ?? 0)) - (p.discount ?? 0), 2);
                }

                //零售价赋值,
                var salePriceInfo = salePriceLst.Where(ele => ele.item_no == p.item_no).FirstOrDefault();
                // Retail fields, barcode and tax rate are set only when a retail entry exists;
                // otherwise they keep their incoming values.
                if (salePriceInfo != null)
                {
                    p.fixed_rate = salePriceInfo.fixed_rate;
                    p.price_code = salePriceInfo.price_code;

                    //是否平方面积商品
                    var invlid_pf_rate = System.Configuration.ConfigurationManager.AppSettings["invalid_product_pf_rate"];
                    // The setting is read once per item. When it is "1", uprice takes the per-area
                    // retail price and is_pf is forced true. This happens after total_amt has been
                    // computed, so the total is not recalculated by area.
                    if (invlid_pf_rate == "1")
                    {
                        var pfPriceInfo = salePriceLst.Where(e => e.item_no == itemNo).FirstOrDefault();
                        if (pfPriceInfo != null)
                        {

                            p.uprice_rate = pfPriceInfo.pfprice_rate;
                            p.uprice = pfPriceInfo.pf_price;
                        }
                        else 
                        {
                            p.uprice_rate = 0;
                            p.uprice = 0;
                        }
                        p.is_pf = true;
                        // fre_amt = qty * uprice - total_amt, clamped at 0. For example, qty 4,
                        // uprice 20 and total 50 give 30. A null qty also yields 0.
                        p.fre_amt = p.qty * (p.uprice ?? 0) - p.total_amt > 0 ? p.qty * (p.uprice ?? 0) - p.total_amt : 0;
                    }
                    p.barcode = salePriceInfo.barcode;
                    p.in_tax_rate = salePriceInfo.tax_rate;
                    p.maxprice = salePriceInfo.maxprice;
                    p.recent_invalid_rate = salePriceInfo.recent_invalid_rate;
                }
            });
        }

        /// <summary>
        /// 创建导入时where条件
        /// </summary>
        /// <param name="dicQueryParams">查询条件</param>
        /// <returns>where条件</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            // Import uses the same filter expressions as the base query.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 获取导入需要的参数
        /// </summary>
        /// <param name="dicQueryParams">查询条件</param>
        /// <returns>导入参数列表</returns>
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams,
            string currentOperId,
            string currentBranchNo)
        {
            // Missing keys fall back to defaults: TradeType "0", BranchHeader "0000" and false for
            // the two flags. bool.Parse throws if a flag holds text other than a boolean.
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // Each VarChar parameter has a fixed size, and ADO.NET truncates longer input values
            // to that size. @p_date is today's server-local date as yyyy-MM-dd, which fills
            // exactly 10 characters.
            return new List<SqlParameter>()
            {
                new SqlParameter("@p_tradeType", SqlDbType.VarChar,1){Value=tradeType},
                new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar,8){Value=currentBranchNo},//因为表头的jh分店和能看到的分店并不是同一个
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar,4){Value=branchHeader},
                new SqlParameter("@p_branch_no", SqlDbType.VarChar,8){Value=branchNo},
                new SqlParameter("@p_date",SqlDbType.VarChar,10){Value=DateTime.Today.ToString("yyyy-MM-dd")},
                new SqlParameter("@p_oper_id",SqlDbType.VarChar,4){Value=currentOperId}
            };
        }
    }
}
