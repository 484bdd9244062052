/*
 * Maps "TC" sheets between DTOs and the t_im_sheet_master/t_im_sheet_detail entities, as overrides
 * of BaseBusinessAppService. The new, update and approve paths each build their own master entity,
 * and the Deal*ReturnMasterDTO methods copy entity values back into the DTO sent to the caller.
 * Scanned, entered, selected and imported items share the base filter expressions. Their prices
 * come from GetSchemePrice and getItemPriceBase, then flow through the Convert2* methods into item
 * and detail DTOs. The class also builds a totals footer row, filters items for validity, and
 * exposes flags read from the DOSetting service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TCAppService : BaseBusinessAppService<TCMasterDTO, TCDetailDTO,TCOrderDTO, TCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// Hands a TCValidator to the base class; the Validator property below reads it back
        /// through base.SheetValidator.
        /// </summary>
        public TCAppService()
            : base(new TCValidator())
        {
            // The three flag properties in the settings region read from this DOSetting instance.
            _doSetSrv = new DOSetting();
            
            // CreateNewMaster draws each new sheet number from this service.
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// The cast succeeds only if the object held in base.SheetValidator implements
        /// ITCValidator; otherwise reading this property throws InvalidCastException.
        /// </summary>
        protected virtual ITCValidator Validator
        {
            get
            {
                return (ITCValidator)base.SheetValidator;
            }
        }

        /// <summary>
        /// A null dto yields null rather than an exception. The sheet number and branch_flag come
        /// from the branchNo parameter, not from dto.branch_no, so a sheet saved for another branch
        /// is still numbered under the caller's branch.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // The supplier/customer column supcust_no is filled from dto.sup_no. oper_date is the
            // server's local time at creation. Every new sheet starts not approved, with order
            // status Not, db_no "-" and trans_no "TC".
            t_im_sheet_master newMaster = new t_im_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no,
                oper_date = DateTime.Now,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                sheet_no = _sheetNoSrv.GetSheetNo("TC", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "TC"
            };                  
            return newMaster;
        }

        /// <summary>
        /// Unlike CreateNewMaster, no sheet number is drawn and no operator or date is set;
        /// sheet_no and time_stamp come from the DTO. Any update puts the sheet back to not
        /// approved and order status Not.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TCMasterDTO dto, string operId, string branchNo)
        {           
            t_im_sheet_master master = new t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not
            };
            return master;
        }

        /// <summary>
        /// Copies the entity's sheet number, time stamp, sheet amount and print count into the
        /// returned DTO, so the caller sees the number drawn in CreateNewMaster, together with the
        /// operator passed in.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update only the modifier name and the entity's time stamp are refreshed in the
        /// DTO; the other fields keep what the caller sent.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_im_sheet_detail CreateDetail(string sheetNo, TCDetailDTO dto)
        {
            // order_qty is always stored as 0. valid_price takes dto.price, which holds the scheme
            // price set by the CompletePriceInfo overloads and Convert2TDetailDTO, while
            // sale_price holds the retail price.
            t_im_sheet_detail newDetail = new t_im_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                order_qty = 0,
                sheet_no = sheetNo,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price,
            };
            return newDetail;
        }

        /// <summary>
        /// A null dto yields null. Approval records the caller as confirm_man and the current local
        /// time as work_date, and sets approve_flag to Approved; memo and order_status are not set
        /// here.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master master = new t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
            };
            return master;
        }

        /// <summary>
        /// 生成快速入仓单
        /// </summary>
        /// <param name="master"></param>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            //生成快速入仓单
            t_im_sheet_master diMaster = new t_im_sheet_master() { voucher_no = master.sheet_no };

            // The returned master carries only voucher_no, set to the source sheet's number, which
            // links it back to that sheet.
            return diMaster;
        }

        protected override TCMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            TCMasterDTO returnValue = new TCMasterDTO();
            return returnValue;
        }

        /// <summary>
        /// Missing "branchNo" or "dBranchNo" keys become empty strings. The scheme price is looked
        /// up for the item with the login branch, and the retail price through getItemPriceBase
        /// with the login branch and the literal "2".
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo=queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            List<PriceDTO> priceByScheme = GetSchemePrice(new List<string>() { obj.item_no }, branchNo, dBranchNo, loginBranchNo);
            List<PriceDTO> retailPrice=getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Only the first returned entry is used; an empty list leaves obj.price unchanged, and
            // the same holds for sale_price below.
            if (priceByScheme.Any())
            {
                obj.price = priceByScheme.First().price;
            }
            
            if (retailPrice.Any()) {
                obj.sale_price = retailPrice.First().price; ;
            }
        }

        /// <summary>
        /// Produces a single totals row whose item_no is the label "合计". Null quantities and
        /// amounts count as 0. For example, rows with real_qty 3 and null and sub_amt 10.5 and 4
        /// give real_qty 3 and sub_amt 14.5.
        /// </summary>
        public override List<TCDetailDTO> GetFooterDTO(List<TCDetailDTO> details)
        {
            List<TCDetailDTO> lstFoot = new List<TCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal subAmt = 0;
                decimal sale_total = 0;
                decimal taxAmt = 0;

                foreach (TCDetailDTO info in details)
                {
                    largeQty += info.large_qty.GetValueOrDefault(0);
                    realQty += info.real_qty.GetValueOrDefault(0); ;
                    subAmt += info.sub_amt.GetValueOrDefault(0);
                    sale_total += info.sale_total.GetValueOrDefault(0);
                    taxAmt += info.tax_amt.GetValueOrDefault(0); ;
                }

                lstFoot.Add(
                        new TCDetailDTO()
                        {
                            item_no = "合计",
                            large_qty = largeQty,
                            real_qty = realQty,
                            sub_amt = subAmt,
                            sale_total = sale_total,
                            tax_amt = taxAmt
                        }
                    );
            }

            // The list is empty here only when details was null or empty; the result then still
            // has one row, holding just the label and no totals.
            if (lstFoot.Count == 0)
            {
                lstFoot.Add(new TCDetailDTO() { item_no = "合计" });
            }

            return lstFoot;
        }

        #region 扫描枪扫描

        /// <summary>
        /// Items entered by code use the same filters as scanning, selection and import, because
        /// all four builders return CreateBaseWhereExpr unchanged.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams) {

            List<Expression<Func<InnerItemInfo, bool>>> lstExpr = CreateBaseWhereExpr(dicQueryParams);

            return lstExpr;
        }

        /// <summary>
        /// Fills one item's scheme_price and sale_price, and Convert2ItemDTO and Convert2TDetailDTO
        /// later copy them. The retail price is looked up with stockNo rather than the login
        /// branch, and a lookup that returns nothing leaves that field as it was.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            List<PriceDTO> priceByScheme = GetSchemePrice(new List<string>() { item.item_no }, dBranchNo, branchNo,curBranchNo);
            List<PriceDTO> retailPrice=getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceByScheme.Any())
            {
                item.scheme_price = priceByScheme.First().price;
            }
            if (retailPrice.Any())
            {
                item.sale_price = retailPrice.First().price; 
            }
        }
        #endregion

        #region 采购扫描相关

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lstExpr = CreateBaseWhereExpr(dicQueryParams);
            return lstExpr;
        }

        #endregion

        #region 选择商品
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lstExpr = CreateBaseWhereExpr(dicQueryParams);
            return lstExpr;
        }
        #endregion

        #region 导入excel相关

        /// <summary>
        /// 完成价格信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="queryParams">
        /// 传入参数
        /// </param>
        public override void CompletePriceInfo(List<TCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, 
            string curOperId, string curBranchNo)
        {
            // Prices for all rows come from two calls, one per price source, and are matched to
            // rows in memory, so rows that repeat an item_no each receive the same prices.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            // Each row's price field receives the scheme price.
            var priceLst = GetSchemePrice(itemNos, dBranchNo, branchNo, curBranchNo);

            // The retail price uses the same literal "2" as the single-item overload, keyed by
            // stockNo.
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(
                p => { 
                    string itemNo = p.item_no;
                    // Each imported row takes the first scheme price and the first retail price
                    // whose item_no matches its own; a row with no match keeps its old price.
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
                }
                );
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lstExpr = CreateBaseWhereExpr(dicQueryParams);
            return lstExpr;
        }
        #endregion

        #region 调货参数

      

        /// <summary>
        /// 调入单是否需要审核
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                // DOSetting is asked again on every read; this class keeps no cached copy.
                return this._doSetSrv.TransApprArea();
            }
        }
        /// <summary>
        /// 调出单是否需要审核
        /// </summary>
        public bool TransApprHQ
        {
            get
            {
                // Read live from DOSetting on each access, like the other flags.
                return _doSetSrv.TransApprHQ();
            }
        }

        /// <summary>
        /// 调入调出单是否可以直接保存
        /// </summary>
        public bool DcmInOut
        {
            get
            {
                // Read live from DOSetting on each access, like the other flags.
                return _doSetSrv.DcmInOut();
            }
        }

        #endregion

        #region 批量加入商品
        
        /// <summary>
        /// An item passes only when item_stock is "1" and sale_flag is not "2"; the order of the
        /// input list is kept.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure sets msg and returns false; msg is
        /// left untouched when the item passes. For example, an item with status "1", item_stock
        /// "0", combine_sta "1" and sale_flag "3" passes the stock check but fails on sale_flag
        /// with the stopped-purchase message.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {

            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            // Fails only when both item_stock and combine_sta differ from "1"; either flag alone
            // lets the item through.
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// spec and tax come from the purchase fields. price takes scheme_price and cost_price
        /// takes avg_cost, so both stay at whatever CompletePriceInfo and the item query left in
        /// them.
        /// </summary>
        protected override TCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TCItemDTO returnValue = new TCItemDTO()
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
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };

            return returnValue;
        }

        protected override TCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new detail row starts with zero quantities, zero amounts and an empty memo, but it
            // already carries the scheme price, retail price and average cost, so the totals
            // footer counts it as zero until the user enters quantities.
            TCDetailDTO detailDTO = new TCDetailDTO()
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
                large_qty = 0,
                real_qty = 0,
                sale_price =item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            };

            return detailDTO;
        }
        /// <summary>
        /// Asks CommonAppService.QueryBranches for branches using the literal filters "6" and "8"
        /// together with the login branch, trade type, area and operator. The out count is not
        /// used, and the first branch in the result is returned.
        /// </summary>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea,
           string areaNo, string currentOperId)
        {
            int count;
            CommonAppService commonAppService = new CommonAppService();
            List<BranchDTO> retail = commonAppService.QueryBranches(logingBranch, loginTradeType, isArea, areaNo,
                string.Empty, "6", "8", string.Empty, null, null, out count, currentOperId,"0","0","");
            if (retail.Count>0)
            {
                return retail[0];
            }
            // When nothing matches, an empty BranchDTO is returned rather than null, so callers
            // must check its fields and not test it against null.
            return new BranchDTO();
        }
    }
}
