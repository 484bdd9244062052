/*
 * Handles combination and split sheets: it recalculates sheet and line amounts, looks up items,
 * prices and stock for entry screens, and saves sheets together with their barcode quantity rows.
 * Saving runs through the BeforeNewSave and BeforeUpdateSave hooks, which fix the master's
 * sheet_amt from the detail lines before anything is written. Item entry runs GetItems, which
 * builds a query, narrows it through ValidateItems and DistinctQueryableItems, and fills a
 * CSItemDTO through getItemsEx. Price completion fills each line's price from the price service
 * and derives sub_amt as qty times price. The entities behind a sheet are the master, its detail
 * lines and its barcode rows, all linked by sheet_no.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// The constructor creates each of these services directly, so every instance of this class
        /// has its own set.
        /// </summary>
        ICSSetting _csSetSrv;
        ISheetNoService _sheetNoSrv;
        IOperGrantService _grantSrv;
        IBranchService _branchSrv;
        IPriceService _priceSrv;

        public CSAppService()
            : base(new CSValidator())
        {
            _csSetSrv = new CSSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _branchSrv = new BranchService();
            _priceSrv = new PriceService();
        }

        //子类型重写，统一处理
        protected virtual ICSValidator Validator
        {
            // The cast throws InvalidCastException if the validator given to the base class does
            // not implement ICSValidator.
            get { return (ICSValidator)this.SheetValidator; }
        }

        protected override void BeforeNewSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details, string operId, string branchNo)
        {
            // The base hook runs first, so any sheet_amt it sets is overwritten by the sum below.
            base.BeforeNewSave(master, details, operId, branchNo);

            #region 计算金额
            master.sheet_amt = 0;
            foreach (var detail in details)
            {
                master.sheet_amt += detail.qty.GetValueOrDefault(0) * detail.price.GetValueOrDefault(0);
            }
            #endregion
        }
        protected override void BeforeUpdateSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details, List<t_im_comb_split_detail> addedDetails, List<t_im_comb_split_detail> deletedDetails, List<t_im_comb_split_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            #region 计算金额
            // The amount is rebuilt from the full details list, not from the added, deleted or
            // updated lists, so it matches the rows that SaveUpdate writes back.
            master.sheet_amt = 0;
            foreach (var detail in details)
            {
                master.sheet_amt += detail.qty.GetValueOrDefault(0) * detail.price.GetValueOrDefault(0);
            }
            #endregion
        }
        protected override void DealUpdateReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            // The returned DTO takes the time_stamp the saved master now carries, so the client
            // holds the current stamp rather than the one it sent.
            mstDTO.time_stamp = master.time_stamp;
        }

        private bool CheckQty(t_im_comb_split_master master, IList<t_im_comb_split_detail> details, ref string err)
        {
            string itemNos = string.Empty;

            // Each ingredient line must hold master qty × hide_qty. For example, master qty 3 and
            // hide_qty 2 expect 6, so a line with qty 5 adds its item_no to the list.
            for (int i = 0, count = details.Count(); i < count; i++)
            {
                t_im_comb_split_detail detail = details[i];
                decimal qty = (master.qty.GetValueOrDefault(0)) * (detail.hide_qty.GetValueOrDefault(0));
                if (qty != detail.qty)
                {
                    itemNos = itemNos + detail.item_no + ",";
                }
            }

            if (!string.IsNullOrEmpty(itemNos))
            {
                // The trailing comma is cut off before the item numbers go into the message.
                err = "成分商品[" + itemNos.Substring(0, itemNos.Length - 1) + "]数量异常,与实际成分商品数量不一致,请注意!";
                return false;
            }

            // The ingredient check runs first, so a null master qty (taken as 0) reports every
            // line whose qty is non-zero as a mismatch before this empty-quantity message can
            // appear.
            if (!master.qty.HasValue || master.qty.GetValueOrDefault() <= 0)
            {
                err = "商品数量不能为空或为0,请注意!";
                return false;
            }

            return true;
        }
        protected override void DealApproveReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            POItemService POItemServicep = new POItemService();
            // Stock and price come from the purchase-item service; the stock is then replaced by
            // the branch given in queryParams.
            ReferenceInfoDTO itemDTO = POItemServicep.GetItemStockPrice(itemNo, branchNo, false);

            List<PriceGrantType> priceRightTypes = _grantSrv.GetPriceRights(operId);
            UpdateStockInfoForReferenceInfo(itemDTO, loginBranchNo, queryParams);
            UpdatePriceInfoForReferenceInfo(itemDTO, loginBranchNo, queryParams);

            // Callers without the SalePrice or All right get sale_price 0. Without InPrice or All
            // they get price 0, so the values are hidden rather than refused.
            if (!priceRightTypes.Contains(PriceGrantType.SalePrice) && !priceRightTypes.Contains(PriceGrantType.All))
            {
                itemDTO.sale_price = 0;
            }
            if (!priceRightTypes.Contains(PriceGrantType.InPrice) && !priceRightTypes.Contains(PriceGrantType.All))
            {
                itemDTO.price = 0;
            }
            return itemDTO;
        }
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The branch comes from queryParams, not from loginBranchNo. When the key is missing,
            // an empty string is passed on to getBranchStockQty.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            return null;
        }

        public override List<CSDetailDTO> GetFooterDTO(List<CSDetailDTO> details)
        {
            // The result always holds exactly one row labelled as the total. For a null or empty
            // input that row carries only the label.
            List<CSDetailDTO> footerDetails = new List<CSDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal subAmt = 0;
                decimal qty = 0;
                foreach (CSDetailDTO detailDTO in details)
                {
                    // sub_amt and real_qty are summed with nulls counted as 0. For example, lines
                    // with sub_amt 10 and null give 10.
                    subAmt += detailDTO.sub_amt.GetValueOrDefault(0);
                    qty += detailDTO.real_qty.GetValueOrDefault(0);
                }

                CSDetailDTO dto = new CSDetailDTO();
                {
                    dto.item_no = "合计";
                    dto.sub_amt = subAmt;
                    dto.real_qty = qty;
                }

                footerDetails.Add(dto);
            }

            if (footerDetails.Count == 0)
            {
                CSDetailDTO dto = new CSDetailDTO();
                dto.item_no = "合计";
                footerDetails.Add(dto);
            }

            return footerDetails;
        }
        protected List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected void CompletePriceInfo(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Only the first price row returned for the item is used. With no row, item.price
            // keeps its earlier value.
            var priceLst = _priceSrv.GetItemPriceBase(new List<string> { item.item_no }, stockNo, "0");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
        }

        protected List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        public void CompletePriceInfo(List<CSDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // All items are priced in a single call to the price service, and the matching rows
            // are then found by item_no.
            List<string> itemNosLst = items.Select(p => p.item_no).ToList();

            List<PriceDTO> priceLst = _priceSrv.GetItemPriceBase(itemNosLst, stockNo, "0");

            items.ForEach(
                    p =>
                    {
                        // An item that the price service returns no row for keeps its price.
                        var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                        if (priceRow != null)
                        {
                            p.price = priceRow.price;
                        }

                        // sub_amt is 0 when qty or price is still null. Otherwise it is qty ×
                        // price, for example 4 × 2.5 = 10.
                        p.sub_amt = (p.qty == null) || (p.price == null) ? 0 : p.qty * p.price;
                    });
        }

        public void CompletePriceInfo(List<EVMETOR.ESHOP5.Application.Core.InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // This overload runs the same steps as the CSDetailDTO one, applied to raw item rows.
            List<string> itemNosLst = items.Select(p => p.item_no).ToList();

            List<PriceDTO> priceLst = _priceSrv.GetItemPriceBase(itemNosLst, stockNo, "0");

            items.ForEach(
                    p =>
                    {
                        // An item with no matching price row keeps the price it already had.
                        var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                        if (priceRow != null)
                        {
                            p.price = priceRow.price;
                        }

                        // A null qty or price gives sub_amt 0, so later sums do not see nulls.
                        p.sub_amt = (p.qty == null) || (p.price == null) ? 0 : p.qty * p.price;
                    });
        }

        protected List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Every Create…WhereExpr method delegates here, so the scan, entry, selection and
            // import paths share one filter set.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 创建商品查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> queryExprs = new List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>>();

            // The list comes back empty, so GetItems adds no extra Where clauses to the item
            // query.
            return queryExprs;
        }

        /// <summary>
        /// 查询门店区域
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<BranchAreaDTO> QueryBranchAreas(Boolean isArea, String areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> query = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            // The list allocated on the line above is replaced by the expressions built for the
            // area filter.
            query = this.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams);
            // The repository pages the query using branch_clsno as the key expression, and total
            // receives the count it reports.
            var lstArea = Repository.Query<t_bd_branch_area, string>(query, e => e.branch_clsno, true, pageIndex, pageSize, out total);
            var lstAreaDTO = this.Convert2BranchAreaDTO(lstArea, queryParams);
            return lstAreaDTO;
        }
        /// <summary>
        /// 验证扫码查出来的商品。
        /// </summary>
        /// <param name="items"></param>   
        /// <param name="itemNo">用户录入的商品编码。</param>   
        /// <param name="validItems"></param>   
        /// <param name="msg">错误信息</param>   
        /// <returns>1:表示成功，0:表示失败</returns>   
        protected int ValidateItems(List<InnerItemInfo> items, String itemNo, out List<InnerItemInfo> validItems, ref String msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it gets the "does not exist or invalid" message
            // instead of throwing.
            List<InnerItemInfo> checkItems = items ?? new List<InnerItemInfo>();
            if (checkItems.Count == 0)
            {
                msg = String.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (checkItems.Count == 1)
            {
                // The detailed per-item messages apply only when exactly one item matched. With
                // several matches, the filter below simply drops the unfit ones.
                InnerItemInfo item = checkItems.First();
                if (item.status != "1")
                {
                    msg = String.Format("商品【{0}】不允许调整！", itemNo);
                    return 0;
                }
                // An item passes only if it manages stock or is a bundle item, meaning item_stock
                // or combine_sta is "1".
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = String.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = String.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // The return value is the number of items that pass. For example, three matches where
            // one has sale_flag "2" and one has neither flag return 1.
            validItems = checkItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            else
            {
                return validItems.Count;
            }
        }
        
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // This filter must stay identical to the one in ValidateItems, or the two would accept
            // different items.
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;
        }

        /// <summary>
        /// 转换为商品DTO
        /// </summary>
        /// <param name="item"></param>   
        /// <returns>商品DTO</returns>   
        protected CSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // The purchase fields purchase_spec and purchase_tax become spec and tax, and avg_cost
            // becomes cost_price.
            CSItemDTO itemDTO = new CSItemDTO()
            {
                item_no = (item.item_no),
                item_name = (item.item_name),
                item_rem = (item.item_rem),
                item_supcust = (item.item_supcust),
                item_subno = (item.item_subno),
                item_size = (item.item_size),
                item_price = (item.item_price),
                spec = (item.purchase_spec),
                tax = (item.purchase_tax ),
                unit_no = (item.unit_no),
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = (item.stock_type),
                price = (item.price),
                cost_price = (item.avg_cost),
                sale_price = (item.sale_price),
                valid_days = (item.valid_days),
                stock_qty = (item.stock_qty)
            };
            return itemDTO;
        }

        /// <summary>
        /// 转成详细DTO
        /// </summary>
        /// <param name="item"></param>   
        /// <returns>详细DTO</returns>   
        protected CSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new line starts with zero quantities and amounts and an empty memo. Only the price
            // and the descriptive fields come from the item.
            CSDetailDTO detail = new CSDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
            };
            return detail;
        }

        /// <summary>
        /// 刷新单据详细DTO
        /// </summary>
        /// <param name="d"></param>  
        protected void RefreshScanDetailDTO(CSDetailDTO d)
        {
            // A missing qty or price is counted as 0, so sub_amt is never null after this call.
            d.sub_amt = d.qty.GetValueOrDefault(0) * d.price.GetValueOrDefault(0);
        }

        /// <summary>
        /// 刷新单据详细DTO
        /// </summary>
        /// <param name="d"></param>  
        protected void RefreshImportDetailDTO(CSDetailDTO d)
        {
            d.sub_amt = d.qty.GetValueOrDefault(0) * d.price.GetValueOrDefault(0);
        }

        /// <summary>
        /// 刷新单据详细DTO（根据导入列）
        /// </summary>
        /// <param name="d"></param>  
        /// <param name="columnMaps"></param>  
        /// <param name="importData"></param> 
        protected void RefreshImportDetailDTO(CSDetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Only the columns mapped to "real_qty" and "price" are applied. Any other destination
            // is ignored.
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                }
            }
            // sub_amt is computed from qty, not real_qty, so a mapped real_qty leaves the amount
            // unchanged.
            d.sub_amt = d.qty.GetValueOrDefault(0) * d.price.GetValueOrDefault(0);
        }

        /// <summary>
        /// 输入商品编码（包括多条码扫描）
        /// </summary>   
        /// <param name="stockNo">仓库编码。</param>   
        /// <param name="queryParams"></param>   
        /// <param name="curOperId"></param>   
        /// <param name="curBranchNo"></param>   
        /// <param name="itemDTO"></param>   
        /// <param name="msg">错误信息</param>   
        /// <returns>1:表示成功，0:表示失败</returns>   
        public int GetItems(string stockNo, Dictionary<String, Object> queryParams, String curOperId, String curBranchNo, out CSItemDTO itemDTO, ref String msg)
        {
            itemDTO = null;
            // Options come from queryParams. The defaults are partial matching, at most 200
            // candidate rows, and an empty item code.
            Boolean isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            String itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            List<InnerItemInfo> validItems;

            IQueryable<InnerItemInfo> queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> queryExprs
                = this.CreateOnItemEnterWhereExpr(queryParams);
            if (queryExprs != null && queryExprs.Count > 0)
            {
                foreach (System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>> expr in queryExprs)
                {
                    queryableItems = queryableItems.Where(expr);
                }
            }
            // The Take limit caps how many candidates the validation and the pop-up list ever see.
            List<InnerItemInfo> items = queryableItems.Take(popPageSize).ToList();

            // A zero count leaves msg set by ValidateItems and ends the lookup with no DTO.
            int validItemCount = ValidateItems(items, itemNo, out validItems, ref msg);
            if (validItemCount == 0)
            {
                return 0;
            }

            List<DistinctInnerItemInfo> distComb = DistinctQueryableItems(validItems);
            var distCount = distComb.Count();

            // With several distinct items, an exact match on item code, sub-code or item_rem wins
            // and is loaded as a single item.
            if (distCount != 1)
            {
                DistinctInnerItemInfo df = distComb.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (df == null)
                {
                    // With no exact hit, the count of distinct items is returned so the caller can
                    // offer a choice list. In exact-match mode 0 is returned instead. itemDTO
                    // stays null in both cases.
                    var scanPopBarcodeData = distCount == 1 ? 1 : distCount;
                    if (isItemExactMatch)
                    {
                        return 0;
                    }
                    else
                    {
                        return scanPopBarcodeData;
                    }
                }
                else
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, df);
                }
            }
            else
            {
                DistinctInnerItemInfo df = distComb.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, df);
            }
            // The return value 1 means itemDTO has been filled, either from the single distinct
            // item or from the exact match.
            return 1;
        }

        /// <summary>
        /// 创建条码数量明细
        /// </summary>
        /// <param name="master"></param>   
        /// <param name="barcodeQtyDTo"></param>   
        /// <returns>条码数量明细</returns>   
        protected t_im_sheet_barcode_qty CreateBarcodeDetail(t_im_comb_split_master master, BaseBarcodeQtyDTO barcodeQtyDTo)
        {
            // Barcode rows are tied to the sheet through sheet_no and always start with line_no 0.
            t_im_sheet_barcode_qty barcodeDetail = new t_im_sheet_barcode_qty()
            {
                item_barcode = barcodeQtyDTo.item_barcode,
                item_no = barcodeQtyDTo.item_no,
                qty = barcodeQtyDTo.qty,
                sheet_no = master.sheet_no,
                line_no = 0,
                trans_no = master.trans_no ?? master.sheet_no.Substring(0, 2)
            };
            return barcodeDetail;
        }

        /// <summary>
        /// 单据保存。
        /// </summary>
        /// <param name="master"></param>   
        /// <param name="details"></param>   
        /// <param name="barcodeDetails"></param>   
        /// <param name="error">错误信息。</param>   
        /// <returns>true:表示成功，false:表示错误。</returns>   
        protected bool SaveNew(t_im_comb_split_master master, List<t_im_comb_split_detail> details, List<t_im_sheet_barcode_qty> barcodeDetails, ref String error)
        {
            // Details are saved first, then barcode rows, then the master, each with its own Save
            // call. The method itself issues no rollback for groups already saved.
            error = string.Empty;
            try
            {
                //保存单据
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }

                if (barcodeDetails != null && barcodeDetails.Count > 0)
                {
                    Repository.Add(barcodeDetails);
                    Repository.Save();
                }

                Repository.Add(master);
                Repository.Save();

                return true;
            }
            catch (Exception e)
            {
                // Any exception is turned into its message and a false result instead of being
                // rethrown.
                error = e.Message;
                return false;
            }
        }

        protected virtual bool SaveUpdate(t_im_comb_split_master master, List<t_im_comb_split_detail> details, List<t_im_comb_split_detail> addedDetails, List<t_im_comb_split_detail> deletedDetails, List<t_im_comb_split_detail> updatedDetails, List<t_im_sheet_barcode_qty> barcodeDetail, string operId, string branchNo, ref string err)
        {
            //在此处做计算，以防止客户端被修改
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            //可能会导致单价信息丢失，因此，这里做强制删除
            const string delSql = @"delete from t_im_comb_split_detail where sheet_no=@sheet_no";
            // The delete is parameterised on sheet_no and clears every detail line of the sheet.
            // The full details list is then added back, so the stored lines match it exactly.
            SqlParameter[] argsT = new SqlParameter[1];
            argsT[0] = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar);
            argsT[0].Value = master.sheet_no;
            this.Repository.Database.ExecuteSqlCommand(delSql, argsT);

            //保存单据
            if (details != null && details.Count > 0)
            {
                Repository.Add(details);
                Repository.Save();
            }
            // Barcode rows are replaced the same way: all rows for the sheet are deleted, then the
            // given list is inserted.
            string delSql2 = @"delete from t_im_sheet_barcode_qty where sheet_no=@sheet_no";
            SqlParameter[] argsT2 = new SqlParameter[1];
            argsT2[0] = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar);
            argsT2[0].Value = master.sheet_no;
            this.Repository.Database.ExecuteSqlCommand(delSql2, argsT2);
            if (barcodeDetail != null && barcodeDetail.Count > 0)
            {
                Repository.Add(barcodeDetail);
                Repository.Save();
            }

            // Only the properties named by GetMasterUpdateProperties are written, so other master
            // columns keep their stored values.
            var masterProperties = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, masterProperties);
            Repository.Save();

            // Unlike SaveNew, this method does not catch exceptions. It returns true whenever the
            // writes complete.
            return true;
        }
    }
}
