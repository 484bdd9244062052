/*
 * Purchase-return service overrides that the generic purchase base class calls at fixed points:
 * after save, update, approve and stop they copy server-set values back into the master DTO, and
 * during item scan, select and import they filter items, fill in prices and build detail rows.
 * Every item-query filter goes through CreateBaseWhereExpr, and every price lookup reads the
 * supplier from the "supplyNo" query key. The file also filters items by stock, bundle and retired
 * flags, sorts item lists, builds the totals footer, recomputes barcode rows and renders a
 * Bluetooth print ticket.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 成员属性
        private IPOSetting _poSetSrv;
        private ISheetNoService _sheetNoSrv;
        private ICache _cache;
        #endregion

        #region 构造方法
        #endregion

        #region 1. 保存

        /// <summary>
        /// After a new sheet is saved, copies the values the server assigned (sheet number,
        /// time_stamp, amount, print count) into the DTO. This lets the caller show the saved sheet
        /// and send time_stamp back on its next update.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RTMasterDTO mstDTO,
             t_pm_sheet_master master, string operId, string operName,string branchNo,string branchName
             )
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;


            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;


        }

        /// <summary>
        /// Copies the modifier data and the new time_stamp from the updated row into the DTO.
        /// modify_name comes from the operName argument because the entity only carries
        /// modified_id.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // 更新成功后. 返回复核后的对象.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }


        #endregion

        #region  2.  根据从前台返回的数据，创建出子单据的详细MODEL

        #endregion

        #region  3. 审核

        /// <summary>
        /// Marks the DTO approved and copies the approval work_date and the new time_stamp from the
        /// master row. The approver id and name come from the caller, not from the entity.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(RTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion

        #region 4. 提供有些应用服务需要提供获取某些特殊 MasterDTO 或者 DetailDTO 的服务.

        /// <summary>
        /// Ignores the master argument and always returns an empty RTMasterDTO, so no field of the
        /// entity is carried into the result here.
        /// </summary>
        protected override RTMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new RTMasterDTO();
        }

        #endregion

        /// <summary>
        /// Prefixes the base file name with the purchase-return label; for example, a base name
        /// "X.xls" becomes "采购退货通知X.xls".
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemBarcodeExportFileName(sheetNo);
            fileName = "采购退货通知" + fileName;
            return fileName;
        }


        #region 6.  重写扫描商品时生成的 WHERE 表达式方法
        #endregion

        #region 8.  重写生成 价格信息

        /// <summary>
        /// Fills in price, sale_price and avg_cost for one scanned item. The purchase price from
        /// GetValidPrice is set first and is then replaced by the post-PF price when that price is
        /// non-null. Each lookup uses First, so every non-empty list must contain an entry for
        /// item.item_no.
        /// </summary>
        protected override void CompletePriceInfo(
           DistinctInnerItemInfo item,
           string stockNo,
           Dictionary<string, object> queryParams,
           string curOperId, string curBranchNo)
        {
            #region 前置验证
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            #endregion
            List<string> itemNolst = new List<string> { item.item_no };
            // The supplier number is read from the "supplyNo" query key; when the key is absent,
            // the price lookups get an empty string.
            var loginBranchNo = queryParams.ContainsKey("supplyNo")?Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = GetValidPrice(stockNo, loginBranchNo, itemNolst);
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            // If the post-PF lookup throws, the exception is swallowed and pfPriceLst stays empty,
            // so item.price keeps the plain valid price.
            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, loginBranchNo, itemNolst);
            }
            catch
            {
            }

            // "2" selects the price type passed to getItemPriceBase, and its result becomes
            // sale_price.
            var salePriceLst = getItemPriceBase(itemNolst, stockNo,"2");
            var costPriceList = GetAvgCost(itemNolst, stockNo);
            if(priceLst != null && priceLst.Count >0 )
            {
                item.price = priceLst.First(s => s.item_no == item.item_no).price;
            }

            // This runs after the plain price assignment on purpose: a non-null PF price overrides
            // item.price, and a null one leaves it as it was.
            if (pfPriceLst != null && pfPriceLst.Count > 0)
            {
                var pfPrice = pfPriceLst.First(s => s.item_no == item.item_no).price;
                if (pfPrice != null)
                {
                    item.price = pfPrice;
                }
            }

            if (salePriceLst != null && salePriceLst.Count > 0)
            {
                item.sale_price = salePriceLst.First(s => s.item_no == item.item_no).price;
            }

            if (costPriceList != null && costPriceList.Count > 0)
            {
                item.avg_cost = costPriceList.First(s => s.item_no == item.item_no).price;
            }
        }
        #endregion

        #region 9. 扫描商品时获取扫描商品数据的 where 表达式构造方法
        /// <summary>
        /// Scan, item selection and barcode import all delegate to CreateBaseWhereExpr, so a change
        /// there changes all three item queries at once.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 10.  生成选择商品查询条件

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

        #region 11. 生成商品价格信息2

        /// <summary>
        /// Batch version for detail rows. The four price lists are fetched once for all item
        /// numbers and then matched per row with First. Unlike the single-item overload, the PF
        /// price goes into pf_price and price is not overwritten. Average cost lands in cost_price.
        /// </summary>
        public override void CompletePriceInfo(
          List<RTDetailDTO> items,
          string stockNo,
          Dictionary<string, object> queryParams,
          string curOperId, string curBranchNo)
        {


            #region 前置验证
            // An empty list or a missing operator id returns without touching any row, and no
            // price query is issued.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            #endregion
            var itemLst = items.Select(p => p.item_no).ToList();

            var loginBranchNo = queryParams.ContainsKey("supplyNo")?Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = GetValidPrice(stockNo, loginBranchNo, itemLst);
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, loginBranchNo, itemLst);
            }
            catch
            {
            }

            var salePriceLst = getItemPriceBase(itemLst, stockNo,"2");
            var costPriceList = GetAvgCost(itemLst, stockNo);
            // Each guard checks only that a list is non-empty. A row whose item_no is missing from
            // a non-empty list makes First throw, so the lookups must return every requested item.
            items.ForEach(
                p => {
                    if (priceLst != null && priceLst.Count > 0)
                    {
                        p.price = priceLst.First(s => s.item_no == p.item_no).price;
                    }
                    if (salePriceLst != null && salePriceLst.Count > 0)
                    {
                        p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                    }

                    if (costPriceList != null && costPriceList.Count > 0)
                    {
                        p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                    }

                    if (pfPriceLst != null && pfPriceLst.Count > 0)
                    {
                        var pfPrice = pfPriceLst.First(s => s.item_no == p.item_no).price;
                        if (pfPrice != null)
                        {
                            p.pf_price = pfPrice;
                        }
                    }
                });
        }
        #endregion

        #region 12. 查询商品返回过来的数据之后呢？ 下一步要做什么？

        /// <summary>
        /// Same pricing pass as the detail-row overload, applied to raw query results. price,
        /// sale_price, cost_price and pf_price are set on each InnerItemInfo before validation or
        /// conversion.
        /// </summary>
        public override void CompletePriceInfo(
             List<InnerItemInfo> items,
            string stockNo,
            Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {


            #region 前置验证
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            #endregion
            var itemLst = items.Select(p => p.item_no).ToList();
            var loginBranchNo = queryParams.ContainsKey("supplyNo")?Convert.ToString(queryParams["supplyNo"]):"";
            List<PriceDTO> priceLst = GetValidPrice(stockNo, loginBranchNo, itemLst);
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, loginBranchNo, itemLst);
            }
            catch
            {
            }

            var salePriceLst = getItemPriceBase(itemLst, stockNo, "2");
            var costPriceList = GetAvgCost(itemLst, stockNo);
            items.ForEach(
                p => {
                    if (priceLst != null && priceLst.Count > 0)
                    {
                        p.price = priceLst.First(s => s.item_no == p.item_no).price;
                    }
                    if (salePriceLst != null && salePriceLst.Count > 0)
                    {
                        p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                    }

                    if (costPriceList != null && costPriceList.Count > 0)
                    {
                        p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                    }

                    if (pfPriceLst != null && pfPriceLst.Count > 0)
                    {
                        var pfPrice = pfPriceLst.First(s => s.item_no == p.item_no).price;
                        if (pfPrice != null)
                        {
                            p.pf_price = pfPrice;
                        }
                    }
                });
        }

        #endregion

        #region 17. 重新创建条码录入时的条码信息的 where 查询
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(
     Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 从权限角度看

        /// <summary>
        /// Resolves the operator's data-right scope. It returns false only when there are no rights
        /// at all. If any right is of type NO, it returns true with type NO and empty grantData.
        /// </summary>
        protected override bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.NO;
            grantData = string.Empty;
            List<DataRight> list = _grantSrv.GetDataRights(operId);
            if (!list.Any())
            {
                return false;
            }
            // Otherwise the loop keeps overwriting type and grantData, so the last BRAND or LIST
            // right with a non-empty typeList wins. For example, typeList ["A","B"] gives
            // grantData "'A','B'", ready for a SQL IN list.
            if (!list.Any(e => e.dataRightType == DataRightType.NO))
            {
                foreach (var dr in list)
                {
                    if (dr.dataRightType == DataRightType.BRAND && dr.typeList.Count > 0)
                    {
                        type = dr.dataRightType;
                        var list1 =
                            dr.typeList.Select(e => string.Format("'{0}'", e))
                                .ToList();
                        grantData = string.Join(",", list1);
                    }
                    if (dr.dataRightType == DataRightType.LIST && dr.typeList.Count > 0)
                    {
                        type = dr.dataRightType;
                        var list2 =
                           dr.typeList.Select(e => string.Format("'{0}'", e))
                               .ToList();
                        grantData = string.Join(",", list2);
                    }
                }
            }
            // True is returned even when no right qualified in the loop, and type then remains NO.
            return true;
        }

        #endregion

        #region 根据商品条码，显示条码录入对话框，查询货品详细信息

        /// <summary>
        /// Builds item DTOs for the barcode-entry dialog. distItems must be non-empty because the
        /// first entry is read unconditionally.
        /// </summary>
        private void getItemsEx(ref List<RTItemDTO> itemDTO, ref string msg, bool isProCodeOpen, List<DistinctInnerItemInfo> distItems)
        {
            var dis = distItems.First();
            // Custom attribute names are resolved once, on the first item, and then copied to
            // every item. This assumes all rows share pro_code1 to pro_code6.
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(dis);
                    distItems.ForEach(p =>
                    {
                        p.pro_code1 = dis.pro_code1;
                        p.pro_code2 = dis.pro_code2;
                        p.pro_code3 = dis.pro_code3;
                        p.pro_code4 = dis.pro_code4;
                        p.pro_code5 = dis.pro_code5;
                        p.pro_code6 = dis.pro_code6;
                    });
                }
                catch (Exception ex)
                {

                    // A failure here does not abort the method. The error is appended to msg after
                    // a semicolon, and conversion continues with whatever pro codes the items
                    // already had.
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }


            // 有可能有多个商品.

            itemDTO = Convert2ItemDTO2New(distItems);
            // The displayed price starts equal to the purchase price, and tax_rate is cleared on
            // every DTO after conversion.
            itemDTO.ForEach(e =>
            {
                e.page_show_price = e.price;
                e.tax_rate = null;
            });
        }

        #endregion

        #region  验证商品有效性

        /// <summary>
        /// Returns the count of usable items and sets msg when it returns 0. A single match gets a
        /// specific rejection message, while several matches are only filtered, without per-item
        /// messages.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var tmpitems = items ?? new List<InnerItemInfo>();
            if (tmpitems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Only the one-item case checks status == "1". With several matches, an item with
            // another status can still pass the filter below.
            if (tmpitems.Count == 1)
            {
                var item = tmpitems.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                if (item.item_stock != "1" || item.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }


            // The filter also drops combine_sta "P", which the single-item checks do not test. For
            // example, a lone item with status "1", item_stock "1" and combine_sta "P" passes
            // those checks but ends here with "没有符合条件的商品！".
            validItems =
                tmpitems.Where(
                    e => e.sale_flag != "2" && (e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P"))
                    .ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
           
        }

        /// <summary>
        /// Applies the same sale_flag, item_stock and combine_sta filter as ValidateItems, but
        /// without the status check and without any message. An empty result is returned as it is.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems =
                items.Where(
                    e => e.sale_flag != "2" && (e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P"))
                    .ToList();
            return validItems;
        }

        /// <summary>
        /// 验证商品有效性
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in a fixed order, so an item that fails several of them reports only
            // the first failure: status, then stock/bundle, then retired.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" || item.combine_sta == "1")
            {
                msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            if (String.Equals(item.combine_sta, "1"))
            {
                msg = String.Format("商品【{0}】为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion

        #region 获取建议售价

        #endregion

        #region  根据参照信息的实体，更新库存以及价格信息

        #endregion

        /// <summary>
        /// Builds the text of a return ticket for a Bluetooth printer. The header lines are
        /// concatenated, the item rows are laid out in two columns, and the totals follow. The
        /// helper's byte output is decoded as UTF-8 into the returned string.
        /// </summary>
        public override string CreateBluetoothPrintContent(RTMasterDTO master,
          List<RTDetailDTO> details)
        {
            //1.判断是否需要隐藏供应商信息
            EVMETOR.ESHOP5.Application.Common.CommonAppService service = new Application.Common.CommonAppService();
            // The first four characters of branch_no decide whether the supplier name may be
            // shown, so branch_no must be at least four characters long. When it may not be shown,
            // the name is masked in the passed master object itself, which the caller also sees.
            bool isSupVisible = service.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!isSupVisible)
            {
                master.sup_name = "****";
            }

            List<byte> BytesInfo = new List<byte>();
            var help = new BluetoothPrintHelper();
            BytesInfo.AddRange(help.GetText("采购退货单" + "\n"));
            var sb = new StringBuilder();
            sb.Append(help.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("订单号:" + (master.voucher_no == null ? "" : master.voucher_no) + "\n");
            sb.Append("供应商:" + master.sup_name + "\n");
            sb.Append("收货仓库:" + master.branch_name + "\n");
            sb.Append("审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append(help.DashLine);
            BytesInfo.AddRange(help.GetText(sb.ToString()));

            // Each line quantity and amount is rounded to 2 decimals before it is added. For
            // example, real_qty values 1.005 and 2 give a sum_qty of 3.00 under decimal banker's
            // rounding.
            decimal sum_amt = 0;
            decimal sum_qty = 0;
            BytesInfo.AddRange(help.GetTwoColumn("款号/品名", "数量\n"));

            foreach (var o in details)
            {
                BytesInfo.AddRange(help.GetText(o.item_no + "/" + o.item_name + "\n"));
                // A null real_qty prints as 0.00 because Convert.ToDecimal turns null into 0.
                BytesInfo.AddRange(help.GetTwoColumn("", Convert.ToDecimal(o.real_qty).ToString("0.00") + "\n"));

                sum_qty = sum_qty + Math.Round(Convert.ToDecimal(o.real_qty), 2);
                sum_amt = sum_amt + Math.Round(Convert.ToDecimal(o.sub_amt), 2);
            }
            BytesInfo.AddRange(help.GetText(help.DashLine));
            BytesInfo.AddRange(help.GetTwoColumn("合计:", sum_qty.ToString() + "\n"));
            BytesInfo.AddRange(help.GetTwoColumn("金额合计:", sum_amt.ToString() + "\n"));
            BytesInfo.AddRange(help.GetText("备注:" + master.memo + "\n"));

            BytesInfo.AddRange(help.GetText("取货人签名:\n\n\n\n"));
            BytesInfo.AddRange(help.GetText("收货人签名:\n\n\n\n"));

            // The byte list mixes whatever encodings the helper produced, and all of it is decoded
            // as UTF-8 into the returned string.
            string str = System.Text.Encoding.UTF8.GetString(BytesInfo.ToArray());
            return str;
        }



        /// <summary>
        /// Sorts only when the "sort" key is present. Without that key, it sorts ascending by
        /// item_no.
        /// </summary>
        protected override List<RTItemDTO> SortList(List<RTItemDTO> items, Dictionary<string, dynamic> dicQueryParams)
        {
            string sort;
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A null sort value falls back to item_no. An empty-string value skips sorting and
                // leaves the list in its incoming order.
                sort = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                Func<RTItemDTO,object> func=null;
                // When "sort" is present, "order" must also be present, because the indexer is
                // read without a ContainsKey check. Its value is converted with
                // ToObject<string>().
                var order = dicQueryParams["order"] != null ? dicQueryParams["order"].ToObject<string>() : "";
                // Only the exact value "asc" sorts ascending. Any other value, including empty,
                // sorts descending.
                bool asc = order == "asc";

                if (!string.IsNullOrEmpty(sort))
                {
                    switch (sort)
                    {
                        case "item_no":
                            func = e => e.item_no;
                            break;
                        case "item_subno":
                            func = e => e.item_subno;
                            break;
                        case "item_name":
                            func = e => e.item_name;
                            break;
                        case "unit_no":
                            func = e => e.unit_no;
                            break;

                        case "item_size":
                            func = e => e.item_size;
                            break;

                        case "item_rem":
                            func = e => e.item_rem;
                            break;
                        case "price":
                            func = e => e.price;
                            break;
                        case "sale_price":
                            func = e => e.sale_price;
                            break;
                        case "stock_qty":
                            func = e => e.stock_qty;
                            break;
                        // An unknown column name sorts by item_no, so the client cannot sort by an
                        // arbitrary property.
                        default:
                            func = e => e.item_no;
                            break;
                    }
                    
                    if (asc)
                    {

                        items = items.OrderBy(func).ToList();
                    }
                    else
                    {
                        items = items.OrderByDescending(func).ToList();
                    }
                }
            }
            else
            {
                Func<RTItemDTO, object> defaultFunc = e => e.item_no;
                items = items.OrderBy(defaultFunc).ToList();
            }
            return items;
        }

        /// <summary>
        /// Copies selected fields into fresh RTItemDTO instances. spec is taken from purchase_spec,
        /// and the other fields keep their names.
        /// </summary>
        private List<RTItemDTO> Convert2ItemDTO_New(List<RTItemDTO> items)
        {
            var model = items.Select(item => new RTItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,  
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.tax,
                item_brandname=item.item_brandname,
                item_clsname=item.item_clsname,
                unit_no = item.unit_no,
                valid_days=item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.cost_price,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio, product_area = item.product_area,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                item_picture = item.item_picture,
                fabric_no = item.fabric_no, 
                lining_no = item.lining_no, 
                combine_sta = item.combine_sta,
                fabric_name=item.fabric_name,
                lining_name=item.lining_name,
                sort_no = item.sort_no
            }
            );
            return model.ToList();
        }


        #region  页脚
        /// <summary>
        /// Returns exactly one footer row labelled "合计". Null quantities and amounts count as 0.
        /// For example, real_qty values 2 and null total 2.
        /// </summary>
        public override List<RTDetailDTO> GetFooterDTO(List<RTDetailDTO> details)
        {
            List<RTDetailDTO> lst = new List<RTDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal porderqty = 0;
                decimal pdiscqty = 0;
                decimal psendqty = 0;
                decimal psubamt = 0;
                decimal psaletotal = 0;
                decimal ptaxamt = 0;
                foreach (var o in details)
                {
                    porderqty = porderqty + o.large_qty.GetValueOrDefault(0);
                    pdiscqty = pdiscqty + o.real_qty.GetValueOrDefault(0);
                    psendqty = psendqty + o.send_qty.GetValueOrDefault(0);
                    psubamt = psubamt + o.sub_amt.GetValueOrDefault(0);
                    psaletotal = psaletotal + o.sale_total.GetValueOrDefault(0);
                    ptaxamt = ptaxamt + o.tax_amt.GetValueOrDefault(0);

                }
                var footerModel = new RTDetailDTO
                {
                    item_no = "合计",
                    large_qty = porderqty,
                    real_qty = pdiscqty,
                    send_qty = psendqty,
                    sub_amt = psubamt,
                    sale_total = psaletotal,
                    tax_amt = ptaxamt
                };
                lst.Add(footerModel);
            }
            // Reached only when details is null or empty. The footer then carries just the label,
            // and every numeric field keeps its default.
            if (lst.Count == 0)//没有数据空行才有合计
            {
                RTDetailDTO FooterModel = new RTDetailDTO();
                FooterModel.item_no = "合计";
                lst.Add(FooterModel);
            }

            return lst;

        }


        #endregion

        /// <summary>
        /// Treats two detail rows as equal when their flow_id matches; the hash code is taken from
        /// obj.ToString().
        /// </summary>
        public class RTDetailsDTOComparer : IEqualityComparer<RTDetailDTO>
        {
            public bool Equals(RTDetailDTO x, RTDetailDTO y)
            {
                return x.flow_id == y.flow_id;
            }

            public int GetHashCode(RTDetailDTO obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        #region Base接口
        /// <summary>
        /// Turns a scanned item into a blank detail line: all quantities and amounts start at 0.
        /// tax comes from purchase_tax, spec from purchase_spec and cost_price from avg_cost, so
        /// CompletePriceInfo must run first for prices to be set.
        /// </summary>
        protected override RTDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new RTDetailDTO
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
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio= item.package_ratio,
                item_brandname=item.item_brandname,
                item_clsname=item.item_clsname,
                lining_name=item.lining_name,
                fabric_name=item.fabric_name,
            };
        }
        /// <summary>
        /// Same as the overload above, plus barcode, color, size, fabric, lining and picture
        /// fields. item_barcode is copied from the item object, not from the item_barcode argument.
        /// </summary>
        protected override RTDetailDTO Convert2TDetailDTO(Core.DistinctInnerItemInfo item, string item_barcode)
        {
            var model = new RTDetailDTO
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
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price =item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio= item.package_ratio,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                item_brandname=item.item_brandname,
                item_clsname=item.item_clsname,
                lining_name=item.lining_name,

                fabric_name=item.fabric_name,
            };

            return model;
        }

        /// <summary>
        /// Recomputes each barcode row from its scanned qty: real_qty becomes qty and sub_amt
        /// becomes qty times valid_price. For example, qty 3 at valid_price 12.5 gives real_qty 3
        /// and sub_amt 37.5.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                var row = bdTable.Rows[i];
                var sourceRealQty = SIConverter.TryDec(row["real_qty"], 1);
                var qty = SIConverter.TryDec(row["qty"], 0);
                var sourceSubAmt = SIConverter.TryDec(row["sub_amt"], 0);
                var tax = SIConverter.TryDec(row["tax"], 0);
                var price = SIConverter.TryDec(row["valid_price"], 0);

                // The row's earlier real_qty and sub_amt are overwritten and not used in the new
                // values.
                row["real_qty"] = qty; // 实退数量
                row["sub_amt"] = qty * price;  // 实退金额

            }
        }
        #endregion

        #region 修改
        /// <summary>
        /// Reports a change only for item_no, valid_price, real_qty or memo. A row that differs
        /// only in sub_amt counts as unchanged and is not updated.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            if (originModel.item_no != model.item_no
                || originModel.valid_price != model.valid_price
                || originModel.real_qty != model.real_qty
                || originModel.memo != model.memo
                )
                return true;
            return false;
        }

        /// <summary>
        /// Writes the editable fields into the loaded entity and returns that same instance, so the
        /// other columns keep their stored values. sub_amt is copied here even though it is not
        /// compared above.
        /// </summary>
        protected override t_pm_sheet_detail CreateUpdateDetail(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }
        #endregion

        #region  停止
        /// <summary>
        /// Builds a new master entity carrying the order_status Stop. A null DTO yields null.
        /// time_stamp is taken from the DTO, and modifier fields come from the caller and the
        /// current local time.
        /// </summary>
        protected override t_pm_sheet_master CreateStopMaster(RTMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var model = new t_pm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop,
                memo = dto.memo

            };
            return model;
        }

        /// <summary>
        /// Sets isStop and copies the modification date and the new time_stamp from the stopped
        /// row. This lets the client refresh its view without reloading the sheet.
        /// </summary>
        protected override void DealStopReturnMasterDTO(RTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion
    }
}
