/*
 * Supplies the sheet-specific hooks that the generic BaseBusinessAppService base calls for sheets
 * stored as t_im_sheet_master and t_im_sheet_detail rows. After save, update, approve and stop it
 * copies operator details and values from the stored master back onto the returned master DTO.
 * When items are entered, scanned, selected or imported it reuses one base filter, vets the
 * matched items, fills scheme and sale prices and stock, and maps them to item or detail DTOs.
 * Branch numbers come from the query-parameter dictionary, and a missing key becomes an empty
 * string.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TYAppService : BaseBusinessAppService<TYMasterDTO, TYDetailDTO, TYOrderDTO, TYItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// The base receives a TYValidator; _doSetSrv must be assigned here because TransApprArea
        /// reads it on every access.
        /// </summary>
        public TYAppService()
            : base(new TYValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 处理返回单头dto
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        protected override void DealNewReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Sheet number, timestamp, amount and print count come from the saved master, so the
            // returned DTO shows the values assigned during the save rather than what the client
            // sent.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            //重新设置返回数据
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update only the modifier name and the new timestamp are copied back; modify_id
        /// is not set here, unlike in the stop hook.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }


        /// <summary>
        /// 处理返回单头dto
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        protected override void DealApproveReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // isApproved is set to true unconditionally; work_date and time_stamp come from the
            // approved master, while the confirmer id and name come from the current operator.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }


        /// <summary>
        /// Marks the returned DTO stopped and records the current operator as modifier along with
        /// the master's new timestamp.
        /// </summary>
        protected override void DealStopReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Returns a new, empty DTO; the master argument is not read here.
        /// </summary>
        protected override TYMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            TYMasterDTO mstDTO = new TYMasterDTO();
            return mstDTO;
        }

        /// <summary>
        /// Prices a single reference item: its scheme price comes from GetSchemePrice, and its sale
        /// price comes from getItemPriceBase for the login branch.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys yield an empty string, which is then passed on as a branch number.
            dynamic toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            dynamic fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var priceLst = new List<PriceDTO>();
            // The result is held as dynamic and then assigned to List<PriceDTO>, so the conversion
            // is checked only at run time and throws there if the returned object is not
            // assignable.
            dynamic priceLstTmp = this.GetSchemePrice(new List<string>() { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            priceLst = priceLstTmp;
            var salePriceLst = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Only the first returned entry is used; an empty list leaves obj.price unchanged, and
            // likewise for sale_price below.
            if (priceLst.Any())
                obj.price = priceLst.First().price;

            //取配货方的零售价填充到单据零售价列上
            if (salePriceLst.Any())
                obj.sale_price = salePriceLst.First().price;
        }


        /// <summary>
        /// Fills stock_qty from the "branchNo" branch and other_stock from the "fromBranchNo" key,
        /// which differs from the "dBranchNo" key the price methods read.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            dynamic fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = this.getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// Item entry, scan, manual selection and import all return CreateBaseWhereExpr, so a
        /// change there alters the filtering of all four paths at once.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills scheme_price and sale_price on one matched item; Convert2ItemDTO and
        /// Convert2TDetailDTO later copy these into price and sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            dynamic fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            dynamic toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = new List<PriceDTO>();
            // Here "dBranchNo" is passed first and "branchNo" second, and the sale price is looked
            // up by stockNo rather than by the login branch.
            dynamic priceLstTmp = this.GetSchemePrice(new List<string>() { item.item_no }, fromBranchNo, toBranchNo, curBranchNo);
            priceLst = priceLstTmp;
            var salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
                item.scheme_price = priceLst.First().price;

            //取配货方的零售价填充到单据零售价列上
            if (salePriceLst.Any())
                item.sale_price = salePriceLst.First().price;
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
        /// Batch version: one GetSchemePrice call and one getItemPriceBase call cover all item
        /// numbers, and each line is then matched by item_no.
        /// </summary>
        public override void CompletePriceInfo(List<TYDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            dynamic fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            dynamic toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = new List<PriceDTO>();
            dynamic tempPriceLst = this.GetSchemePrice(itemNos, fromBranchNo, toBranchNo, curBranchNo);
            priceLst = tempPriceLst;

            var salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");
            // For example, with lines A and B and scheme prices returned only for A, A's price is
            // set and B keeps its existing price. If several entries share an item_no, only the
            // first is used.
            items.ForEach(p =>
            {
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
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Delegates to DOSetting on every read; the value is not cached.
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                return _doSetSrv.TransApprArea();
            }
        }

        /// <summary>
        /// Returns how many matches are usable and sets msg when none are. A null list is treated
        /// as empty, and validItems is assigned before any early return because it is an out
        /// parameter.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var newItems = items ?? new List<InnerItemInfo>();
            if (newItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Only a single match gets a specific rejection reason. The stock/bundle test runs
            // first, so an item failing both tests gets the stock message.
            if (newItems.Count == 1)
            {
                var item = newItems.First();
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }

                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }


            // With several matches, bad ones are dropped silently. For example, three matches
            // where one has sale_flag "2" and one has item_stock and combine_sta both not "1"
            // leave one item, and the method returns 1.
            validItems = newItems.Where(e => e.sale_flag != "2"
                && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            // Reached when every one of several matches was filtered out.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items whose sale_flag is not "2" and whose item_stock is "1".
            var validItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// Checks run in order: status, then stock or bundle, then sale_flag "3", then sale_flag
        /// "2". The first failure sets msg and returns false, so msg names only one reason.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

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

        /// <summary>
        /// Purchase spec and tax become spec and tax, avg_cost becomes cost_price, and scheme_price
        /// becomes price. price is therefore filled only if scheme_price was set earlier, for
        /// example by CompletePriceInfo.
        /// </summary>
        protected override TYItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TYItemDTO dto = new TYItemDTO()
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
            return dto;
        }

        /// <summary>
        /// Builds a detail line with the same field mapping as Convert2ItemDTO, but starting with
        /// zero quantities, amounts and tax and an empty memo.
        /// </summary>
        protected override TYDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var iDetailDTO = new TYDetailDTO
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
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            };
            return iDetailDTO;
        }


    }
}
