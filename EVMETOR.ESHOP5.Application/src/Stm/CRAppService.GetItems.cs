/*
 * Looks up goods for a check sheet by the entered item code and, when the rows found collapse to
 * one item, turns it into priced sheet rows. GetItems builds the @itemno parameter, either wrapped
 * in wildcards or exact, and runs the shared where clause. It filters a lone hit by item type,
 * validates the rows and collapses them with DistinctQueryableItems. When no more than one
 * distinct item is left, getItemsEx fills its sale price and average cost through
 * CompletePriceInfo and converts it. A list overload of CompletePriceInfo prices existing detail
 * lines with two batched service calls.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    // Reason：CR系统范畴服务
    public partial class CRAppService : Core.BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 对查询出的商品进行去重
        /// </summary>
        /// <param name="items">查询出的商品信息</param>
        /// <returns>去重后的商品信息</returns>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            //投影成去重用的商品信息
            IEnumerable<DistinctInnerItemInfo> distinctInnerItemInfos = items.Select(i => new DistinctInnerItemInfo
            {
                item_no = i.item_no,
                valid_days=i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                item_brandname = i.item_brandname,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price??0,
                vip_price = i.vip_price,
                scheme_price=i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                product_area = i.product_area,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost,
                cr_stock_qty = i.cr_stock_qty
                
            });
            // A null sale_price is mapped to 0 before comparison, and InnerItemInfoComparer alone
            // decides which projected rows count as the same goods.
            return distinctInnerItemInfos.Distinct(new InnerItemInfoComparer()).ToList();
        }
        /// <summary>
        /// Return value: 0 when the item type filter or validation rejects the input, with msg set;
        /// the raw row count when several distinct goods match; otherwise the number of built DTOs.
        /// </summary>
        public int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out List<CRItemDTO> itemDTO, ref string msg)
        {
            // Set first so that every early return hands the caller a null list.
            itemDTO = null;
            //itemNo不做trim，有的商品是在itemNo开始或者末尾有空格
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // Kept unchanged for messages, because itemNo itself may be wrapped in wildcards
            // below.
            string itemNoForDisplay = itemNo;

            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");

            //商品输入框中精确匹配时的处理
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            if (!isItemExactMatch)
            {
                // Example: an input of 6901 becomes %6901%, while the exact-match path passes 6901
                // as entered.
                itemNo = "%" + itemNo + "%";
            }

            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            //查询内码对应的商品基础信息
            #region 构造查询条件和参数
            List<SqlParameter> paramLst = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo),
            };
            // The SQL returned for the "Detail" case runs with the two parameters built above, so
            // their names and values must line up with it.
            string whereSQL = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo, "Detail");

            List<InnerItemInfo> items = Repository.QueryReadUncommitted<InnerItemInfo>(whereSQL, paramLst.ToArray()).ToList();

            #endregion

            #region 对扫出来的商品进行处理
            // The type filter only runs when exactly one row came back; with several rows, none is
            // dropped here.
            if (items.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // Any row whose combine_sta appears anywhere inside filterItemNoType is removed,
                // so one filter string can hold several type codes.
                items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                //不过滤，则弹出非卖品不允许...；如果过滤，要提示该商品类型
                if (items.Count == 0)
                {
                    string descOfItemNoType = GetItemNoTypeDesc(filterItemNoType);
                    // The message shows the code as typed and the type description looked up from
                    // the same filter string.
                    msg = "该商品【" + itemNoForDisplay + "】属于【" + descOfItemNoType + "】,不允许" + descOfItemNoType + "发生业务！";
                    return 0;
                }
            }
            #endregion

            #region
            List<InnerItemInfo> queryableItems;
            // ValidateItems decides which rows remain usable and fills queryableItems; a result of
            // 0 ends the call with 0 and leaves msg for the caller.
            int validResult = ValidateItems(items, itemNoForDisplay, out queryableItems, ref msg);
            if (validResult == 0)
            {
                return 0;
            }
            #endregion

            #region 投影成去重后的商品信息
            //投影成去重后的商品信息
            List<DistinctInnerItemInfo> distinctInnerItemInfos = DistinctQueryableItems(queryableItems);
            // Several distinct goods matched, so no DTO is built.
            if (distinctInnerItemInfos.Count > 1)
            {
                // The raw query row count is returned, not the distinct count, and itemDTO stays
                // null.
                return items.Count;
            }
            //代码到这里distinctInnerItemInfos的Count只会是1
            DistinctInnerItemInfo item = distinctInnerItemInfos.First();
            // The distinct item is priced in place, and the raw rows are passed along for the
            // conversion.
            itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo,itemDTO,item,items);
            return itemDTO.Count;
            #endregion
        }

        /// <summary>
        /// The incoming itemDTO value is ignored and replaced by the converted list.
        /// </summary>
        private List<CRItemDTO> getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, List<CRItemDTO> itemDTO, DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            #region 补全商品的价格信息
            //补全商品的价格信息
            CompletePriceInfo(item,  stockNo, queryParams, curOperId, curBranchNo);
            #endregion
            //将商品信息构造成CRItemDTO
            itemDTO = Convert2ItemDTO2(item, items);
            return itemDTO;
        }
        //根据SKU的商品编码id，补全pro_code系列字段
        protected virtual void CompleteProCodeName(DistinctInnerItemInfo item)
        {

            List<string> itemLst = new List<string>();
            itemLst.Add(item.item_no);
            // The lookup gets a one-element list, and only the first returned row is used, or null
            // if none came back.
            ProCodeDTO pro_code_item = _priceSrv.GetProcodeName(itemLst).ToList().FirstOrDefault();
            // Without a row, the six pro_code fields keep the values copied from the query.
            if (pro_code_item != null)
            {
                item.pro_code1 = pro_code_item.pro_code1;
                item.pro_code2 = pro_code_item.pro_code2;
                item.pro_code3 = pro_code_item.pro_code3;
                item.pro_code4 = pro_code_item.pro_code4;
                item.pro_code5 = pro_code_item.pro_code5;
                item.pro_code6 = pro_code_item.pro_code6;
            }

        }
        /// <summary>
        /// Reason：创建商品输入框Enter键时的where条件。
        /// Date: 2015-07-28
        /// </summary>
        /// <param name="dicQueryParams">由界面传过来的参数</param>
        /// <returns>where条件</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Same conditions as CreateScanWhereExpr and CreateSelectItemWhereExpr: all three call
            // CreateBaseWhereExpr with false.
            return CreateBaseWhereExpr(dicQueryParams, false);
        }
        /// <summary>
        /// 补全价格信息
        /// </summary>
        /// <param name="item">商品信息</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">由界面传过来的参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前操作员所属门店号</param>
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The stock number is the branch used for both price lookups.
            string branchNo = stockNo;
            //查询价格表得到销售价格
            List<PriceDTO> priceLst = _priceSrv.GetItemPriceBase(new List<string> { item.item_no }, branchNo, "2");
            // First requires at least one price row and throws when none is returned; the price
            // overwrites the 0 or query value set during deduplication.
            item.sale_price = priceLst.First().price;
            //查询价格表得到成本价格
            List<PriceDTO> inPrice = _priceSrv.GetAvgCost(new List<string> { item.item_no }, branchNo);
            // Same rule for the average cost: the first returned row is used, and an empty result
            // throws.
            item.avg_cost = inPrice.First().price;
        }
        /// <summary>
        /// Reason：创建扫出商品的where条件。
        /// Date: 2015-07-28
        /// </summary>
        /// <param name="dicQueryParams">由界面传过来的参数</param>
        /// <returns>where条件</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams, false);
        }
        /// <summary>
        /// 根据传进来的参数创建商品查询的where条件。
        /// </summary>
        /// <param name="dicQueryParams">由界面传过来的参数</param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lstExprssion = CreateBaseWhereExpr(dicQueryParams, false);

            return lstExprssion;
        }
        /// <summary>
        /// 补全价格信息
        /// </summary>
        /// <param name="items">商品信息</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">由界面传过来的参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前操作员所属门店号</param>
        public void CompletePriceInfo(List<CRDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            // Codes are collected once, duplicates included, so pricing any number of lines costs
            // two service calls.
            List<string> itemNolst = items.Select(p => p.item_no).ToList();
            string branchNo = stockNo;
            //查询价格表得到销售价格
            List<PriceDTO> priceLst = _priceSrv.GetItemPriceBase(itemNolst, branchNo, "2");
            //查询价格表得到成本价格
            List<PriceDTO> inPrice = _priceSrv.GetAvgCost(itemNolst, branchNo);
            items.ForEach(p =>
            {
                string item_no = p.item_no;
                // Each sheet line takes the first price row with the same item_no, so duplicate
                // item codes in the list receive the same prices; a code with no price row keeps
                // that price.
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.sale_price = priceRow.price;
                }
                // The cost price follows the same first-match rule; a line with no cost row keeps
                // its current cost_price.
                var inPriceRow = inPrice.FirstOrDefault(s => s.item_no == p.item_no);
                if (inPriceRow != null)
                {
                    p.cost_price = inPriceRow.price;
                }
            });
        }
    }

}
