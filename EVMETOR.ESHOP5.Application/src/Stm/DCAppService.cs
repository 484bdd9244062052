/*
 * Supplies the DC-specific hooks of the generic BaseBusinessAppService for sheets stored as
 * t_im_sheet_master and t_im_sheet_detail rows. DTOs are turned into master and detail entities
 * for new, update and approve saves, and each line's sub_amt is recomputed from valid_price and
 * real_qty before the base save runs. Item prices are read through getItemPriceBase with price
 * type "3" for price and "2" for sale_price, and matched to rows by item_no. Items for import or
 * selection are filtered by sale_flag, item_stock, combine_sta and status, then mapped to item or
 * detail DTOs with zeroed or stock-based quantities. getItemsEx shows one order of these steps:
 * complete prices, fill pro-code names, convert, then refresh.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class DCAppService : BaseBusinessAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// The validator goes to the base class; the sheet number service assigned here is what
        /// CreateNewMaster uses to number new sheets.
        /// </summary>
        public DCAppService()
            : base(new DCValidator())
        {
            _dcSetSrv = new DCSetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Every line's sub_amt is overwritten with valid_price times real_qty, with a null on
        /// either side counted as zero, so a client-sent sub_amt never reaches the save; for
        /// example 2.5 times 4 stores 10, and a null real_qty stores 0.
        /// </summary>
        protected override void BeforeNewSave(
            t_im_sheet_master master,
            List<t_im_sheet_detail> details,
            string operId,
            string branchNo)
        {
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// The same sub_amt rule as for new saves is applied to the full, added and updated line
        /// lists; deletedDetails is passed on untouched and may stay null.
        /// </summary>
        protected override void BeforeUpdateSave(
            t_im_sheet_master master,
            List<t_im_sheet_detail> details,
            List<t_im_sheet_detail> addedDetails,
            List<t_im_sheet_detail> deletedDetails,
            List<t_im_sheet_detail> updatedDetails,
            string operId,
            string branchNo)
        {
            // Null added or updated lists become empty ones so the loops below cannot throw; these
            // replacement lists are what reach the base call.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }


        /// <summary>
        /// A null DTO yields a null master. The sheet number is drawn with the "DC" prefix for the
        /// login branch, and that login branch, not dto.branch_no, is stored in branch_flag.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(
            DCMasterDTO dto,
            string operId,
            string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;

            // The operator and the current time are stamped only on creation; CreateUpdateMaster
            // sets neither.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;

            master.sheet_no = _sheetNoSrv.GetSheetNo("DC", branchNo);
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved and with OrderStatus.Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;

            master.db_no = dto.db_no;
            master.reason_no = dto.reason_no;
            master.trans_no = "DC";

            return master;
        }
        /// <summary>
        /// Unlike CreateNewMaster there is no null guard, so a null DTO throws here. The sheet
        /// number comes from the DTO, branch_flag takes dto.branch_no, and each update resets the
        /// sheet to unapproved.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(
            DCMasterDTO dto,
            string operId,
            string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.branch_flag = dto.branch_no;
            master.reason_no = dto.reason_no;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = dto.db_no;
            return master;
        }


        /// <summary>
        /// The DTO's price becomes valid_price, which is the value the before-save hooks multiply
        /// by real_qty; the copied sub_amt is replaced by that product on save.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, DCDetailDTO dto)
        {
            t_im_sheet_detail detail = new t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;
            return detail;
        }

        /// <summary>
        /// A null DTO yields a null master. Only this approval master carries d_branch_no and
        /// voucher_no; the approving operator and the current time go into confirm_man and
        /// work_date, and approve_flag is set to Approved.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(DCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;

            master.voucher_no = dto.voucher_no;
            master.db_no = dto.db_no;

            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;

            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }


        /// <summary>
        /// Area restrictions from the base apply only when the "type" parameter is "0"; any other
        /// value, or no "type" key, returns an empty list and adds no branch-area filter.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(
            bool isArea,
            string areaNo,
            Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> lstWhere = new List<Expression<Func<t_bd_branch_area, bool>>>();
            // The value is read through a dynamic ToObject<string>() call, so it must be an object
            // that has that method, such as a JSON token; a plain string value fails at run time.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                lstWhere.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return lstWhere;
        }



        protected override DCMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            DCMasterDTO mstDTO = new DCMasterDTO();
            return mstDTO;
        }

        /// <summary>
        /// The base file name gets a fixed text prefix.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "日清单" + fileName;
            return fileName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "日清单" + fileName;
            return fileName;
        }

        /// <summary>
        /// Price type "3" is read for the branch in the "branchNo" parameter, or an empty branch
        /// number when that key is absent, while the "2" sale price is read for the login branch.
        /// Only the first row of each list is used, and a price with no row leaves that field
        /// unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            List<PriceDTO> priceLst = getItemPriceBase(new List<string> { obj.item_no }, toBranchNo, "3");
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }


        /// <summary>
        /// The stock shown is that of the branch in the "branchNo" parameter, not of the login
        /// branch; an absent key passes an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);
        }

        /// <summary>
        /// 获取方案中的价格
        /// toBranchNo 受订方
        /// fromBranchNo 订货方
        /// </summary>
        public List<PriceDTO> GetSchemePrice(
           string toBranchNo,
           string fromBranchNo,
           Dictionary<string, object> queryParams,
           List<string> itemNos)
        {
            // The cast requires a "loginBranchNo" entry of string type; a missing key or a value
            // of another type throws before any price is read.
            string curBranchNo = (string)queryParams["loginBranchNo"];
            return base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);
        }
        /// <summary>
        /// Adds up every line with null counted as zero; for example, real_qty 3 and null gives a
        /// footer real_qty of 3. sale_price in the footer is the plain sum of the lines' unit sale
        /// prices.
        /// </summary>
        public override List<DCDetailDTO> GetFooterDTO(List<DCDetailDTO> details)
        {
            List<DCDetailDTO> footerDetails = new List<DCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal subAmt = 0;
                decimal saleAmt = 0;
                decimal taxAmt = 0;
                decimal tempAmt = 0;
                foreach (DCDetailDTO dto in details)
                {
                    largeQty += (dto.large_qty == null ? 0 : Convert.ToDecimal(dto.large_qty));
                    realQty += (dto.real_qty == null ? 0 : Convert.ToDecimal(dto.real_qty));
                    subAmt += (dto.sub_amt == null ? 0 : Convert.ToDecimal(dto.sub_amt));
                    saleAmt += (dto.sale_total == null ? 0 : Convert.ToDecimal(dto.sale_total));
                    taxAmt += (dto.tax_amt == null ? 0 : Convert.ToDecimal(dto.tax_amt));
                    tempAmt += (dto.sale_price == null ? 0 : Convert.ToDecimal(dto.sale_price));
                }
                DCDetailDTO footerDetail = new DCDetailDTO();
                footerDetail.item_no = "合计";
                footerDetail.large_qty = largeQty;
                footerDetail.real_qty = realQty;
                footerDetail.sub_amt = subAmt;
                footerDetail.sale_total = saleAmt;
                footerDetail.tax_amt = taxAmt;
                footerDetail.sale_price = tempAmt;
                footerDetails.Add(footerDetail);
            }
            // True only when details is null or empty, so the caller still gets one footer row,
            // labelled with the fixed total text and with no sums set.
            if (footerDetails.Count == 0)
            {
                DCDetailDTO footerDetail = new DCDetailDTO();
                footerDetail.item_no = "合计";
                footerDetails.Add(footerDetail);
            }
            return footerDetails;
        }

        /// <summary>
        /// Item entry, scanning, selection and import all use CreateBaseWhereExpr, so the four
        /// paths filter items in the same way.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Both prices are read at stockNo, not at the "branchNo" parameter. Here sale_price is set
        /// only when a "3" row exists: an item that has a "2" row but no "3" row keeps its
        /// sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            List<PriceDTO> priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                if (salePriceLst.Any())
                {
                    item.sale_price = salePriceLst.First().price;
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

        /// <summary>
        /// An item that has no "3" price row at stockNo keeps its price, and one without a sale
        /// price row keeps its sale_price.
        /// </summary>
        public override void CompletePriceInfo(List<DCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // One lookup per price type is made for the whole list, and each item takes the first
            // row whose item_no matches, so items with the same item_no receive the same prices.
            List<string> lstItemNos = items.Select(p => p.item_no).ToList();
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            List<PriceDTO> priceLst = getItemPriceBase(lstItemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(lstItemNos, stockNo, "2");
            items.ForEach(p =>
            {
                string itemNo = p.item_no;
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == itemNo);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var possale = salePriceLst.FirstOrDefault(c => c.item_no == itemNo);
                if (possale != null)
                    p.sale_price = possale.price;
            });
        }

        /// <summary>
        /// This follows the same rules as the DCDetailDTO overload: the "3" and the "2" price are
        /// each optional.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Batch counterpart of the single-item overload, except that sale_price here does not
            // depend on a "3" row being found.
            List<string> lstItemNos = items.Select(p => p.item_no).ToList();
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            List<PriceDTO> priceLst = getItemPriceBase(lstItemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(lstItemNos, stockNo, "2");
            items.ForEach(p =>
            {
                string itemNo = p.item_no;
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == itemNo);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var possale = salePriceLst.FirstOrDefault(c => c.item_no == itemNo);
                if (possale != null)
                    p.sale_price = possale.price;
            });
        }
        #region 导入
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Keeps items whose sale_flag is not "2" and that either manage stock or are combination
        /// items; status is not checked here, unlike in CheckItemIsValid.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> lstResult =
                    items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))
                         .ToList();
            return lstResult;
        }

        /// <summary>
        /// Checks run in a fixed order: status other than "1" first, then neither item_stock nor
        /// combine_sta being "1", then sale_flag "2". The first failing check sets msg through the
        /// ref parameter and returns false, so an item failing several checks reports only the
        /// first.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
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
        /// real_qty starts at the current stock, or 0 when stock is null, and large_qty is that
        /// stock divided by purchase_spec; for example stock 24 with spec 6 gives 4. Only a null
        /// spec is replaced by 1; a zero spec is used in the division as it is.
        /// </summary>
        protected override DCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            DCItemDTO dto = new DCItemDTO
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
                stock_qty = item.stock_qty,
                real_qty = item.stock_qty.HasValue ? item.stock_qty.Value : 0,
                large_qty = (item.stock_qty.HasValue ? item.stock_qty.Value : 0) / (item.purchase_spec.HasValue ? item.purchase_spec.Value : 1)
            };
            return dto;
        }

        /// <summary>
        /// A new detail line starts with zero quantities, amounts and tax and an empty memo; the
        /// item's stock is carried along for display, and price, sale_price and cost come from the
        /// completed item info.
        /// </summary>
        protected override DCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            DCDetailDTO dto = new DCDetailDTO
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
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                stock_qty = item.stock_qty
            };
            return dto;
        }

        /// <summary>
        /// Only the line amount is refreshed, as price times real_qty with null as zero; the other
        /// flags are ignored. Since CreateDetail maps price to valid_price, this matches what the
        /// before-save hooks compute.
        /// </summary>
        protected override void FreshDeatil(DCDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

        }

        /// <summary>
        /// Same amount rule as FreshDeatil, applied to the item DTO.
        /// </summary>
        protected override void FreshItem(DCItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// Prices and pro-code names are filled on the item before it is converted, so the DTO
        /// copies them. The discount, when not empty, must parse as a decimal or Convert.ToDecimal
        /// throws, and it is written to item.num1 after the DTO has been built.
        /// </summary>
        private DCItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {

            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            DCItemDTO dto = Convert2ItemDTO(item);
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);
            }
            // The amount is refreshed before RefreshItemDTO, so the DTO passed on already has
            // sub_amt equal to price times real_qty.
            FreshItem(dto, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(dto);
            return dto;
        }
        #endregion
    }
}
