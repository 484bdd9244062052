/*
 * Supplies the overrides that a generic master/detail sheet service uses for sheets saved with
 * trans_no "JO". These overrides build master entities for new, update and approve saves, and copy
 * results back into the returned DTOs. Before each save, every detail's sub_amt is recomputed as
 * valid_price times real_qty. The overrides also look up prices and stock for items, filter and
 * validate items, and convert item data into item and detail DTOs. A one-row totals footer is
 * built as well. The protected overrides are hooks into BaseBusinessAppService, which decides when
 * each one runs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO,
           EVMETOR.ESHOP5.Entity.t_im_sheet_master, EVMETOR.ESHOP5.Entity.t_im_sheet_detail>
    {
        private IJOSetting _joSetSrv = new JOSetting();
        /// <summary>
        /// Only CreateNewMaster uses this, to issue a new sheet number.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
        public JOAppService()
            : base(new EVMETOR.ESHOP5.Domain.Stm.Implement.JOValidator())
        {
        }

        /// <summary>
        /// A null price or quantity counts as 0. For example, valid_price 2.5 and real_qty 4 give
        /// sub_amt 10, and a null valid_price gives 0. The amounts are set before the base save
        /// runs, so the base sees the recomputed values.
        /// </summary>
        protected override void BeforeNewSave(EVMETOR.ESHOP5.Entity.t_im_sheet_master master, List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var detail in details)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(EVMETOR.ESHOP5.Entity.t_im_sheet_master master,
            List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail> details, List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail> addedDetails,
            List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail> deletedDetails, List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // A null added or updated list is replaced with an empty one, so the loops below do
            // not throw and the base gets empty lists. deletedDetails is passed through as given,
            // and details must not be null.
            if (addedDetails == null)
            {
                addedDetails = new List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail>();
            }
            // Recomputes valid_price × real_qty for all three lists, so every row saved on update
            // has a current sub_amt.
            foreach (var detail in details)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (var detail in addedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (var detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Returns null for a null dto. The sheet number comes from the sheet-number service with
        /// prefix "JO" and the branchNo argument. That same argument, not dto.branch_no, goes into
        /// branch_flag.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_master CreateNewMaster(JOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var jo = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();
            jo.branch_no = dto.branch_no;
            jo.order_man = dto.order_man;
            jo.memo = dto.memo;
            jo.supcust_no = dto.sup_no;
            // oper_date is set from the server clock, not taken from the DTO.
            jo.oper_date = DateTime.Now;
            jo.oper_id = operId;
            jo.time_stamp = dto.time_stamp;
            jo.sheet_no = _sheetNoSrv.GetSheetNo("JO", branchNo);
            jo.branch_flag = branchNo;
            jo.approve_flag = ApproveFlag.NotApproved;
            jo.order_status = OrderStatus.Not;
            jo.db_no = dto.db_no;
            jo.reason_no = dto.reason_no;
            jo.trans_no = "JO";
            return jo;
        }

        /// <summary>
        /// There is no null check, so a null dto throws here. Unlike CreateNewMaster, branch_flag
        /// is taken from dto.branch_no. oper_id, oper_date and trans_no are not set on this entity.
        /// Any update puts the sheet back to not approved and order status Not.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_master CreateUpdateMaster(JOMasterDTO dto, string operId, string branchNo)
        {
            var master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();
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
        /// Copies the generated sheet_no and the saved time_stamp, amount and print count back into
        /// the DTO, so the caller sees the values assigned during the save.
        /// </summary>
        protected override void DealNewReturnMasterDTO(JOMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_im_sheet_master master,
          string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds a master with only the fields approval needs. The approver is the current operId,
        /// and work_date is the current server time.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_master CreateApproveMaster(JOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();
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
        /// Reflects the approval in the returned DTO. confirm_man is the operator id, and
        /// confirm_manName is the display name passed in.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(JOMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Branch-area filters from the base apply only when queryParams["type"] is "0". Any other
        /// value, or a missing key, gives an empty filter list.
        /// </summary>
        public override List<Expression<Func<EVMETOR.ESHOP5.Entity.t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<EVMETOR.ESHOP5.Entity.t_bd_branch_area, bool>>> areaWhereExps = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_bd_branch_area, bool>>>();
            // The value is read through dynamic ToObject<string>(), so it must expose that generic
            // method, as Json.NET tokens do. A plain string value would fail at runtime binding.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                areaWhereExps.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return areaWhereExps;
        }

        /// <summary>
        /// Ignores master and returns an empty DTO.
        /// </summary>
        protected override JOMasterDTO GetMasterDTO(EVMETOR.ESHOP5.Entity.t_im_sheet_master master)
        {
            return new JOMasterDTO();
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Builds the name from the base's item-details file name, then puts a fixed label in
            // front.
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "报损单" + fileName;
            return fileName;
        }

        /// <summary>
        /// The two prices come from different branches. sale_price is the code "2" price at the
        /// login branch. price is the code "3" price at queryParams["branchNo"], or "" if that key
        /// is missing. In each case the first row returned is used, and a field stays unchanged
        /// when no row comes back.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var salePriceLst = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            var priceLst = getItemPriceBase(new List<string>() { obj.item_no }, branchNo, "3");
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Stock is read at queryParams["branchNo"], not at the login branch, and "" is used
            // when the key is missing.
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must contain "loginBranchNo" as a string. A missing key throws
            // KeyNotFoundException, and any other type throws InvalidCastException.
            string loginBranchNo = (string)queryParams["loginBranchNo"];

            // The base takes the item list first, so the arguments are reordered here.
            return base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        /// <summary>
        /// Always returns exactly one row, labelled as the total. With a null or empty list, that
        /// row has only item_no set.
        /// </summary>
        public override List<JODetailDTO> GetFooterDTO(List<JODetailDTO> details)
        {
            List<JODetailDTO> footers = new List<JODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal intSum = new decimal(0);
                decimal real_qty = new decimal(0);
                decimal sub_amt = new decimal(0);
                decimal sale_total = new decimal(0);
                decimal tax_amt = new decimal(0);
                decimal price = new decimal(0);

                // Null fields count as 0. For example, rows with real_qty 3 and 2 and sub_amt 6
                // and 4 give real_qty 5 and sub_amt 10. sale_price is summed as well, not
                // averaged.
                foreach (var item in details)
                {
                    intSum += item.large_qty.GetValueOrDefault(0);
                    real_qty += item.real_qty.GetValueOrDefault(0);
                    sub_amt += item.sub_amt.GetValueOrDefault(0);
                    sale_total += item.sale_total.GetValueOrDefault(0);
                    tax_amt += item.tax_amt.GetValueOrDefault(0);
                    price += item.sale_price.GetValueOrDefault(0);
                }

                JODetailDTO salePriceDTO = new JODetailDTO
                {
                    item_no = "合计",
                    large_qty = intSum,
                    real_qty = real_qty,
                    sub_amt = sub_amt,
                    sale_total = sale_total,
                    tax_amt = tax_amt,
                    sale_price = price
                };
                footers.Add(salePriceDTO);
            }

            if (footers.Count == 0)
            {
                JODetailDTO footer = new JODetailDTO();
                footer.item_no = "合计";
                footers.Add(footer);
            }

            return footers;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry, scan, item selection and import all share CreateBaseWhereExpr, so none
            // of them gets extra filters from this class.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Both lookups use stockNo, and the queryParams branchNo read above is not used in
            // either.
            var priceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            var salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                // Read only when a code-"3" price exists; without a code-"2" price the sale price
                // stays as it was.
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

        public override void CompletePriceInfo(List<JODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // One lookup is made per price code for the whole list, and rows are then matched to
            // items by item_no. items must not be null.
            var priceLst = this.getItemPriceBase(itemNos, stockNo, "3");
            var salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                var itemNo = p.item_no;
                // price and sale_price each stay unchanged when their lookup returned no row for
                // this item under stockNo.
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var salePrice = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }                   
            }
            );
            
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Adds no conditions and does not read dicQueryParams.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExpr;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items whose sale_flag is not "2" and that have item_stock "1" or combine_sta
            // "1". For example, item_stock "0" with combine_sta "1" is kept. Unlike
            // CheckItemIsValid, status is not checked.
            List<InnerItemInfo> newItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return newItems;
        }

        /// <summary>
        /// Checks run in order, and the first failure sets msg and returns false. For example,
        /// status "1", item_stock "0", combine_sta "1" and sale_flag "2" passes the first two
        /// checks and fails on sale_flag.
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

        #region itemno转化为itemdto
        /// <summary>
        /// spec and tax come from the purchase fields, and cost_price comes from avg_cost. Both
        /// quantities start at 0.
        /// </summary>
        protected override JOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            JOItemDTO jOItemDTO = new JOItemDTO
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
                real_qty=0,
                large_qty=0
            };
            return jOItemDTO;
        }
        #endregion



        #region itemno转化为itemdto
        /// <summary>
        /// Matches Convert2ItemDTO, but also zeroes the amount fields and sets memo to an empty
        /// string, so a new detail row starts with no totals.
        /// </summary>
        protected override JODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            JODetailDTO jODetailDTO = new JODetailDTO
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

            return jODetailDTO;
        }
        #endregion

        /// <summary>
        /// Only sub_amt is refreshed, and all three flags and decFreshAmt are ignored. Unlike the
        /// save hooks, this uses price rather than valid_price. For example, price 3 and real_qty 2
        /// give 6.
        /// </summary>
        protected override void FreshDeatil(JODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        /// <summary>
        /// Same rule as FreshDeatil, applied to item DTOs: price × real_qty, with nulls counted as
        /// 0.
        /// </summary>
        protected override void FreshItem(JOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        #region 获取商品的信息
        /// <summary>
        /// Prices and property-code names are filled in on item before conversion, so the DTO picks
        /// them up. The itemDTO argument is overwritten.
        /// </summary>
        private JOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, JOItemDTO itemDTO,
            string discount, bool bFreshItem, bool bFreshWgt,
            decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);

            CompleteProCodeName(item);
            itemDTO = Convert2ItemDTO(item);//转化为itemDTO
            if (!string.IsNullOrEmpty(discount))
            {
                // A non-numeric discount string makes Convert.ToDecimal throw.
                item.num1 = Convert.ToDecimal(discount);
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }
        #endregion
    }
}
