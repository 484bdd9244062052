/*
 * Builds and validates stock adjustment sheets (trans_no 'OO'), plugging into the generic sheet
 * service it derives from through overrides. Item lookups go through the empty filter list, then
 * ValidateItems or CheckItemIsValid, then the Convert2* mappers, and the CompletePriceInfo
 * overloads fill prices from getItemPriceBase. Price type "3" fills price and type "2" fills
 * sale_price everywhere except UpdatePriceInfoForReferenceInfo, which reads them for different
 * branches. Saved sheets come back through the Deal*ReturnMasterDTO hooks, and stored details are
 * reloaded with GetDetailsSqlString, then QueryAfterHanddler and GetFooterDTO.
 * CreateBluetoothPrintContent renders a sheet as printable text.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Stm.Contract;
    using EVMETOR.ESHOP5.Domain.Stm.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Text.RegularExpressions;

    public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        private IOOSetting _ooSetSrv;
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Casts the base SheetValidator to IOOValidator, so the base validator must be an
        /// IOOValidator or reading this property throws InvalidCastException.
        /// </summary>
        protected virtual IOOValidator Validator
        {
            get
            {
                return (IOOValidator)base.SheetValidator;
            }
        }

        /// <summary>
        /// After a new sheet is saved, copies the values the store assigned (sheet number,
        /// time_stamp, amount, print count) and the operator back into the DTO returned to the
        /// client.
        /// </summary>
        protected override void DealNewReturnMasterDTO(OOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// On update only the modifier name and the refreshed time_stamp are copied back, so the
        /// client holds the stored time_stamp after each save.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(OOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Marks the returned DTO as approved and records the approving operator's id and name,
        /// along with the work date and time_stamp taken from the saved master.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(OOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Returns a fresh empty DTO, and no field of master is copied into it here.
        /// </summary>
        protected override OOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new OOMasterDTO();
        }

        /// <summary>
        /// Fills the reference-info prices for one item. sale_price comes from price type "2"
        /// looked up for the login branch, and price comes from type "3" for the branch named in
        /// queryParams.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing "branchNo" key gives an empty branch number rather than an exception, and
            // that empty value is passed on to the lookups.
            var branchNo = !queryParams.ContainsKey("branchNo") ? "" : Convert.ToString(queryParams["branchNo"]);
            List<PriceDTO> itemPriceBase = this.getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            List<PriceDTO> list2 = this.getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");
            // Only the first returned row is used, and a field is left as it was when its lookup
            // returns no rows.
            if (list2.Any<PriceDTO>())
            {
                obj.price = new decimal?(list2.First<PriceDTO>().price);
            }
            if (itemPriceBase.Any<PriceDTO>())
            {
                obj.sale_price = new decimal?(itemPriceBase.First<PriceDTO>().price);
            }
        }

        /// <summary>
        /// Sets stock_qty from the stock of the branch given in queryParams under "branchNo", or
        /// from an empty branch number when the key is absent.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = !queryParams.ContainsKey("branchNo") ? "" : Convert.ToString(queryParams["branchNo"]);
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Builds the grid footer as a single row whose item_no holds the total label and whose
        /// numeric fields hold column sums.
        /// </summary>
        public override List<OODetailDTO> GetFooterDTO(List<OODetailDTO> details)
        {
            List<OODetailDTO> reFooter = new List<OODetailDTO>();
            if (details != null && details.Count > 0)
            {
                // Null values count as zero, so real_qty values 3, null and 2 give a realSum of 5.
                decimal largeSum = 0, realSum = 0, amtSum = 0, saleAmtSum = 0, taxAmtSum = 0;
                foreach (var p in details)
                {
                    largeSum += p.large_qty ?? 0;
                    realSum += p.real_qty ?? 0;
                    amtSum += p.sub_amt ?? 0;
                    saleAmtSum += p.sale_total ?? 0;
                    taxAmtSum += p.tax_amt ?? 0;
                }

                reFooter.Add(new OODetailDTO()
                {
                    item_no = "合计",
                    large_qty = largeSum,
                    real_qty = realSum,
                    sub_amt = amtSum,
                    sale_total = saleAmtSum,
                    tax_amt = taxAmtSum
                });
            }
            // A null or empty details list still yields one footer row, carrying only the label
            // with no sums set.
            if (reFooter.Count == 0) 
            {
                reFooter.Add(new OODetailDTO()
                {
                    item_no = "合计"
                });
            }
            return reFooter;
        }

        /// <summary>
        /// Item entry, scan, selection and import all use CreateBaseWhereExpr, so every one of
        /// these searches gets the same conditions.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// Both price lookups use stockNo as the branch. Type "3" goes to price and type "2" to
        /// sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
            var priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (salePriceLst.Any())
            {
                item.price = salePriceLst.First().price;
                // sale_price is set only inside the price branch, so when no type "3" row exists,
                // sale_price stays unchanged even if a type "2" row exists.
                if (priceLst.Any())
                {
                    item.sale_price = priceLst.First().price;
                }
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

        public override void CompletePriceInfo(List<OODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();

            // Both prices are fetched in one call for all items, and then matched to each item by
            // item_no. price and sale_price are left unchanged when no row matches.
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var priceModel = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);

                if (priceModel != null)
                {
                    p.sale_price = priceModel.price;
                }
            });
        }

        /// <summary>
        /// Same matching as the OODetailDTO overload, applied to raw item rows before they are
        /// converted.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();

            // Two batched lookups cover the whole list instead of two calls per item. Each item
            // then scans both result lists, and when an item_no has several rows the first one
            // wins.
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var priceModel = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);

                if (priceModel != null)
                {
                    p.sale_price = priceModel.price;
                }
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Returns an empty list, so these item searches get no extra conditions from this class.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> returnLst = new List<Expression<Func<InnerItemInfo, bool>>>();
            return returnLst;
        }

        /// <summary>
        /// Builds receipt text for a Bluetooth printer: a title, a header block between dashed
        /// lines, two lines per detail, then totals and the memo.
        /// </summary>
        public override string CreateBluetoothPrintContent(OOMasterDTO master, List<OODetailDTO> details)
        {
            List<byte> printByteArray = new List<byte>();

            var util = new BluetoothPrintHelper();

            // Each piece of text is converted to bytes by the helper and collected in order, and
            // the whole buffer is decoded as UTF-8 only at the end.
            printByteArray.AddRange(util.GetText("库存调整单" + "\n"));

            StringBuilder masterStr = new StringBuilder();
            masterStr.Append(util.DashLine2);
            masterStr.Append("No:" + master.sheet_no + "\n");
            // branch_name is trimmed without a null check, so a sheet with no branch name throws
            // here. A null work_date prints as an empty value.
            masterStr.Append("调整仓库:" + master.branch_name.Trim() + "\n");
            masterStr.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            masterStr.Append("审核人:" + master.confirm_manName + "\n");
            masterStr.Append("制单人:" + master.oper_name + "\n");
            masterStr.Append(util.DashLine2);

            printByteArray.AddRange(util.GetText(masterStr.ToString()));

            decimal totalQty = 0;
            decimal totalSubAmt = 0;

            // The header pads the column titles to 8 characters, while the detail values below are
            // padded to 10 and follow a tab, so alignment depends on how the printer expands tabs.
            printByteArray.AddRange(util.GetText("款号/品名" + "\t\t" + "数量".PadLeft(8) + "金额".PadLeft(8) + "\n"));
            foreach (var item in details)
            {
                var qty = item.real_qty ?? 0;
                var subAmt = item.sub_amt ?? 0;

                printByteArray.AddRange(util.GetText(item.item_no + "/" + item.item_name + "\n"));
                // Each detail prints its code and name on one line, then its quantity and amount,
                // rounded to two decimals, on the next.
                printByteArray.AddRange(util.GetText("         " + "\t\t" + Math.Round(Convert.ToDecimal(qty), 2).ToString().PadLeft(10) + Math.Round(Convert.ToDecimal(subAmt), 2).ToString().Trim().PadLeft(10) + "\n"));

                // Totals add the rounded values, so they equal the sum of what was printed. With
                // the default to-even rounding, amounts 2.345 and 2.355 print as 2.34 and 2.36 and
                // total 4.70.
                totalQty = totalQty + Math.Round(Convert.ToDecimal(qty), 2);
                totalSubAmt = totalSubAmt + Math.Round(Convert.ToDecimal(subAmt), 2);
            }
            printByteArray.AddRange(util.GetText(util.DashLine2));
            printByteArray.AddRange(util.GetText("合计数量:" + "\t\t" + totalQty.ToString().PadLeft(20) + "\n"));
            printByteArray.AddRange(util.GetText("合计金额:" + "\t\t" + totalSubAmt.ToString().PadLeft(20) + "\n"));
            // The memo is followed by three line breaks, which leave blank lines at the end of the
            // receipt.
            printByteArray.AddRange(util.GetText("备注:" + master.memo + "\n\n\n"));
            return Encoding.UTF8.GetString(printByteArray.ToArray());
        }

        /// <summary>
        /// Returns how many candidate items may be used for a stock adjustment and fills validItems
        /// with them. It returns 0 with msg set when none qualify.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated as empty, so it reports the item as missing or invalid
            // instead of throwing.
            var tmpItems = items == null ? new List<InnerItemInfo>() : items;
            if (tmpItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // A single match is checked step by step so that msg names the exact reason: inactive
            // status, retired (sale_flag "2"), bundle, or not stock-managed.
            if (tmpItems.Count == 1)
            {
                var theItem = tmpItems.First();

                if (theItem.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }

                if (theItem.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

                // The bundle test runs before the plain not-stock-managed test, so a bundle that
                // is not stock-managed gets the bundle message.
                if (theItem.item_stock != "1" & theItem.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】为捆绑商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                else if (theItem.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }

            // More than one match is filtered without any message. Kept items are active, not
            // retired, stock-managed and not bundles. The count tells the caller how many matches
            // remain.
            validItems = tmpItems.Where(e => e.status == "1" && e.sale_flag != "2" && (e.item_stock == "1" && e.combine_sta != "1")).ToList();

            // A single item with item_stock "1" and combine_sta "1" passes every check above but
            // is dropped by the filter, so it ends here with the generic no-match message.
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
        /// <summary>
        /// Keeps items that are not retired and are either stock-managed or bundles. Status is not
        /// tested here, and bundles are kept, which differs from the filter in ValidateItems.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.Where(e => (e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))).ToList();
            return validItems;
        }

        /// <summary>
        /// Checks run in the order status, stock or bundle, retired, and msg describes only the
        /// first one that fails.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }

            // Fails only when the item is neither stock-managed nor a bundle, so a bundle passes
            // this check.
            if (item.item_stock != "1" & item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps an item to the picker DTO. The purchase spec and purchase tax fill spec and tax,
        /// and avg_cost becomes cost_price.
        /// </summary>
        protected override OOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            OOItemDTO retDTO = new OOItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return retDTO;
        }

        /// <summary>
        /// Expands one item into one DTO per matching barcode row in items. It falls back to the
        /// one-argument overload when items is null or empty or holds no row with this item_no.
        /// </summary>
        protected override List<OOItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            List<OOItemDTO> retList = new List<OOItemDTO>();
            if (items == null || items.Count <= 0)
            {
                return this.Convert2ItemDTO2(item);
            }

            List<InnerItemInfo> tmpList = items.Where(m => m.item_no == item.item_no).ToList();

            if (tmpList == null || tmpList.Count <= 0)
            {
                return this.Convert2ItemDTO2(item);
            }

            // Item-level fields come from item and only the barcode, color and size fields come
            // from each row. Unlike Convert2ItemDTO, tax here comes from sale_tax.
            tmpList.ForEach(p =>
            {
                // valid_price is base_price when num1 is null, null when base_price is null, and
                // otherwise base_price times num1. For example, base_price 10 and num1 3 give 30.
                retList.Add(new OOItemDTO
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_subno = item.item_subno,
                    item_rem = item.item_rem,
                    unit_no = item.unit_no,
                    item_size = item.item_size,
                    spec = item.purchase_spec,
                    item_price = item.item_price,
                    tax = item.sale_tax,
                    pro_code1 = item.pro_code1,
                    pro_code2 = item.pro_code2,
                    pro_code3 = item.pro_code3,
                    pro_code4 = item.pro_code4,
                    pro_code5 = item.pro_code5,
                    pro_code6 = item.pro_code6,
                    stock_type = item.stock_type,
                    stock_qty = item.stock_qty,
                    item_clsno = item.item_clsno,
                    item_brand = item.item_brand,
                    cost_price = item.avg_cost,
                    sale_price = item.sale_price,
                    main_supcust = item.main_supcust,
                    valid_days = item.valid_days,
                    place_no = item.place_no,
                    place_name = item.place_name,

                    price = item.price,
                    valid_price = item.num1 == null ? item.base_price : (item.base_price == null || item.num1 == null) ? null : item.base_price * item.num1,
                    product_area = item.product_area,

                    item_barcode = p.item_barcode,
                    color_id = p.color_id,
                    color_name = p.color_name,
                    size_id = p.size_id,
                    size_name = p.size_name,

                    item_picture = item.item_picture,
                    item_brandname = item.item_brandname,
                    item_clsname = item.item_clsname,
                    lining_no = item.lining_no,
                    lining_name = item.lining_name,
                    fabric_no = item.fabric_no,
                    fabric_name = item.fabric_name
                });
            });

            return retList;
        }

        /// <summary>
        /// Creates a new detail row for an item with quantities, amounts and tax amount set to zero
        /// and the memo empty. Prices and cost are copied from the item.
        /// </summary>
        protected override OODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new OODetailDTO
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
                product_area = item.product_area,
                valid_days = item.valid_days,
                large_qty = new decimal(0),
                real_qty = new decimal(0),
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = new decimal(0),
                sale_total = new decimal(0),
                tax_amt = new decimal(0),
                memo = ""
            };
        }

        /// <summary>
        /// Same as the other overload but also carries the barcode, color, size, fabric and lining
        /// fields, all read from item. large_qty is not set and keeps its default.
        /// </summary>
        protected override OODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            OODetailDTO detail = new OODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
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
                real_qty = new decimal(0),
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = new decimal(0),
                sale_total = new decimal(0),
                tax_amt = new decimal(0),
                memo = "",
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };
            return detail;
        }

        /// <summary>
        /// Accepts an identifier that starts with a letter or underscore, followed by letters,
        /// digits, underscores or dots. For example, "detail.item_no" matches but "item_no desc"
        /// does not, because of the space.
        /// </summary>
        private static bool IsSafeOrderColumn(string column)
        {
            return Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }

        /// <summary>
        /// Reports whether a stored detail differs from the incoming one in item_no, valid_price,
        /// real_qty or memo, and stops at the first difference. sub_amt is not compared.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }

            // A change from null to a value, or from a value to null, counts as a change, just
            // like two different amounts.
            if (originModel.valid_price != model.valid_price || (originModel.valid_price == null && model.valid_price != null) || (originModel.valid_price != null && model.valid_price == null))
            {
                return true;
            }

            if (originModel.real_qty != model.real_qty || (originModel.real_qty == null && model.real_qty != null) || (originModel.real_qty != null && model.real_qty == null))
            {
                return true;
            }

            if (originModel.memo != model.memo)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the editable fields onto the stored entity and returns that same instance.
        /// sub_amt is copied even though CheckSheetDetailChange does not compare it.
        /// </summary>
        protected override t_im_sheet_detail CreateUpdateDetail(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }

        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder queryStr = new StringBuilder();

            // real_qty comes from the per-barcode quantity table, so a detail with several
            // barcodes yields one row per barcode. sub_amt is valid_price times that barcode
            // quantity, while sale_amt uses the detail's own real_qty. The target subquery takes
            // max(place_no) so that each branch, item and barcode joins to a single place.
            queryStr.Append(@"
                SELECT detail.flow_id,rtrim(ltrim(detail.item_no)) as item_no,BD.item_name,BD.item_size,bd.item_subno,bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,bd.product_area,
		                ISNULL(stock.avg_cost,0.00) AS cost_price,bd.package_ratio,detail.valid_price,detail.orgi_price,bd.vip_price,bd.purchase_spec,bd.unit_no,ISNULL(barcodeQty.qty,0.00) AS real_qty,
		                detail.row_id,detail.sheet_no,detail.memo,detail.sale_price,(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,detail.tax,detail.num1,(detail.sub_amt * detail.tax) AS tax_amt,
		                (ISNULL(detail.real_qty,0.00) * ISNULL(detail.sale_price,0.00)) AS sale_amt,(ISNULL(detail.real_qty,0.00) * ISNULL(detail.orgi_price,0.00)) AS orgi_amt,bd.item_clsno,cls.item_clsname,bd.item_brand,
		                brand.item_brandname,bd.main_supcust,isnull(target.place_no,'') AS place_no,isnull(place.place_name,'') AS place_name,barcode.item_barcode,barcode.color_id,barcode.size_id,color.color_name,size.size_name,ISNULL(bd.lining_no,'') AS lining_no,ISNULL(bd.fabric_no,'') AS fabric_no,
		                ISNULL(lining.lining_name,'') AS lining_name,ISNULL(fabric.fabric_name,'') AS fabric_name,bd.item_picture,isnull(detail.valid_price,0.0) as price,isnull(size.sort_no,0) as sort_no
                FROM t_im_sheet_detail detail
                INNER JOIN t_im_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_im_branch_stock stock ON master.branch_no = stock.branch_no AND detail.item_no = stock.item_no
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as target on master.branch_no = target.branch_no and detail.item_no = target.item_no and barcodeQty.item_barcode = target.item_barcode --只取其中一条
                left join t_bd_item_place place on target.place_no=place.place_no
                where master.trans_no='OO' and barcodeQty.trans_no='OO' 
			");

            // orderBy must be a complete clause with its own ORDER BY keyword, because it is
            // appended directly after the trans_no conditions.
            if (!string.IsNullOrEmpty(orderBy))
            {
                queryStr.Append(orderBy);
            }

            return queryStr.ToString();
        }

        /// <summary>
        /// Recomputes sale_total after loading as sale_price times real_qty, with nulls taken as 0.
        /// For example, 12.5 times 4 gives 50.
        /// </summary>
        protected override void QueryAfterHanddler(List<OODetailDTO> dtos)
        {
            foreach (var p in dtos)
            {
                p.sale_total = (p.sale_price ?? 0) * (p.real_qty ?? 0);
            }
        }
    }
}
