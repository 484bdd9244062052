/*
 * Builds purchase-receipt sheet rows of type "TI" from their DTOs for creating, updating and
 * approving, and looks up the prices and stock levels shown for items entered on such a sheet. It
 * also filters and validates items before they can be added, and sums detail rows into a totals
 * footer. Most members override hooks of BaseBusinessAppService, so when they run and in what
 * order is set by that base class. The settings service and the sheet-number service are created
 * once in the constructor. They are shared by the settings properties and by CreateNewMaster.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.DCM.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TIAppService : BaseBusinessAppService<TIMasterDTO, TIDetailDTO, TIOrderDTO, TIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// The TIValidator handed to the base constructor is what the Validator property later
        /// casts back to ITIValidator, so the two must stay consistent.
        /// </summary>
        public TIAppService()
            : base(new TIValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 采购验证
        /// </summary>
        protected virtual ITIValidator Validator
        {
            get
            {
                // A direct cast, so it throws InvalidCastException if SheetValidator holds
                // anything that is not an ITIValidator.
                return (ITIValidator)this.SheetValidator;
            }
        }

        protected override t_im_sheet_master CreateNewMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception.
            if (dto == null) return null;

            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            // The operation date comes from the server clock at creation time, not from the DTO.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // Each call requests a fresh number with prefix "TI" for the branchNo argument, not
            // for dto.branch_no; branch_flag records that same branch.
            master.sheet_no = _sheetNoSrv.GetSheetNo("TI", branchNo);//单据编码            
            master.branch_flag = branchNo;//单据发生机构     
            // New sheets start unapproved with no order status; only CreateApproveMaster sets
            // Approved.
            master.approve_flag = ApproveFlag.NotApproved;//单据状态 
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            //单据类型 TI采购入库WI联销扣厂排exec未指定供应商的联销排货0入库，3出库单 TO采购销售TA采购销售退货TD采购配送TE采购配送退货DI配送退货DO配送销售DE配送销退。
            master.trans_no = "TI";

            return master;
        }

        /// <summary>
        /// Only the editable fields and sheet_no are filled in, so oper_id, oper_date, branch_flag,
        /// trans_no and db_no stay at their defaults. Every update resets approval to NotApproved
        /// and order status to Not.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;

            return master;
        }

        /// <summary>
        /// order_qty is forced to 0 whatever the DTO holds, and the DTO's price is stored as
        /// valid_price. sheetNo comes from the caller, not from the DTO.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TIDetailDTO dto)
        {
            t_im_sheet_detail detail = new t_im_sheet_detail();

            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.order_qty = 0;//订货数量赋值为0
            detail.sheet_no = sheetNo;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;

            return detail;
        }

        /// <summary>
        /// Approval stamps the approving operator into confirm_man and the current time into
        /// work_date. Unlike the update builder, memo is not copied.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        protected override TIMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TIMasterDTO();
        }

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // The "branchNo" and "dBranchNo" entries feed the scheme price lookup; a missing key
            // becomes an empty string.
            dynamic toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";//门店
            dynamic fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";//配送中心

            //与配送中心商品快照中的数据保持一致，获取商品的配送中心的方案价
            List<PriceDTO> schemePriceList = GetSchemePrice(new List<string>() { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            //获取配送中心商品快照中的配送中心的销售价。
            List<PriceDTO> salePriceList = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Only the first entry of each list is used, and an empty list leaves the existing
            // price on obj unchanged.
            if (schemePriceList.Any())
            {
                obj.price = schemePriceList.First().price;
            }
            if (salePriceList.Any())
            {
                obj.sale_price = salePriceList.First().price;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // Stock is read twice: at "branchNo" into stock_qty and at "fromBranchNo" into
            // other_stock, with an empty branch number when the key is absent.
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            dynamic fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        //获取联销方案价格 and 商品售价
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, dynamic> queryParams, List<string> itemNos)
        {
            //与配送中心商品快照中的数据保持一致，获取商品的配送中心的方案价
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            // queryParams must contain "loginBranchNo", or the indexer throws
            // KeyNotFoundException. The base method takes the item list first, so this overload
            // only reorders its arguments.
            var schemePriceList = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return schemePriceList;
        }

        /// <summary>
        /// Sums large_qty, real_qty, sub_amt, sale_total and tax_amt across all rows into one row
        /// labelled "合计", with null values counted as zero. For example, real_qty 3 and null with
        /// sub_amt 10.5 and 4 gives real_qty 3 and sub_amt 14.5.
        /// </summary>
        public override List<TIDetailDTO> GetFooterDTO(List<TIDetailDTO> details)
        {
            List<TIDetailDTO> footDetails = new List<TIDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal totalLargeQty = 0;
                decimal totalRealQty = 0;
                decimal totalSubAmt = 0;
                decimal totalSaleTotal = 0;
                decimal totalTaxAmt = 0;


                foreach (TIDetailDTO item in details)
                {
                    totalLargeQty += item.large_qty.GetValueOrDefault();
                    totalRealQty += item.real_qty.GetValueOrDefault();
                    totalSubAmt += item.sub_amt.GetValueOrDefault();
                    totalSaleTotal += item.sale_total.GetValueOrDefault();
                    totalTaxAmt += item.tax_amt.GetValueOrDefault();
                }

                TIDetailDTO foot = new TIDetailDTO()
                {
                    item_no = "合计",
                    large_qty = totalLargeQty,
                    real_qty = totalRealQty,
                    sub_amt = totalSubAmt,
                    sale_total = totalSaleTotal,
                    tax_amt = totalTaxAmt
                };

                footDetails.Add(foot);
            }

            // Reached only when details is null or empty, so callers always get exactly one footer
            // row, here with every total left at its default.
            if (footDetails.Count == 0)
            {
                TIDetailDTO foot = new TIDetailDTO();
                foot.item_no = "合计";
                footDetails.Add(foot);
            }

            return footDetails;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            // Item entry, scanning, selection and import all share CreateBaseWhereExpr, so
            // changing it changes all four filters.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            // Here the distribution centre is passed as the second argument of GetSchemePrice and
            // the store as the third.
            dynamic dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";//配送中心           
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> schemePriceList = GetSchemePrice(new List<string> { item.item_no }, dBranchNo, branchNo, curBranchNo);
            // Sale price is looked up for stockNo rather than the login branch.
            List<PriceDTO> salePriceList = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (schemePriceList.Any())
            {
                // scheme_price is what Convert2TDetailDTO later copies into the detail's price.
                item.scheme_price = schemePriceList.First().price;
            }

            if (salePriceList.Any())
            {
                item.sale_price = salePriceList.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CompletePriceInfo(List<TIDetailDTO> items, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            // Unlike the single-item overload, this fetches both price lists once for all items
            // and then matches each row by item_no.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            dynamic dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";//配送中心
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> priceLst = GetSchemePrice(itemNos, dBranchNo, branchNo, curBranchNo);
            List<PriceDTO> salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                // When an item number has no entry in a price list, that price is left untouched,
                // as in the single-item overload.
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null) p.price = schemePrice.price;
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null) p.sale_price = salePrice.price;
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 区域总部是否允许对区域配送中心进行直接验收
        /// </summary>
        public bool TransApprArea
        {
            // Read from the settings service on every access; nothing is cached here.
            get { return _doSetSrv.TransApprArea(); }
        }

        /// <summary>
        /// 总部是否允许对门店发起的订单进行直接验收
        /// </summary>
        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }

        /// <summary>
        /// 是否允许对门中心发起的订单进行直接验收
        /// </summary>
        public bool DcmInOut { get { return _doSetSrv.DcmInOut(); } }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Only items with item_stock "1" and a sale_flag other than "2" are kept.
            var validItems = items
                .Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;
        }

        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in order and the first failure sets msg and returns false, so an item
            // failing several rules reports only the first. msg is left untouched when the item
            // passes.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            // An item passes this rule when it manages stock or is a combined item; it fails only
            // when both flags differ from "1".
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

        protected override TIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Quantities and amounts start at zero for the user to fill in. spec and tax come from
            // the purchase-specific fields, price from the scheme price set in CompletePriceInfo,
            // and cost_price from avg_cost.
            TIDetailDTO detail = new TIDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,

                spec = item.purchase_spec,
                tax = item.purchase_tax,//ASIS:tax_rate                
                unit_no = item.unit_no,
                item_price = item.item_price,//采购价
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
                sale_price = item.sale_price,
                price = item.scheme_price,

                cost_price = item.avg_cost,

                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            };

            return detail;
        }

        /// <summary>
        /// 获取当前上层配送中心信息
        /// </summary>
        /// <param name="logingBranch"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            CommonAppService commonSrv = new CommonAppService();
            int cnt;
            // The fixed filter arguments select the branch list; the total count returned through
            // cnt is not used.
            var list = commonSrv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out cnt, currentOperId, "0", "0", "");
            // The first branch found is taken; when none match, an empty BranchDTO is returned, so
            // callers never receive null.
            if (list.Count() > 0)
                return list[0];

            return new BranchDTO();
        }
    }
}
