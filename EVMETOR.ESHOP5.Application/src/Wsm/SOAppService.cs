/*
 * Supplies the sales-order hooks that the generic sheet service base calls for item lookup,
 * pricing, line refresh, DTO and entity mapping, detail queries and printing. Item rows come in as
 * InnerItemInfo or DistinctInnerItemInfo, get prices from the base price helpers, and become
 * SODetailDTO or SOItemDTO lines. Create, update, stop and approve each build a partial
 * t_wm_sheet_master carrying only the fields that step writes, then copy server-set values back
 * into the SOMasterDTO. Printing turns a master and its details into HTML receipt markup or
 * Bluetooth printer text. The four helper services are created once per instance and kept in
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data;
using System.Net;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using MODEL = EVMETOR.ISHOP4.MODEL;
using BLL = EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, 
        t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Settings source behind the three flag properties and the choice of receipt layout in
        /// CreatePosPrintContent.
        /// </summary>
        private ISSSetting _ssSetSrv;
        /// <summary>
        /// Produces the sheet number for a new master. CreateNewMaster calls it with the fixed type
        /// code "SO".
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IPOSetting _poSetSrv;
        private IOperGrantService _grantSrv;

        /// <summary>
        /// The SOValidator instance goes to the base class. Each service field gets its own
        /// concrete instance here, so nothing is shared between SOAppService objects.
        /// </summary>
        public SOAppService() : base(new SOValidator()) { 
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _poSetSrv = new POSetting();
            _grantSrv = new OperGrantService();
        }

        #region item barcode
        /// <summary>
        /// Puts a fixed Chinese sheet-type prefix in front of whatever file name the base class
        /// builds for the sheet, so the base part stays unchanged after it.
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo) {
            var fileName = base.GenerateItemBarcodeExportFileName(sheetNo);
            fileName = "批发销售单" + fileName;
            return fileName;
        }
        #endregion

        #region item enter
        /// <summary>
        /// The item-enter, select, scan and import filter hooks all return CreateBaseWhereExpr for
        /// the same parameters, so each entry path filters items the same way. To change one path
        /// alone, replace its own hook.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 设置流入流出价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Unlike the list overloads, this lookup throws KeyNotFoundException when
            // "supplyNo" is absent. A null value becomes "".
            var supplyNo = Convert.ToString(queryParams["supplyNo"]);
            // Each lookup gets a one-element list and only the first result is used. The
            // getItemPriceBase result with type "2" goes into sale_price and the GetAvgCost result
            // into avg_cost. Any lookup that returns an empty list leaves its field on the item
            // unchanged instead of writing zero.
            List<PriceDTO> priceLst = GetBasePrice(stockNo, supplyNo, new List<string>() { item.item_no });
            List<PriceDTO> costPriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            List<PriceDTO> salePriceLst = GetAvgCost(new List<string>() { item.item_no }, stockNo);
            if (priceLst.Any())
            {
                item.base_price = priceLst.First().price;
            }
            if (costPriceLst.Any())
            {
                item.sale_price = costPriceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.avg_cost = salePriceLst.First().price;
            }          
        }
        #endregion

        #region item select
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 设置流入流出价格信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        public override void CompletePriceInfo(List<SODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // All three lookups run once for the whole batch, then each line is matched by
            // item_no. First(...) throws InvalidOperationException if a lookup has no entry for
            // some line's item, so every lookup must return a row for every item number it is
            // asked for. Each field repeats a linear scan of its list.
            List<string> itemNoLst = items.Select(p => p.item_no).ToList();
            // Here a missing "supplyNo" key falls back to an empty supplier number instead of
            // throwing.
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNoLst);
            var costPriceLst = GetAvgCost(itemNoLst, stockNo);
            var salePriceLst = getItemPriceBase(itemNoLst, stockNo, "2");

            items.ForEach(p => {
                var itemNo = p.item_no;
                // base_price, valid_price and orgi_price all get the same base price. The line
                // therefore starts at its base price, and orgi_price keeps that starting value
                // even if valid_price is edited later.
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;

                p.sale_price = salePriceLst.First(s=>s.item_no == p.item_no).price;
                p.valid_price = priceLst.First(s => s.item_no == p.item_no).price;

                p.orgi_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
                // The cost amount is cost price times real quantity. A null on either side gives
                // null, which becomes 0. Example: cost 30 and quantity 2 give 60; a null quantity
                // gives 0.
                p.cost_amt = ((decimal?)(costPriceLst.First(s => s.item_no == p.item_no).price*p.real_qty)) ?? 0;                
            });
        }        
        /// <summary>
        /// 设置流入流出价格信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Same batch pricing as the SODetailDTO overload, applied to item lookup rows. The
            // same rule holds: a missing item in any lookup throws.
            List<string> itemNoLst = items.Select(p => p.item_no).ToList();
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");            
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNoLst);
            var costPriceLst = GetAvgCost(itemNoLst, stockNo);
            var salePriceLst = getItemPriceBase(itemNoLst, stockNo, "2");

            items.ForEach(p =>
            {
                var itemNo = p.item_no;
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                p.valid_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.orgi_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
                p.cost_amt = ((decimal?)(costPriceLst.First(s => s.item_no == p.item_no).price * p.real_qty)) ?? 0;
            });
        }        
        #endregion

        #region base barcode
        //扫描
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion
        #region detail和item刷新逻辑
        //明细刷新
        protected override void FreshDeatil(SODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Recalculates one line's amount, price or quantity. With no refresh requested, amount
            // = quantity × price. With a positive amount supplied, the amount is fixed and either
            // price or quantity is derived from it.
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            // !(decFreshAmt > 0) is also true when decFreshAmt is null, zero or negative, so each
            // of those just recomputes the amount.
            if (!bFreshItem || !(decFreshAmt > 0))
            {
                // This plain product is null when either quantity or price is null, so in that
                // case the line ends with a null amount.
                d.sub_amt = d.real_qty * d.valid_price;
                return;
            }
            // Example: an amount of 100 on a line with quantity 4 sets the price to 25 when
            // bFreshWgt is true. With bFreshWgt false and price 20, it sets the quantity to 5.
            d.sub_amt = decFreshAmt;
            if (bFreshWgt)
            {
                // A zero quantity gives price 0 instead of dividing by zero. A null quantity makes
                // the division yield null.
                d.valid_price = (d.real_qty == 0) ? 0 : (d.sub_amt / d.real_qty);
                return;
            }
            // A zero price gives quantity 0 instead of dividing by zero.
            d.real_qty = (d.valid_price == 0) ? 0 : (d.sub_amt / d.valid_price);
        }
        //款式刷新
        protected override void FreshItem(SOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Same amount, price and quantity rules as FreshDeatil, applied to an item-level row.
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (!bFreshItem || !(decFreshAmt > 0))
            {
                d.sub_amt = d.real_qty * d.valid_price;
                return;
            }
            d.sub_amt = decFreshAmt;
            if (bFreshWgt)
            {
                d.valid_price = (d.real_qty == 0) ? 0 : (d.sub_amt / d.real_qty);
                return;
            }
            d.real_qty = (d.valid_price == 0) ? 0 : (d.sub_amt / d.valid_price);
        }
        #endregion

        #region import        

        /// <summary>
        /// Import rows are matched with the same base filter as the other item entry paths.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 刷新导入明细行的价格
        /// </summary>
        /// <param name="detDTO"></param>
        /// <returns></returns>
        protected void RefreshImportPrice(SODetailDTO detDTO, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // CompletePriceInfo takes a list, so the single line is wrapped in one. Prices are
            // written onto the detDTO object itself. If its item has no price entry, this throws
            // as the list overload does.
            var detLst = new List<SODetailDTO> { detDTO };
            CompletePriceInfo(detLst, stockNo, queryParams, curOperId, curBranchNo);
            detDTO = detLst[0];
        }

        #region from inneritem to itemdto
        /// <summary>
        /// Expands one distinct item into one SOItemDTO per matching barcode row. Item-level fields
        /// come from item, and barcode, colour and size come from each row.
        /// </summary>
        protected override List<SOItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            var retList = new List<SOItemDTO>();
            // With no barcode rows, or none for this item, the single-argument overload builds the
            // result instead.
            if (items == null || items.Count <= 0)
            {
                return this.Convert2ItemDTO2(item);
            }
            var itemInfos = items.Where(m => m.item_no == item.item_no).ToList();
            if (itemInfos == null || itemInfos.Count <= 0)
            {
                return this.Convert2ItemDTO2(item);
            }
            itemInfos.ForEach(p => {
                // valid_price is base_price × num1 when num1 is set, otherwise base_price.
                // Example: base 10 and num1 12 give 120. cost_price comes from avg_cost.
                retList.Add(new SOItemDTO
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_subno = item.item_subno,
                    item_rem = item.item_rem,
                    unit_no = item.unit_no,
                    item_size = item.item_size,
                    spec = item.purchase_spec,

                    base_price = item.base_price,
                    tax = item.sale_tax,
                    sale_price = item.sale_price,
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
                    main_supcust = item.main_supcust,

                    valid_days = item.valid_days,

                    place_no = item.place_no,
                    place_name = item.place_name,

                    price = item.price,
                    valid_price = item.num1.HasValue ? item.base_price * item.num1 : item.base_price,
                    vip_price = item.vip_price,

                    item_barcode = p.item_barcode,
                    color_id = p.color_id,
                    color_name = p.color_name,
                    size_id = p.size_id,
                    size_name = p.size_name,
                    item_picture = item.item_picture,
                    package_ratio = item.package_ratio,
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
        /// Builds a fresh detail line with zero quantities and amounts. Prices, codes and stock
        /// data come from the item.
        /// </summary>
        protected override SODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // num1 defaults to 1 when the item has none, and valid_price is scaled by num1 only if
            // it was set. cost_price falls back to 0 when avg_cost is null.
            var retDetail = new SODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0.00M,
                real_qty = 0.00M,
                valid_price = item.num1.HasValue ? item.base_price * item.num1 : item.base_price,
                num1 = (item.num1.HasValue ? item.num1 : 1),
                sub_amt = 0.00M,
                tax = item.sale_tax,
                tax_amt = 0.00M,
                send_qty = 0.00M,
                total_qty = 0.00M,
                untaxed_income = 0.00M,
                sale_price = item.sale_price,
                sale_amt = 0.00M,
                orgi_price = item.base_price,
                orgi_amt = 0.00M,
                spec = item.purchase_spec,//规格
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                item_clsno = item.item_clsno,
                item_clsname = item.item_clsname,
                item_brand = item.item_brand,
                item_brandname = item.item_brandname,
                cost_price = (item.avg_cost ?? 0),
                cost_amt = 0.00M,
                main_supcust = item.main_supcust,
                send_amt = 0.00M,
                product_area = item.product_area,
                stock_qty = item.stock_qty,
                valid_days = item.valid_days,
                memo = "",
                not_sale_days = item.not_sale_days,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                vip_price = item.vip_price,
                fabric_no = item.fabric_no,
                fabric_name = item.fabric_name,
                lining_no = item.lining_no,
                lining_name = item.lining_name,
                item_picture = item.item_picture
            };
            return retDetail;
        }

        /// <summary>
        /// 转换为明细DTO对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="itemBarcode"></param>
        /// <returns></returns>
        protected override SODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            // Unlike the overload above, this one fills the barcode, colour and size fields and
            // leaves cost_price null when avg_cost is null. It also skips untaxed_income, cls
            // name, brand name, send_amt and product_area.
            var retDetail = new SODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0.00M,
                real_qty = 0.00M,
                valid_price = item.num1.HasValue ? item.base_price * item.num1 : item.base_price,
                num1 = (item.num1.HasValue ? item.num1 : 1),
                sub_amt = 0.00M,
                tax = item.sale_tax,
                tax_amt = 0.00M,
                send_qty = 0.00M,
                total_qty = 0.00M,
                sale_price = item.sale_price,
                sale_amt = 0.00M,
                orgi_price = item.base_price,
                orgi_amt = 0.00M,
                spec = item.purchase_spec,//规格
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                item_clsno = item.item_clsno,
                item_brand = item.item_brand,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                memo = "",

                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                vip_price = item.vip_price,
                stock_qty = item.stock_qty,
            
                item_barcode = itemBarcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,

                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name,
            };

            return retDetail;
        }
        #endregion
        #endregion

        #region master和detail转换DTO逻辑
        protected override SOMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            var ret = new SOMasterDTO
            {

            };
            return ret;
        }
        /// <summary>
        /// Always returns exactly one footer row with item_no set to the total label. Null numeric
        /// fields count as 0. cost_price is summed like the amounts, and valid_price is left null.
        /// </summary>
        public override List<SODetailDTO> GetFooterDTO(List<SODetailDTO> details)
        {
            var ret = new List<SODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;      //大单位数量
                decimal real_qty = 0;       //数量
                decimal send_qty = 0;       //赠送数量
                decimal total_qty = 0;      //合计数量
                decimal stock_qty = 0;      //库存数量
                decimal sub_amt = 0;        //金额
                decimal sale_amt = 0;       //售价金额
                decimal tax_amt = 0;        //税额
                decimal orgi_amt = 0;       //原价金额(成本金额)
                decimal send_amt = 0;       //赠送金额
                decimal income_amt = 0;     //未税收入
                decimal cost_price = 0;     //成本1
                decimal cost_amt = 0;       //成本2

                // Example: two lines with sub_amt 60 and null give a footer sub_amt of 60.
                foreach (var r in details)
                {
                    large_qty += r.large_qty ?? 0.00M;
                    real_qty += r.real_qty ?? 0.00M;
                    send_qty += r.send_qty ?? 0.00M;
                    total_qty += r.total_qty ?? 0.00M;
                    stock_qty += r.stock_qty ?? 0.00M;
                    sub_amt += r.sub_amt ?? 0.00M;
                    sale_amt += r.sale_amt ?? 0.00M;
                    tax_amt += r.tax_amt ?? 0.00M;
                    orgi_amt += r.orgi_amt ?? 0.00M;
                    send_amt += r.send_amt ?? 0.00M;
                    income_amt += r.untaxed_income ?? 0.00M;
                    cost_price += r.cost_price ?? 0.00M;
                    cost_amt += r.cost_amt ?? 0.00M;
                }

                ret.Add(new SODetailDTO
                {
                    item_no = "合计",
                    large_qty = large_qty,
                    real_qty = real_qty,
                    send_qty = send_qty,
                    total_qty = total_qty,
                    stock_qty = stock_qty,
                    sub_amt = sub_amt,
                    sale_amt = sale_amt,
                    tax_amt = tax_amt,
                    orgi_amt = orgi_amt,
                    send_amt = send_amt,
                    untaxed_income = income_amt,
                    cost_price = cost_price,
                    cost_amt = cost_amt,
                    valid_price = null
                });
            }

            // A null or empty detail list still yields a footer row, carrying only the label and
            // no totals.
            if (ret.Count == 0)
            {
                var newdt = new SODetailDTO
                {
                    item_no = "合计"
                };
                ret.Add(newdt);
            }

            return ret;
        }
        #endregion

        #region 新增、修改、作废、审核、反审核
        #region 新增用到的逻辑
        /// <summary>
        /// 创建新的主表
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateNewMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives null and nothing else happens. The sheet number is only taken after
            // this check passes.
            if (dto == null)
            {
                return null;
            }
            var oper_date = DateTime.Now;
            // The number is drawn for branchNo, the operator's branch, not dto.branch_no.
            var sheetNo = _sheetNoSrv.GetSheetNo("SO", branchNo);
            // branch_no comes from the DTO and branch_flag from the operator's branch. The
            // customer goes into supcust_no and the sales person into order_man. New sheets start
            // unapproved with order status Not, db_no "-" and trans_no "SO".
            var masterModel = new t_wm_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.sale_man,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                oper_date = oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,

                sheet_no = sheetNo,
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "SO",

                voucher_no = dto.voucher_no,
                discount = dto.discount,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                car_id = dto.car_id
            };
            return masterModel;
        }
        /// <summary>
        /// 处理新增返回的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        protected override void DealNewReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies back the values set when the row was saved (sheet number, timestamp, amount,
            // print count) and the creating operator.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        #endregion

        #region 修改用到的逻辑
        /// <summary>
        /// 处理修改返回的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        protected override void DealUpdateReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_id and modify_date come from the saved master, but modify_name comes from the
            // operName argument.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// 创建修改的主表记录
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateUpdateMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // No null check here, so a null DTO throws NullReferenceException. Every update sets
            // approve_flag back to NotApproved. oper_id is not set, so the record keeps its
            // creator.
            var ret = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,

                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,

                approve_flag = ApproveFlag.NotApproved,

                pay_way = dto.pay_way,
                other1 = dto.other1,
                order_man = dto.sale_man,

                voucher_no = dto.voucher_no,
                discount = dto.discount,
                car_id = dto.car_id
            };
            return ret;
        }
        #endregion

        #region 作废用到的逻辑，以及终止订单逻辑
        /// <summary>
        /// 创建作废的主表记录
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateStopMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // Holds only the key, timestamp, modifier and OrderStatus.Stop, so the stop step
            // writes just these fields.
            var masterModel = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };
            return masterModel;
        }

        /// <summary>
        /// 处理作废返回的Master
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // The DTO is flagged as stopped. The modifier id and name come from the arguments, not
            // from the master.
            mstDTO.isStop = true;            
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;            
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #region reference info

        #endregion
        #endregion

        #region 审核&反审核
        /// <summary>
        /// 创建审核表
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateApproveMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // The approver is the current operator, and work_date is the current time. oper_id is
            // taken from the DTO, so the original creator is kept.
            var masterModel = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,

                supcust_no = dto.cust_no,
                pay_way = dto.pay_way,
                pay_date = dto.pay_date,
                order_man = dto.sale_man,
                voucher_no = dto.voucher_no,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,

                //auditing state
                confirm_man = operId,
                work_date = DateTime.Now,
                car_id = dto.car_id,
                approve_flag = ApproveFlag.Approved,
            };
            return masterModel;
        }
        /// <summary>
        /// 处理审核返回的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        protected override void DealApproveReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Marks the DTO approved and copies the approval time, timestamp and sheet amount from
            // the saved master.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            mstDTO.sheet_amt = master.sheet_amt;
        }
        #endregion
        #region 功能页面，设置一个变量

        /// <summary>
        /// 是否提示款式验证，款式的零售价比折算成本价低
        /// </summary>
        public bool PromptPriceBelowCost
        { 
            // Each read of these flag properties calls the settings service again; nothing is
            // cached here.
            get { return _ssSetSrv.PromptPriceBelowCost(); }
        }
        /// <summary>
        /// 是否按批发vip管理
        /// </summary>
        public bool Iswmusevip
        {
            get { return _ssSetSrv.Iswmusevip(); }
        }

        /// <summary>
        /// 批发销售是否按款式控制
        /// </summary>
        public bool SOBySS
        {
            get { return _ssSetSrv.SOBySS(); }
        }

        #endregion
        #region 明细增删改查
        #region 查询明细
        /// <summary>
        /// Validates before any query. sheetNo must be non-empty, pageIndex must be at least 0 when
        /// given, and pageSize must be above 0 when given.
        /// </summary>
        public List<SODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex != null && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            var dto = new List<SODetailDTO>();

            // total is set by GetInnerDetails. The returned list is never null, even if
            // GetDetailDTO returns null.
            var iest = this.GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var dtoLst = GetDetailDTO(iest, branchNo);
            if (dtoLst != null && dtoLst.Any())
            {
                dto.AddRange(dtoLst);
            }
            return dto;
        }

        //明细查询，增加排序功能
        public List<SODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Same checks as the overload above. The sort also goes to GetInnerDetails for the
            // database query.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex != null && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            var dto = new List<SODetailDTO>();

            var iest = this.GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var dtoLst = GetDetailDTO(iest, branchNo);
            if (dtoLst != null && dtoLst.Any())
            {
                dto.AddRange(dtoLst);
            }

            // The mapped DTOs are sorted again in memory. OrderByDetailDTOList is applied in
            // curried form: list, then sort key, then direction.
            dto = OrderByDetailDTOList(dto)(sort)(asc);

            return dto;
        }

        /// <summary>
        /// 明细排序字段
        /// </summary>
        /// <param name="order"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            // Turns a sort key into an SQL ORDER BY clause. Example: ("color_id", false) gives
            // "order by barcode.color_id desc".
            string orderBy = string.Empty;
            string column = string.Empty;
            // A null or empty key becomes "row_id". That also makes the following IsNullOrEmpty
            // test always pass.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // "size_group" sorts by detail row id, not by any size column.
                    case "size_group":
                        column = "detail.row_id";
                        break;
                    case "flow_id":
                        column = "detail.flow_id";
                        break;
                    case "sheet_no":
                        column = "detail.sheet_no";
                        break;
                    case "item_no":
                        column = "detail.item_no";
                        break;
                    case "item_barcode":
                        column = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        column = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        column = "brand.item_brandname";
                        break;
                    case "color_id":
                        column = "barcode.color_id";
                        break;
                    case "size_id":
                        column = "barcode.size_id";
                        break;
                    default:
                        // An unknown key is passed through unqualified only if every character is
                        // a letter, digit, underscore or dot; any other key falls back to
                        // detail.row_id. Example: "item_name" stays as is, while "a b" becomes
                        // detail.row_id. char.IsLetterOrDigit also accepts non-ASCII letters.
                        column = order.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.') ? order : "detail.row_id";
                        break;
                }
            }
            orderBy = string.Format("order by {0} {1}", column, asc ? "asc" : "desc");
            return orderBy;
        }
        #endregion

        #region 批发条码回刷，计算发货成本价小于等于0时，进行成本价回刷
        /// <summary>
        /// 在条码回刷的时候，对表格数据再处理
        /// </summary>
        /// <param name="bdTable"></param>
        protected override void RefreshBarcodeDetailTable(System.Data.DataTable bdTable)
        {
            // For each barcode refresh row, real_qty is replaced by the row's qty, and sub_amt is
            // recomputed as qty × valid_price. Example: qty 3 at 20 gives 60. Each named column
            // must exist in the table, or the DataRow indexer throws.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                // TryDec gives the fallback value (1 or 0) when a cell cannot be read as a
                // decimal.
                var oldQty = SIConverter.TryDec(bdTable.Rows[i]["real_qty"], 1);              
                var qty = SIConverter.TryDec(bdTable.Rows[i]["qty"], 0);
                var amt = SIConverter.TryDec(bdTable.Rows[i]["sub_amt"], 0);
                var tax = SIConverter.TryDec(bdTable.Rows[i]["tax"], 0);
                var validPrice = SIConverter.TryDec(bdTable.Rows[i]["valid_price"], 0);
                bdTable.Rows[i]["real_qty"] = qty;
                bdTable.Rows[i]["sub_amt"] = qty * validPrice;                
            }
        }
        #endregion

        #region 保存中编辑了明细数据，对订单更新的内容进行判断
        /// <summary>
        /// A line counts as changed only if item_no, valid_price, real_qty or memo differs. An edit
        /// to sub_amt, num1 or orgi_price alone is not detected, though CreateUpdateDetail copies
        /// those fields too.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_wm_sheet_detail originModel, t_wm_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            // For nullable decimals, null against a value counts as a change, and two nulls count
            // as equal.
            if (originModel.valid_price != model.valid_price ||
                (originModel.valid_price == null) != (model.valid_price == null))
            {
                return true;
            }
            if (originModel.real_qty != model.real_qty ||
                (originModel.real_qty == null) != (model.real_qty == null))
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
        /// Writes the editable fields onto the loaded entity and returns that same object. Every
        /// field not listed keeps its stored value.
        /// </summary>
        protected override t_wm_sheet_detail CreateUpdateDetail(t_wm_sheet_detail originModel, t_wm_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;

            originModel.num1 = model.num1;
            originModel.orgi_price = model.orgi_price;

            return originModel;
        }
        #endregion
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder strSql = new StringBuilder();
            // Each detail line joins to its barcode quantity rows, so one line yields one row per
            // barcode, and a line with none yields real_qty 0. Prices are treated as
            // tax-inclusive. Example: price 113, qty 1, tax 0.13 give tax_amt 13 and
            // untaxed_income 100. cost_price shows the branch average cost, while cost_amt uses
            // the stored detail cost. orgi_real_qty is the open quantity on the referenced order,
            // floored at 0: 10 ordered and 4 done gives 6. max(place_no) keeps one location per
            // barcode.
            strSql.Append(@"
               SELECT detail.flow_id,detail.item_no,BD.item_name,BD.item_size,bd.item_subno,bd.item_supcust,
                        ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
                        ISNULL(stock.avg_cost,0.00) AS cost_price,bd.package_ratio,detail.valid_price,detail.orgi_price,bd.vip_price,bd.purchase_spec,bd.unit_no,ISNULL(barcodeQty.qty,0.00) AS real_qty,
                        detail.row_id,detail.sheet_no,detail.memo,detail.sale_price,(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,
                        detail.tax,detail.num1,(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1 + detail.tax)) AS tax_amt,
                        (ISNULL(barcodeQty.qty,0.00) * ISNULL(detail.sale_price,0.00)) AS sale_amt,(ISNULL(barcodeQty.qty,0.00) * ISNULL(detail.orgi_price,0.00)) AS orgi_amt,bd.item_clsno,cls.item_clsname,bd.item_brand,
                        brand.item_brandname,bd.main_supcust,isnull(target.place_no,'') AS place_no,isnull(place.place_name,'') AS place_name,barcode.item_barcode,barcode.color_id,barcode.size_id,color.color_name,size.size_name,ISNULL(bd.lining_no,'') AS lining_no,ISNULL(bd.fabric_no,'') AS fabric_no,
                        ISNULL(lining.lining_name,'') AS lining_name,ISNULL(fabric.fabric_name,'') AS fabric_name,bd.item_picture,ISNULL(voucher.real_qty,0.00) AS orgi_real_qty,
                        round((ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)/(1+detail.tax)),4) AS untaxed_income,round(detail.cost_price * ISNULL(barcodeQty.qty,0.00),4) AS cost_amt,bd.product_area,ISNULL(barcodeStock.stock_qty,0.00) AS stock_qty, bd.valid_days,bd.stock_type,
                        isnull(size.sort_no,0) as sort_no
                FROM t_wm_sheet_detail detail
                INNER JOIN dbo.t_wm_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_im_branch_stock stock ON master.branch_no = stock.branch_no AND detail.item_no = stock.item_no
                LEFT JOIN t_im_barcode_stock barcodeStock ON master.branch_no = barcodeStock.branch_no AND barcode.item_barcode = barcodeStock.item_barcode
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                LEFT JOIN (SELECT sheet_no,item_no,(CASE WHEN real_qty - ISNULL(order_qty,0.00) > 0 THEN real_qty - ISNULL(order_qty,0.00) ELSE 0 end) AS real_qty FROM t_wm_sheet_detail) voucher ON master.voucher_no = voucher.sheet_no and detail.item_no = voucher.item_no
                left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as target on master.branch_no = target.branch_no and detail.item_no = target.item_no and barcodeQty.item_barcode = target.item_barcode --只取其中一条
                left join t_bd_item_place place on target.place_no=place.place_no
			");
            // The literal ends after a line break, so the appended ORDER BY stays outside the "--"
            // comment on the location join line.
            if (!string.IsNullOrEmpty(orderBy))
            {
                strSql.Append(orderBy);
            }
            return strSql.ToString();
        }

        #endregion

        #region 转成打印对象
        /// <summary>
        /// Writes a numbered table (row, name, quantity, price, amount). Each value is rounded to
        /// two places before being added to the ref totals, so the totals are sums of rounded
        /// values. They add onto whatever the caller passed in. A null item_name throws on Trim.
        /// </summary>
        private void renderPosPrintQtyAndAmtCustom(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\" class=\"posprint2\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:20%;\" align=\"center\">行号</td><td style=\"width:40%\" align=\"center\">品名</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            int rowNo = 0;
            foreach (var d in details)
            {
                // Example: quantity 1.005 prints as 1.00 under Math.Round's default to-even
                // rounding, and 1.00 is what goes into the total.
                decimal qty = Math.Round(d.real_qty ?? 0, 2);
                decimal price = Math.Round(d.valid_price ?? 0, 2);
                decimal amt = Math.Round(d.sub_amt ?? 0, 2);
                rowNo++;
                sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:40%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                    rowNo.ToString(), WebUtility.HtmlEncode(d.item_name.Trim()), qty.ToString(), price.ToString(), amt.ToString());
                qtytotal += qty;
                amttotal += amt;
            }
            sb.AppendFormat("<tr><td>总计：</td><td></td><td align=\"right\">{0}</td><td></td><td align=\"right\">{1}</td></tr>", qtytotal.ToString(), amttotal.ToString());
            sb.Append("</table>");
        }

        /// <summary>
        /// 小票打印（自定义格式）
        /// </summary>
        public void CreatePosPrintContentCustom(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details)
        {
            // The store header comes from the customer record for the print branch, then from
            // "0000". If neither exists, an empty record with blank phone, address and acct_no is
            // used.
            var customer = new BLL.SYSCustomerBll().SelectCustomer(printDto.branchNo);
            if (customer == null)
            {
                customer = new BLL.SYSCustomerBll().SelectCustomer("0000");
                if (customer == null)
                {
                    customer = new MODEL.t_sys_customer { tel = "", address = "", acct_no = "" };
                }
            }
            var sb = new StringBuilder();
            // The width is fixed at 280px here, replacing any width the caller set.
            printDto.tbWidth = "280px";
            // "&nbsp;" is stripped from the title before the customer name is put in front of it.
            string title = (customer.name ?? "").Trim() + printDto.title.Replace("&nbsp;", "").Trim();
            // The amount paid on this sheet, its outstanding amount, the previous balance and the
            // running balance come from SSAppService for this customer and sheet. Null amounts
            // print as 0.00.
            var ssSrv = new SSAppService();
            var credit = ssSrv.GetFmRecpayFlowAndCreditDTO(master.cust_no, master.sheet_no);
            decimal alreadyAmt = Math.Round(credit.already_amt ?? 0.00M, 2);
            decimal shouldAmt = Math.Round(credit.should_amt ?? 0.00M, 2);
            decimal lastAmt = Math.Round(credit.last_amt ?? 0.00M, 2);
            decimal totalAmt = Math.Round(credit.total_amt ?? 0.00M, 2);
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            sb.Append("<tr><td align=\"left\"  colspan=\"4\">" + WebUtility.HtmlEncode(master.sheet_no) + "</td></tr>");
            // oper_date.Value throws InvalidOperationException when the master has no creation
            // date.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">仓 库：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">制单日期：</td><td style=\"width:60px;\" align=\"left\">" + master.oper_date.Value.ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">客 户：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.cust_name) + "</td><td style=\"width:40px;\" align=\"left\">制单人员：</td><td style=\"width:60px;\" align=\"left\">" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">本单付款：</td><td style=\"width:50px;\" align=\"left\">" + alreadyAmt.ToString() + "</td><td style=\"width:40px;\" align=\"left\">本单欠款：</td><td style=\"width:60px;\" align=\"left\">" + shouldAmt.ToString() + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">上次欠款：</td><td style=\"width:50px;\" align=\"left\">" + lastAmt.ToString() + "</td><td style=\"width:40px;\" align=\"left\">累计欠款：</td><td style=\"width:60px;\" align=\"left\">" + totalAmt.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            decimal qtyTotal = 0;
            decimal amtTotal = 0;
            // The item table is nested inside one cell of the outer table. The amount total it
            // returns feeds the in-words line below.
            renderPosPrintQtyAndAmtCustom(printDto, master, details, sb, ref qtyTotal, ref amtTotal);
            sb.Append("</td></tr>");
            // MoneyToChinese gets the total's string form, for example "128.50", and renders it as
            // a Chinese uppercase money amount.
            sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + EVMETOR.Common.SIString.MoneyToChinese(amtTotal.ToString()) + "</td></tr>");
            sb.Append("<tr><td  >联系电话:</td><td align=\"left\" colspan=\"3\">" + customer.tel + "</td></tr>");
            sb.Append("<tr><td  >地    址:</td><td align=\"left\" colspan=\"3\">" + customer.address + "</td></tr>");
            sb.Append("<tr><td align=\"left\" valign=\"top\">温馨提示:</td><td align=\"left\" colspan=\"3\">" + customer.acct_no + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Groups lines by item, with a heading row per item, then lists colour and size rows.
        /// hasPriceGrant decides whether price and amount columns are shown. The amount total is
        /// added to either way.
        /// </summary>
        public override void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\" style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            if (hasPriceGrant)
            {
                sb.Append("<tr><td style=\"width:20%\" align=\"center\">花色</td><td style=\"width:20%\" align=\"center\">尺码</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:30%\" align=\"center\">花色</td><td style=\"width:30%\" align=\"center\">尺码</td><td style=\"width:40%\" align=\"center\">数量</td></tr>");
            }
            // GroupBy keeps groups in the order their first lines appear.
            var groups = details.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList();
            foreach (var group in groups)
            {
                sb.AppendFormat("<tr><td colspan=\"5\" style=\"width:40%\" align=\"left\">款号/名称：{0}</td></tr>", WebUtility.HtmlEncode(group[0].item_name + " [" + group[0].item_no + "]"));
                // Within an item, rows sort by colour id, then size sort_no (null as 0), then size
                // id.
                var sorted = group.OrderBy(p => p.color_id).ThenBy(p => p.sort_no ?? 0).ThenBy(p => p.size_id).ToList();
                foreach (var d in sorted)
                {
                    decimal qty = d.real_qty ?? 0;
                    decimal price = d.valid_price ?? 0;
                    decimal amt = d.sub_amt ?? 0;
                    // Convert.ToInt32 rounds to the nearest whole number, ties to even. So 2.5
                    // prints and counts as 2, and 3.5 as 4.
                    qty = Convert.ToInt32(qty);
                    price = Math.Round(price, 2);
                    amt = Math.Round(amt, 2);
                    if (hasPriceGrant)
                    {
                        sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:20%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                            WebUtility.HtmlEncode(d.color_name), WebUtility.HtmlEncode(d.size_name), qty.ToString(), price.ToString(), amt.ToString());
                    }
                    else
                    {
                        sb.AppendFormat("<tr><td style=\"width:30%\" align=\"left\">{0}</td><td style=\"width:30%\" align=\"left\">{1}</td><td style=\"width:40%\" align=\"right\">{2}</td></tr>", WebUtility.HtmlEncode(d.color_name), WebUtility.HtmlEncode(d.size_name), qty.ToString());
                    }
                    qtytotal += qty;
                    amttotal += amt;
                }
            }
            sb.Append("</table>");
        }

        public override void CreatePosPrintContent(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, string currentOperId = "")
        {
            // When the print-spec setting is on, the custom store-header layout replaces this one
            // entirely.
            if (_ssSetSrv.IsWSPOSPrintSpec())
            {
                CreatePosPrintContentCustom(printDto, master, details);
                return;
            }
            var sb = new StringBuilder();
            // Builds the standard narrow receipt: header lines, the item table from
            // renderPosPrintQtyAndAmt, then totals and memo. sheet_no, cust_name and branch_name
            // are trimmed without null checks, so each must be set; voucher_no may be null.
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">订单号:" + WebUtility.HtmlEncode((master.voucher_no ?? "").Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">客户:" + WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">发货仓库:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            decimal qtyTotal = 0;
            decimal amtTotal = 0;
            // The private renderPosPrintQtyAndAmt is used here, not the grouped
            // renderPosPrintQtyAndAmt80 layout.
            renderPosPrintQtyAndAmt(printDto, master, details, sb, ref qtyTotal, ref amtTotal);
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            // The quantity total holds real quantities only. Gift quantities are printed per line
            // but not added here.
            sb.Append("<tr><td  >数量合计:</td><td align=\"right\">" + qtyTotal.ToString() + "</td></tr>");
            sb.Append("<tr><td  >金额合计:</td><td align=\"right\">" + amtTotal.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Builds text for a Bluetooth printer. Each part goes through printer.GetText into one
        /// byte list, and the whole list is decoded as UTF-8 at the end.
        /// </summary>
        public override string CreateBluetoothPrintContent(SOMasterDTO master, List<SODetailDTO> details)
        {
            var bytes = new List<byte>();
            var printer = new BluetoothPrintHelper();
            bytes.AddRange(printer.GetText("批发销售单\n"));
            var sb = new StringBuilder();
            sb.Append(printer.DashLine2);
            sb.Append("No:" + master.sheet_no + "\n");
            // An empty order number prints the label with nothing after it.
            sb.Append("订单号:" + (string.IsNullOrEmpty(master.voucher_no) ? "\n" : master.voucher_no.Trim() + "\n"));
            sb.Append("客户:" + master.cust_name.Trim() + "\n");
            sb.Append("审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append("打印时间:" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            sb.Append(printer.DashLine2);
            bytes.AddRange(printer.GetText(sb.ToString()));
            decimal qtyTotal = 0;
            decimal amtTotal = 0;
            bytes.AddRange(printer.GetText("货号/品名\t\t" + "数量".PadLeft(8) + "金额".PadLeft(8) + "\n"));
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal amt = d.sub_amt ?? 0;
                decimal sendQty = d.send_qty ?? 0;
                bytes.AddRange(printer.GetText(d.item_no + "/" + d.item_name + "\n"));
                string qtyText = Math.Round(qty, 2).ToString();
                // Unlike the HTML receipt, gift quantity here is both shown in brackets and added
                // to the quantity total. Example: qty 5 with 1 gift adds 6.
                if (sendQty > 0)
                {
                    qtyText += string.Format("(赠:{0})", Math.Round(sendQty, 2).ToString().Trim());
                    qtyTotal += Math.Round(sendQty, 2);
                }
                bytes.AddRange(printer.GetText("         \t\t" + qtyText.PadLeft(10) + Math.Round(amt, 2).ToString().Trim().PadLeft(10) + "\n"));
                qtyTotal += Math.Round(qty, 2);
                amtTotal += Math.Round(amt, 2);
            }
            bytes.AddRange(printer.GetText(printer.DashLine2));
            bytes.AddRange(printer.GetText("合计数量:\t\t" + qtyTotal.ToString().PadLeft(20) + "\n"));
            bytes.AddRange(printer.GetText("合计金额:\t\t" + amtTotal.ToString().PadLeft(20) + "\n"));
            bytes.AddRange(printer.GetText("备注:" + master.memo + "\n\n\n"));
            // This decoding only gives back the original text if GetText's bytes are UTF-8.
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Each line takes two rows: "item no/name" across the table, then price, quantity (with
        /// any gift quantity in brackets) and amount. Only rounded real quantity and amount go into
        /// the totals. A null item_no or item_name throws on Trim.
        /// </summary>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:25%\" align=\"right\">数量</td><td style=\"width:30%\" align=\"right\">金额</td></tr>");
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal price = d.valid_price ?? 0;
                decimal amt = d.sub_amt ?? 0;
                decimal sendQty = d.send_qty ?? 0;
                sb.AppendFormat("<tr><td  colspan=\"4\" align=\"left\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(d.item_no.Trim()), WebUtility.HtmlEncode(d.item_name.Trim()));
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(price, 2).ToString().Trim());
                sb.AppendFormat("<td  align=\"right\">{0}", Math.Round(qty, 2).ToString().Trim());
                if (sendQty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(sendQty, 2).ToString().Trim());
                }
                sb.Append("</td>");
                sb.AppendFormat("<td align=\"right\">{0}</td></tr>", Math.Round(amt, 2).ToString().Trim());
                sb.Append("</td></tr>");
                qtytotal += Math.Round(qty, 2);
                amttotal += Math.Round(amt, 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// Quantity-only form of the same two-row layout. Gift quantity is shown but not added to
        /// total.
        /// </summary>
        private void renderPosPrintQty(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">款号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal sendQty = d.send_qty ?? 0;
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(d.item_no.Trim()), WebUtility.HtmlEncode(d.item_name.Trim()));
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Math.Round(qty, 2).ToString().Trim());
                if (sendQty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(sendQty, 2).ToString().Trim());
                }
                sb.Append("</td></tr>");
                total += Math.Round(qty, 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// Price-and-amount form with no quantity column. total collects rounded amounts only.
        /// </summary>
        private void renderPosPrintAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            foreach (var d in details)
            {
                decimal price = d.valid_price ?? 0;
                decimal amt = d.sub_amt ?? 0;
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(d.item_no.Trim()), WebUtility.HtmlEncode(d.item_name.Trim()));
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(price, 2).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(amt, 2).ToString().Trim());
                total += Math.Round(amt, 2);
            }
            sb.Append("</table>");
        }
        #endregion

        /// <summary>
        /// Property bag with an item number, a combined item number and per-item stock attributes
        /// such as average cost. None of its properties compute anything.
        /// </summary>
        private class TempCS
        {
            /// <summary>
            /// 组合款号
            /// </summary>
            public string comb_item_no { get; set; }
            public string item_no { get; set; }
            public string stock_type { get; set; }
            public string product_area { get; set; }
            public string main_supcust { get; set; }
            public decimal? valid_days { get; set; }
            public Int16? not_sale_days { get; set; }
            /// <summary>
            /// 平均成本
            /// </summary>
            public decimal? avg_cost { get; set; }
            public string sale_flag { get; set; }
        }

        /// <summary>
        /// Maps a detail DTO to a new row for sheetNo, which overrides any sheet number on the DTO.
        /// order_qty and come_num always start at 0, and every other value is copied as given,
        /// nulls included.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SODetailDTO dto)
        {
            var ret = new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,//商品编号
                large_qty = dto.large_qty,//大单位数量(h)
                order_qty = 0.00M,
                come_num = 0.00M,
                memo = dto.memo,//备注
                real_qty = dto.real_qty,//单位数量(h)		
                send_qty = dto.send_qty,
                sheet_no = sheetNo,//单据编号-必填    
                sub_amt = dto.sub_amt,//金额	(h)		
                tax = dto.tax,//税率	(h)	
                valid_price = dto.valid_price,//批发价
                sale_price = dto.sale_price,//单位零售价
                orgi_price = dto.orgi_price,//单位原价

                num1 = dto.num1, //箱规                
                produce_date = dto.produce_date,//生产日期  
                valid_date = dto.valid_date,//保质日期
                cost_price = dto.cost_price,//成本价
                package_ratio = dto.package_ratio,
                item_subno = dto.item_subno,//款号
            };
            return ret;
        }
    }
}
