/*
 * Specializes the generic purchase-sheet service for sheets whose transaction code is "RO", using
 * t_pm_sheet_master and t_pm_sheet_detail as the stored entities. The overridden Create… methods
 * turn the DTOs into entities for new, updated and approved sheets. The matching
 * Deal…ReturnMasterDTO methods then copy numbers, stamps and operator data from those entities
 * back onto the DTO that goes to the caller. Other overrides fill item prices from several price
 * sources, reject items that may not be purchased, work out the operator's data scope, sort item
 * lists and build a Bluetooth receipt. The settings properties and the sheet-number, grant and
 * cache services are held in fields that every call on an instance shares.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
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
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Source of the purchase settings that each settings property below reads on every access;
        /// nothing is cached in this class.
        /// </summary>
        private IPOSetting _poSetSrv;

        /// <summary>
        /// Issues the sheet number for new sheets, asked with the "RO" code and the login branch in
        /// CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Supplies the operator's data rights that CheckDataGrant turns into a scope type and a
        /// quoted list.
        /// </summary>
        private IOperGrantService _grantSrv;

        private ICache _cache;

        private bool isJiaMengPurchase = false;

        /// <summary>
        /// The validator goes to the base class, and the services are created directly, so each
        /// instance of this service owns its own helpers.
        /// </summary>
        public ROAppService()
            : base(new ROValidator())
        {
            this._poSetSrv = new POSetting();
            this._sheetNoSrv = new SheetNoService();
            this._grantSrv = new OperGrantService();
            this._cache = new Cache();
        }

        /// <summary>
        /// Casts the base class's SheetValidator, so it works only while the validator passed to
        /// the base constructor implements IROValidator; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        protected virtual IROValidator Validator
        {
            get
            {
                return (IROValidator)this.SheetValidator;
            }
        }

        /// <summary>
        /// Builds the entity for a brand-new sheet. A null DTO yields null rather than an entity,
        /// so the caller must handle that case.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var model = new t_pm_sheet_master();
            model.branch_no = dto.branch_no;
            model.order_man = dto.order_man;
            model.memo = dto.memo;
            model.supcust_no = dto.sup_no;
            model.pay_date = dto.pay_date;
            // The operation date comes from the server clock, not from the DTO.
            model.oper_date = new DateTime?(DateTime.Now);
            model.oper_id = operId;
            model.time_stamp = dto.time_stamp;
            model.voucher_no = dto.voucher_no;
            model.sale_way = dto.sale_way;
            // A fresh sheet number is requested with the login branch (branchNo), while branch_no
            // above comes from the DTO. The two branches can differ, and branch_flag keeps the
            // login branch.
            model.sheet_no = _sheetNoSrv.GetSheetNo("RO", branchNo);
            model.branch_flag = branchNo;
            // New sheets always start unapproved, with order status Not, db_no "+", transaction
            // code "RO" and audit_status "0"; approval is set only later in CreateApproveMaster.
            model.approve_flag = EVMETOR.ESHOP5.Domain.Core.ApproveFlag.NotApproved;
            model.order_status = EVMETOR.ESHOP5.Domain.Core.OrderStatus.Not;
            model.db_no = "+";
            model.trans_no = "RO";
            model.audit_status = "0";
            return model;
        }

        /// <summary>
        /// Builds a fresh entity holding only the fields an edit may change, keyed by the DTO's
        /// sheet_no. Fields not set here keep their default values on the new object; what the save
        /// does with them is left to the base class. Unlike CreateNewMaster there is no null check,
        /// so a null DTO throws here.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            var model = new t_pm_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.trans_no = "RO";
            model.branch_no = dto.branch_no;
            model.voucher_no = dto.voucher_no;
            model.sale_way = dto.sale_way;
            model.memo = dto.memo;
            model.supcust_no = dto.sup_no;
            model.pay_date = dto.pay_date;
            model.order_man = dto.order_man;
            // The time stamp is carried over from the DTO unchanged, so the entity carries the
            // version the client last loaded.
            model.time_stamp = dto.time_stamp;
            model.modified_id = operId;
            model.modified_date = new DateTime?(DateTime.Now);
            // Any edit puts the sheet back to NotApproved.
            model.approve_flag = EVMETOR.ESHOP5.Domain.Core.ApproveFlag.NotApproved;

            return model;
        }

        /// <summary>
        /// Runs after a new sheet is saved and copies values the server set (sheet number, time
        /// stamp, amount, print count) onto the DTO that goes back to the caller. The operator name
        /// comes from the parameter because the entity stores only the id.
        /// </summary>
        protected override void DealNewReturnMasterDTO(ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Update counterpart of DealNewReturnMasterDTO: it returns the modifier id and date set in
        /// CreateUpdateMaster and the refreshed time stamp.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one detail DTO to a row of the given sheet. The item number is trimmed, so
        /// dto.item_no must not be null. The DTO's price is stored as valid_price, and order_qty
        /// and come_num always start at 0.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, RODetailDTO dto)
        {
            var model = new t_pm_sheet_detail();
            model.flow_id = dto.flow_id;
            model.row_id = dto.row_id;

            model.item_no = dto.item_no.Trim();
            model.memo = dto.memo;
            model.real_qty = dto.real_qty;

            model.sale_price = dto.sale_price;
            model.sheet_no = sheetNo;
            model.sub_amt = dto.sub_amt;
            model.tax = dto.tax;
            model.valid_price = dto.price;
            model.order_qty = new decimal?(0M);
            model.come_num = new decimal?(0M);
            model.package_ratio = dto.package_ratio;
            return model;
        }

        /// <summary>
        /// Builds the entity for approving a sheet. The approver is the current operator and the
        /// approval time is the server clock. A null DTO yields null, as in CreateNewMaster.
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var model = new t_pm_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.voucher_no = dto.voucher_no;
            model.supcust_no = dto.sup_no;
            model.pay_date = dto.pay_date;
            model.order_man = dto.order_man;
            model.time_stamp = dto.time_stamp;
            model.confirm_man = operId;
            model.work_date = new DateTime?(DateTime.Now);
            model.approve_flag = ApproveFlag.Approved;
            return model;
        }

        /// <summary>
        /// Marks the returned DTO approved and copies the approval time and time stamp from the
        /// approved entity. The approver name comes from the parameter.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Returns a new empty DTO; no field of the given master is copied onto it here.
        /// </summary>
        protected override ROMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new ROMasterDTO();
        }

        /// <summary>
        /// Puts a fixed literal in front of the file name built by the base class, so the export
        /// name always starts with that text.
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemBarcodeExportFileName(sheetNo);
            fileName = "采购退货" + fileName;
            return fileName;
        }

        /// <summary>
        /// Always returns a list of exactly one row labelled with the fixed total literal in
        /// item_no. If the details are null or empty, that row has only the label and its numeric
        /// fields are left unset. Otherwise each of six columns is summed over all details, and a
        /// null value counts as 0. For example, real_qty values 3, null and 2.5 give 5.5.
        /// </summary>
        public override List<RODetailDTO> GetFooterDTO(List<RODetailDTO> details)
        {
            List<RODetailDTO> list = new List<RODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal totalLargeQty = 0M;
                decimal totalRealQty = 0M;
                decimal totalSendQty = 0M;
                decimal totalSubAmt = 0M;
                decimal totalSaleTotal = 0M;
                decimal totalTaxAmt = 0M;
                foreach (RODetailDTO current in details)
                {
                    // The `?? 0M` turns a null quantity into 0 before it is added, so one empty
                    // cell cannot null the whole total.
                    totalLargeQty += Convert.ToDecimal(current.large_qty ?? 0M);
                    totalRealQty += Convert.ToDecimal(current.real_qty ?? 0M);
                    totalSendQty += Convert.ToDecimal(current.send_qty ?? 0M);
                    totalSubAmt += Convert.ToDecimal(current.sub_amt ?? 0M);
                    totalSaleTotal += Convert.ToDecimal(current.sale_total ?? 0M);
                    totalTaxAmt += Convert.ToDecimal(current.tax_amt ?? 0M);
                }
                list.Add(new RODetailDTO
                {
                    item_no = "合计",
                    large_qty = new decimal?(totalLargeQty),
                    real_qty = new decimal?(totalRealQty),
                    send_qty = new decimal?(totalSendQty),
                    sub_amt = new decimal?(totalSubAmt),
                    sale_total = new decimal?(totalSaleTotal),
                    tax_amt = new decimal?(totalTaxAmt)
                });
            }
            // Reached with an empty list only when details is null or has no rows, so the caller
            // still gets one row to bind as the footer.
            if (list.Count == 0)
            {
                RODetailDTO item = new RODetailDTO
                {
                    item_no = "合计"
                };
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Item entry, scan, item picking and import all use the same base filter, so a change to
        /// CreateBaseWhereExpr changes all four lookups together.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills the price fields of one item picked for a return. It returns without doing
        /// anything if the item, its number or the operator id is missing. The supplier comes from
        /// the "supplyNo" query key, or an empty string if the key is absent. The four price lists
        /// are read for this single item number.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            List<string> itemNos = new List<string>
            {
                item.item_no
            };
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString((dynamic)queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            // Precondition for the lookups below: when a returned list is not empty, it must
            // contain an entry for this item_no, because First throws InvalidOperationException if
            // no entry matches.
            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNos);
            // If the after-PF lookup throws, the error is dropped and pfPriceLst stays the empty
            // list created above, so the item keeps the base valid price.
            try
            {
                pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }
            // The "2" is passed to getItemPriceBase as the price kind used for the sale price.
            salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNos, stockNo);
            bool hasPrice = priceLst != null && priceLst.Count > 0;
            if (hasPrice)
            {
                // The base valid price is set first so that the after-PF price below, when it is
                // not null, can replace it. If pfPriceLst has no value, the base price stays.
                item.price = new decimal?(priceLst.First((PriceDTO s) => s.item_no == item.item_no).price);
            }
            bool hasPfPrice = pfPriceLst != null && pfPriceLst.Count > 0;
            if (hasPfPrice)
            {
                decimal? price = pfPriceLst.First((PriceDTON s) => s.item_no == item.item_no).price;
                bool hasValue = price != null;
                if (hasValue)
                {
                    // For a single item the after-PF price replaces price itself. The list
                    // overloads instead put it in a separate pf_price field.
                    item.price = price;
                }
            }
            bool hasSalePrice = salePriceLst != null && salePriceLst.Count > 0;
            if (hasSalePrice)
            {
                item.sale_price = new decimal?(salePriceLst.First((PriceDTO s) => s.item_no == item.item_no).price);
            }
            bool hasCostPrice = costPriceList != null && costPriceList.Count > 0;
            if (hasCostPrice)
            {
                // For a single item the average cost goes to avg_cost, and Convert2TDetailDTO
                // later copies it into the detail's cost_price.
                item.avg_cost = new decimal?(costPriceList.First((PriceDTO s) => s.item_no == item.item_no).price);
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// List form of CompletePriceInfo for detail rows. It uses one lookup per price source for
        /// all rows and then matches each row by item_no. It returns early on a null or empty list
        /// or a missing operator id. Here the after-PF price fills pf_price and leaves price as the
        /// base valid price.
        /// </summary>
        public override void CompletePriceInfo(List<RODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            // Item numbers are collected as they are, so duplicate rows send duplicate numbers,
            // and both rows get the same first matching price.
            List<string> itemNos = (from p in items
                                    select p.item_no).ToList<string>();
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString((dynamic)queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNos);
            // A failure of the after-PF lookup is dropped, so rows just keep pf_price unchanged.
            try
            {
                pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }
            salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNos, stockNo);
            // Each non-empty list must contain every row's item_no, otherwise First throws inside
            // the loop and rows later in the list are left unfilled.
            items.ForEach(delegate (RODetailDTO p)
            {
                bool hasPrice = priceLst != null && priceLst.Count > 0;
                if (hasPrice)
                {
                    p.price = new decimal?(priceLst.First((PriceDTO s) => s.item_no == p.item_no).price);
                }
                bool hasSalePrice = salePriceLst != null && salePriceLst.Count > 0;
                if (hasSalePrice)
                {
                    p.sale_price = new decimal?(salePriceLst.First((PriceDTO s) => s.item_no == p.item_no).price);
                }
                bool hasCostPrice = costPriceList != null && costPriceList.Count > 0;
                if (hasCostPrice)
                {
                    p.cost_price = new decimal?(costPriceList.First((PriceDTO s) => s.item_no == p.item_no).price);
                }
                bool hasPfPrice = pfPriceLst != null && pfPriceLst.Count > 0;
                if (hasPfPrice)
                {
                    decimal? price = pfPriceLst.First((PriceDTON s) => s.item_no == p.item_no).price;
                    bool hasValue = price != null;
                    if (hasValue)
                    {
                        p.pf_price = price;
                    }
                }
            });
        }

        /// <summary>
        /// Same price filling as the RODetailDTO overload, applied to InnerItemInfo rows: price,
        /// sale_price and cost_price come from their lists, and pf_price is set only when the
        /// after-PF price is not null.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            List<string> itemNos = (from p in items
                                    select p.item_no).ToList<string>();
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString((dynamic)queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNos);
            // A failure of the after-PF lookup leaves pfPriceLst empty, so pf_price is not touched
            // for any row.
            try
            {
                pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }
            salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNos, stockNo);
            // Every non-empty price list must hold an entry for each row's item_no, since First
            // throws when none matches.
            items.ForEach(delegate (InnerItemInfo p)
            {
                bool hasPrice = priceLst != null && priceLst.Count > 0;
                if (hasPrice)
                {
                    p.price = new decimal?(priceLst.First((PriceDTO s) => s.item_no == p.item_no).price);
                }
                bool hasSalePrice = salePriceLst != null && salePriceLst.Count > 0;
                if (hasSalePrice)
                {
                    p.sale_price = new decimal?(salePriceLst.First((PriceDTO s) => s.item_no == p.item_no).price);
                }
                bool hasCostPrice = costPriceList != null && costPriceList.Count > 0;
                if (hasCostPrice)
                {
                    p.cost_price = new decimal?(costPriceList.First((PriceDTO s) => s.item_no == p.item_no).price);
                }
                bool hasPfPrice = pfPriceLst != null && pfPriceLst.Count > 0;
                if (hasPfPrice)
                {
                    decimal? price = pfPriceLst.First((PriceDTON s) => s.item_no == p.item_no).price;
                    bool hasValue = price != null;
                    if (hasValue)
                    {
                        p.pf_price = price;
                    }
                }
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Returns false when the operator has no data rights at all. Otherwise it returns true and
        /// sets the scope through the out parameters. If any right is of type ALL, the scope stays
        /// ALL with empty grantData.
        /// </summary>
        protected override bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.ALL;
            grantData = string.Empty;
            List<DataRight> dataRights = this._grantSrv.GetDataRights(operId);
            bool noRights = !dataRights.Any<DataRight>();
            bool result;
            if (noRights)
            {
                result = false;
            }
            else
            {
                // Without an ALL right, each BRANCH or CENTER right with a non-empty typeList
                // overwrites type and grantData, so the last such right in the list wins. Rights
                // of other types, or with an empty typeList, leave ALL and an empty string in
                // place.
                bool noAllRight = !dataRights.Any((DataRight e) => e.dataRightType == DataRightType.ALL);
                if (noAllRight)
                {
                    foreach (DataRight dataRight in dataRights)
                    {
                        bool isBranchRight = dataRight.dataRightType == DataRightType.BRANCH && dataRight.typeList.Count > 0;
                        if (isBranchRight)
                        {
                            type = DataRightType.BRANCH;
                            // Each code is wrapped in single quotes and the codes are joined with
                            // commas. For example, typeList ["01","02"] gives grantData
                            // "'01','02'".
                            List<string> branchList = (from e in dataRight.typeList
                                                       select string.Format("'{0}'", e)).ToList<string>();
                            grantData = string.Join(",", branchList);
                        }
                        bool isCenterRight = dataRight.dataRightType == DataRightType.CENTER && dataRight.typeList.Count > 0;
                        if (isCenterRight)
                        {
                            type = DataRightType.CENTER;
                            List<string> centerList = (from e in dataRight.typeList
                                                       select string.Format("'{0}'", e)).ToList<string>();
                            grantData = string.Join(",", centerList);
                        }
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Requires a non-empty distItems, because the first entry serves as the template for the
        /// whole group. When custom properties are on, they are filled on that first item and
        /// copied to every entry. Any failure is appended to msg and the conversion still goes
        /// ahead.
        /// </summary>
        private void getItemsEx(ref List<ROItemDTO> itemDTO, ref string msg, bool isProCodeOpen, List<DistinctInnerItemInfo> distItems)
        {
            DistinctInnerItemInfo item = distItems.First<DistinctInnerItemInfo>();
            if (isProCodeOpen)
            {
                try
                {
                    base.CompleteProCodeName(item);
                    distItems.ForEach(delegate (DistinctInnerItemInfo p)
                    {
                        p.pro_code1 = item.pro_code1;
                        p.pro_code2 = item.pro_code2;
                        p.pro_code3 = item.pro_code3;
                        p.pro_code4 = item.pro_code4;
                        p.pro_code5 = item.pro_code5;
                        p.pro_code6 = item.pro_code6;
                    });
                }
                catch (Exception ex)
                {
                    // Keeps the earlier message and appends a fixed label and the exception text
                    // after a semicolon. For example, msg "a" with error "x" becomes
                    // "a;<label>:x".
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            // After conversion, package ratio, brand name and class name are taken from the first
            // item for every resulting DTO, so the group shares them.
            itemDTO = this.Convert2ItemDTO2New(distItems);
            itemDTO.ForEach(delegate (ROItemDTO e)
            {
                e.package_ratio = item.package_ratio;
                e.item_brandname = item.item_brandname;
                e.item_clsname = item.item_clsname;
            });
        }

        /// <summary>
        /// Loads one page of details of the voucher given by voucherNo, reprices them for the
        /// supplier and branch, and returns them. The total row count comes back through total. A
        /// null page index or size is allowed and passed on unchanged; a negative index or a size
        /// of 0 or less throws.
        /// </summary>
        public List<RODetailDTO> ImportVoucherDIOrderDetails(string voucherNo, string supplyNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (pageIndex != null && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<RODetailDTO> result = new List<RODetailDTO>();
            // Only the first four characters of the branch number are used for repricing. A null
            // branchNo, or one shorter than four characters, throws here.
            branchNo = branchNo.Substring(0, 4);
            IQueryable<t_im_sheet_detail> innerDetails = this.GetDIInnerDetails(voucherNo, pageIndex, pageSize, out total);
            // The inner details are converted to DTOs first and then repriced by ChangeDIPrice for
            // the supplier and the shortened branch. A null or empty result leaves the returned
            // list empty, never null.
            List<RODetailDTO> details = this.ChangeDIPrice(this.ConvertVoucher2DIDetailDTO(innerDetails), supplyNo, branchNo);
            if (details != null && details.Count > 0)
            {
                result.AddRange(details);
            }
            return result;
        }

        /// <summary>
        /// This property and those below pass a purchase setting straight through from _poSetSrv,
        /// so each read asks the settings service again.
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return this._poSetSrv.PayValidDay();
            }
        }

        public bool UseMainSupply
        {
            get
            {
                return this._poSetSrv.UseMainSupply();
            }
        }

        public bool PromptInPriceLargerCost
        {
            get
            {
                return this._poSetSrv.PromptInPriceLargerCost();
            }
        }

        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return this._poSetSrv.PromptInPriceLargerInfoIn();
            }
        }

        public bool MustOrder
        {
            get
            {
                return this._poSetSrv.MustOrder();
            }
        }

        public bool PromptPayAfterApprove
        {
            get
            {
                return this._poSetSrv.PromptPayAfterApprove();
            }
        }

        public bool BranchInOutByCenter
        {
            get
            {
                return this._poSetSrv.BranchInOutByCenter();
            }
        }

        public string PosPrintLeftPad
        {
            get
            {
                return _poSetSrv.PosPrintLeftPad();
            }
        }


        public bool ReturnBySheet
        {
            get
            {
                return this._poSetSrv.ReturnBySheet();
            }
        }

        public bool ReturnBySheetOnlyOne
        {
            get
            {
                return this._poSetSrv.ReturnBySheetOnlyOne();
            }
        }

        public bool PromptReturnPriceLowerCost
        {
            get
            {
                return this._poSetSrv.PromptReturnPriceLowerCost();
            }
        }

        public bool IgnoreItemBatch
        {
            get
            {
                return this._poSetSrv.IgnoreItemBatch();
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first one that fails sets msg and returns false, so
        /// an item failing several checks gets only the first message. For example, status "1" with
        /// item_stock "0" reports the stock and bundle message even if sale_flag is "2".
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            // The stock rule and the bundle flag share one message: either item_stock not "1" or
            // combine_sta "1" rejects the item here.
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
            if (string.Equals(item.combine_sta, "1"))
            {
                msg = string.Format("商品【{0}】为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The stock shown is for the branch in the "branchNo" query key, or an empty string when
        /// that key is absent, not for loginBranchNo.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString((dynamic)queryParams["branchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Builds a receipt for a Bluetooth printer as printer byte sequences from the helper, then
        /// decodes the whole buffer as UTF-8 into the returned string. The master passed in is
        /// changed in place when the supplier is hidden.
        /// </summary>
        public override string CreateBluetoothPrintContent(ROMasterDTO master, List<RODetailDTO> details)
        {
            CommonAppService commonAppService = new CommonAppService();
            // Visibility is checked for the first four characters of the sheet's branch_no, so
            // that value must be non-null and at least four characters long. When the supplier is
            // hidden, its name is replaced by asterisks before it is printed.
            bool supVisible = commonAppService.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!supVisible)
            {
                master.sup_name = "****";
            }
            List<byte> list = new List<byte>();
            BluetoothPrintHelper bluetoothPrintHelper = new BluetoothPrintHelper();
            list.AddRange(bluetoothPrintHelper.GetText("采购退货单\n"));
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(bluetoothPrintHelper.DashLine);
            stringBuilder.Append("No:" + master.sheet_no + "\n");
            stringBuilder.Append("订单号:" + ((master.voucher_no == null) ? "" : master.voucher_no) + "\n");
            stringBuilder.Append("供应商:" + master.sup_name + "\n");
            stringBuilder.Append("收货仓库:" + master.branch_name + "\n");
            // An unapproved sheet prints an empty approval time, not a default date.
            stringBuilder.Append("审核时间:" + ((!master.work_date.HasValue) ? "" : master.work_date.ToString()) + "\n");
            stringBuilder.Append("审核人:" + master.confirm_manName + "\n");
            stringBuilder.Append("制单人:" + master.oper_name + "\n");
            stringBuilder.Append(bluetoothPrintHelper.DashLine);
            list.AddRange(bluetoothPrintHelper.GetText(stringBuilder.ToString()));
            decimal totalQty = 0M;
            decimal totalAmt = 0M;
            list.AddRange(bluetoothPrintHelper.GetTwoColumn("款号/品名", "数量\n"));
            // Each detail prints two lines: item number and name, then the quantity to two
            // decimals. Convert.ToDecimal turns a null real_qty or sub_amt into 0.
            foreach (RODetailDTO current in details)
            {
                list.AddRange(bluetoothPrintHelper.GetText(current.item_no + "/" + current.item_name + "\n"));
                list.AddRange(bluetoothPrintHelper.GetTwoColumn("", Convert.ToDecimal(current.real_qty).ToString("0.00") + "\n"));
                // Each line is rounded to two places before it is added, using Math.Round's
                // default midpoint-to-even rule. For example, line values 2.345 and 1.015 become
                // 2.34 and 1.02, giving 3.36.
                totalQty += Math.Round(Convert.ToDecimal(current.real_qty), 2);
                totalAmt += Math.Round(Convert.ToDecimal(current.sub_amt), 2);
            }
            list.AddRange(bluetoothPrintHelper.GetText(bluetoothPrintHelper.DashLine));
            list.AddRange(bluetoothPrintHelper.GetTwoColumn("合计:", totalQty.ToString() + "\n"));
            list.AddRange(bluetoothPrintHelper.GetTwoColumn("金额合计:", totalAmt.ToString() + "\n"));
            list.AddRange(bluetoothPrintHelper.GetText("备注:" + master.memo + "\n"));
            list.AddRange(bluetoothPrintHelper.GetText("取货人签名:\n\n\n\n"));
            list.AddRange(bluetoothPrintHelper.GetText("收货人签名:\n\n\n\n"));
            string content = Encoding.UTF8.GetString(list.ToArray());
            return content;
        }

        /// <summary>
        /// Makes a blank detail row for a picked item. Quantities and amounts start at 0 and prices
        /// come from the item, so CompletePriceInfo should run on the item first. The cost price
        /// comes from avg_cost, which the single-item CompletePriceInfo fills.
        /// </summary>
        protected override RODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            RODetailDTO result = new RODetailDTO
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
                large_qty = new decimal?(0M),
                real_qty = new decimal?(0M),
                send_qty = new decimal?(0M),
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = new decimal?(0M),
                sale_total = new decimal?(0M),
                tax_amt = new decimal?(0M),
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };
            return result;
        }

        /// <summary>
        /// Same as the single-argument overload, plus barcode, color, size, fabric, lining and
        /// picture fields. All of them are read from the item itself.
        /// </summary>
        protected override RODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string item_barcode)
        {
            RODetailDTO result = new RODetailDTO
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
                large_qty = new decimal?(0M),
                real_qty = new decimal?(0M),
                send_qty = new decimal?(0M),
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = new decimal?(0M),
                sale_total = new decimal?(0M),
                tax_amt = new decimal?(0M),
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,

                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };
            return result;
        }

        /// <summary>
        /// Copies only item, price, quantity, amount and memo from the edited row onto the stored
        /// row and returns the stored row. Every other column of the stored row keeps its value.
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

        /// <summary>
        /// Without a "sort" key, items are sorted by item_no ascending. With one, a null value
        /// falls back to item_no, and a name outside the listed cases also sorts by item_no. The
        /// direction is ascending only when "order" is exactly "asc"; a missing, null or other
        /// value sorts descending.
        /// </summary>
        protected override List<ROItemDTO> SortList(List<ROItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            bool hasSort = dicQueryParams.ContainsKey("sort");
            if (hasSort)
            {
                string sortField = dicQueryParams["sort"] != null ? Convert.ToString((dynamic)dicQueryParams["sort"]) : "item_no";
                Func<ROItemDTO, object> func = null;
                // The order value is read through a dynamic ToObject<string>() call, so at runtime
                // it must be an object that provides that method.
                object order = (dicQueryParams.ContainsKey("order") && dicQueryParams["order"] != null) ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "";
                bool isAsc = Convert.ToString(order) == "asc";
                if (!string.IsNullOrEmpty(sortField))
                {
                    switch (sortField)
                    {
                        case "item_subno":
                            func = ((ROItemDTO e) => e.item_subno);
                            break;
                        case "item_name":
                            func = ((ROItemDTO e) => e.item_name);
                            break;
                        case "unit_no":
                            func = ((ROItemDTO e) => e.unit_no);
                            break;
                        case "item_size":
                            func = ((ROItemDTO e) => e.item_size);
                            break;
                        case "item_rem":
                            func = ((ROItemDTO e) => e.item_rem);
                            break;
                        case "price":
                            func = ((ROItemDTO e) => e.price);
                            break;
                        case "sale_price":
                            func = ((ROItemDTO e) => e.sale_price);
                            break;
                        case "stock_qty":
                            func = ((ROItemDTO e) => e.stock_qty);
                            break;
                        default:
                            func = ((ROItemDTO e) => e.item_no);
                            break;
                    }
                }
                // Keys are boxed as object, so sorting uses the default comparer on the property's
                // own type. For example, sort "price" with order "desc" lists the highest price
                // first.
                items = (isAsc ? items.OrderBy(func).ToList<ROItemDTO>() : items.OrderByDescending(func).ToList<ROItemDTO>());
            }
            else
            {
                items = items.OrderBy(e => e.item_no).ToList<ROItemDTO>();
            }
            return items;
        }

        /// <summary>
        /// Copies each item into a new ROItemDTO with the listed fields, so changes to the result
        /// do not touch the input objects. The spec field is filled from purchase_spec.
        /// </summary>
        private List<ROItemDTO> Convert2ItemDTO_New(List<ROItemDTO> items)
        {
            List<ROItemDTO> result = (from item in items
                                      select new ROItemDTO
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
                                          item_brandname = item.item_brandname,
                                          item_clsname = item.item_clsname,
                                          unit_no = item.unit_no,
                                          valid_days = item.valid_days,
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
                                          package_ratio = item.package_ratio,
                                          product_area = item.product_area,
                                          item_barcode = item.item_barcode,
                                          color_id = item.color_id,
                                          color_name = item.color_name,
                                          size_id = item.size_id,
                                          size_name = item.size_name,
                                          item_picture = item.item_picture,
                                          fabric_no = item.fabric_no,
                                          lining_no = item.lining_no,
                                          combine_sta = item.combine_sta,
                                          fabric_name = item.fabric_name,
                                          lining_name = item.lining_name,
                                          sort_no = item.sort_no
                                      }).ToList<ROItemDTO>();
            return result;
        }

    }
}
