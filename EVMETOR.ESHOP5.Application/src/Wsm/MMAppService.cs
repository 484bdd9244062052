/*
 * Serves the "MM" sheet type stored in t_wm_sheet_master and t_wm_sheet_detail by overriding hooks
 * of a generic base sheet service: turning DTOs into master and detail entities, filling line
 * prices, item data and stock, recalculating amounts and building a totals footer. Before a sheet
 * is saved, every line's sub_amt is reset to price × quantity. A new master gets its number from
 * the sheet number service, and CreateExtensionDetail copies detail flow_ids onto the DTOs to
 * build extension rows holding member, area and delivery data. On reading, BindDetailDtos pairs
 * stored lines with those extension rows by flow_id, CompleteItemInfo and CompleteItemStock fill
 * item and stock fields, and CompleteDeliveryTimeInfo can replace the list with delivery times
 * matched by plan_id.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService : BaseBusinessAppService<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO
        , BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Backs the SOBySS, PayAfterApprove, SSValidDay, AutoCalcPrice and SODisplayPresale
        /// properties; each property read calls this service again, so nothing is cached here.
        /// </summary>
        private ISSSetting _ssSetSrv;
        /// <summary>
        /// CreateNewMaster uses this to number every new sheet with the "MM" type code and the
        /// caller's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Backs PayValidDay only.
        /// </summary>
        private IPOSetting _poSetSrv;
        private IOperGrantService _grantSrv;
        private MMValidator _mmValidator = new MMValidator();

        /// <summary>
        /// Every instance builds its own concrete service objects here instead of receiving them,
        /// so two MMAppService instances never share them.
        /// </summary>
        public MMAppService()
            : base(new MMValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _poSetSrv = new POSetting();
            _grantSrv = new OperGrantService();
        }

        #region override父类

        /// <summary>
        /// Runs before a new sheet is stored. Each detail's sub_amt is overwritten with valid_price
        /// × real_qty, counting a missing price or quantity as 0 (price 2.5 with a null qty gives
        /// 0). Only after that does the base step run, so it sees the recomputed amounts.
        /// </summary>
        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, String operId, String branchNo)
        {
            #region 合计金额
            foreach (var detail in details)
            {
                detail.sub_amt = (detail.valid_price ?? 0) * (detail.real_qty ?? 0);
            }
            #endregion

            //保存原单
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same recomputation as for new sheets to the full detail list and to the
        /// added and updated subsets. Deleted lines are passed on untouched.
        /// </summary>
        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details,
                                                 List<t_wm_sheet_detail> addedDetails,
                                                 List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails,
                                                 String operId, String branchNo)
        {
            #region 合计金额
            // A null added or updated list is replaced with an empty one, so the loops below can
            // enumerate it and the base step receives an empty list instead of null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }
            foreach (var detail in details)
            {
                detail.sub_amt = (detail.valid_price ?? 0) * (detail.real_qty ?? 0);
            }
            // Each list is recomputed separately, so a line's amount is right whichever of the
            // lists the base step reads it from.
            foreach (var detail in addedDetails)
            {
                detail.sub_amt = (detail.valid_price ?? 0) * (detail.real_qty ?? 0);
            }
            foreach (var detail in updatedDetails)
            {
                detail.sub_amt = (detail.valid_price ?? 0) * (detail.real_qty ?? 0);
            }
            #endregion

            //保存原单
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Item entry, item selection, scanning and data import (this method and the three like it
        /// below) all filter items with the same CreateBaseWhereExpr conditions, so changing that
        /// filter changes all four lookups at once.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills one item's base, sale and average-cost prices. Unlike the list overloads, it reads
        /// queryParams["supplyNo"] directly and casts it to String, so the key must be present (the
        /// dictionary throws KeyNotFoundException otherwise) and must hold a string or null. Each
        /// price is taken from the first returned entry and is left unchanged when a lookup returns
        /// nothing.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, String stockNo, Dictionary<String, Object> queryParams,
                                                  String curOperId, String curBranchNo)
        {
            #region 设置价格信息
            //供应单位编号
            String supplyNo = (String)queryParams["supplyNo"];
            //查基础价
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = this.GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            // The sale price lookup uses price type code "2" for the same stock number.
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            //查均价
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> costPriceLst = this.GetAvgCost(new List<string> { item.item_no }, stockNo);
            // Each list was queried for this single item only, so its first entry is that item's
            // price.
            if (priceLst.Any())
            {
                item.base_price = priceLst.First().price;
            }
            //销售价
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
            //设置成本均价
            if (costPriceLst.Any())
            {
                item.avg_cost = costPriceLst.First().price;
            }
            #endregion
        }

        /// <summary>
        /// Uses the same shared filter as item entry.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills prices for a batch of sheet lines with one lookup per price kind instead of one
        /// per line; a missing "supplyNo" parameter becomes an empty string. Every line's item_no
        /// must have an entry in all three returned lists, because First with a predicate throws
        /// InvalidOperationException when nothing matches.
        /// </summary>
        public override void CompletePriceInfo(List<MMDetailDTO> items, String stockNo, Dictionary<string, object> queryParams,
                                               String curOperId, String curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            String supplyNo;
            if (queryParams.ContainsKey("supplyNo"))
            {
                supplyNo = Convert.ToString(queryParams["supplyNo"]);
            }
            else
            {
                supplyNo = "";
            }
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = this.GetBasePrice(stockNo, supplyNo, itemNos);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> costPriceLst = this.GetAvgCost(itemNos, stockNo);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            // The lines are changed in place; the list itself is not replaced.
            items.ForEach(p =>
            {
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
                // The price the line already carries becomes its original price. For example,
                // real_qty 3 and valid_price 4 give orgi_price 4 and orgi_amt 12.
                p.orgi_price = p.valid_price;
                p.orgi_amt = p.real_qty * p.orgi_price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                // Amounts use lifted nullable multiplication, so a null quantity or price yields a
                // null amount, not 0; real_qty 3 × sale_price 5 gives sale_amt 15.
                p.sale_amt = p.real_qty * p.sale_price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
                p.cost_amt = p.real_qty * p.cost_price;
            });
        }

        /// <summary>
        /// Applies the same batch pricing as the MMDetailDTO overload to item picker rows. The same
        /// rule holds: every item_no needs an entry in all three price lists.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, String stockNo, Dictionary<string, object> queryParams,
                                               String curOperId, String curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            String supplyNo;
            if (queryParams.ContainsKey("supplyNo"))
            {
                supplyNo = Convert.ToString(queryParams["supplyNo"]);
            }
            else
            {
                supplyNo = "";
            }
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = this.GetBasePrice(stockNo, supplyNo, itemNos);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> costPriceLst = this.GetAvgCost(itemNos, stockNo);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.orgi_price = p.valid_price;
                p.orgi_amt = p.real_qty * p.orgi_price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                p.sale_amt = p.real_qty * p.sale_price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
                p.cost_amt = p.real_qty * p.cost_price;
            });
        }

        /// <summary>
        /// Uses the same shared filter as item entry.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>>
            CreateScanWhereExpr(Dictionary<String, Object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Recalculates a detail line after an edit. When bFreshItem is set and decFreshAmt is
        /// positive, the entered amount becomes sub_amt, and the code solves either the price (when
        /// bFreshWgt is set) or the quantity from it. Otherwise sub_amt is rebuilt from quantity
        /// and price.
        /// </summary>
        protected override void FreshDeatil(MMDetailDTO d, Boolean bFreshItem, Decimal? decFreshAmt, Boolean bFreshWgt)
        {
            //刷新合计
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (bFreshItem)
            {
                //修改小计
                if (decFreshAmt != null && decFreshAmt > 0)
                {
                    // Example: decFreshAmt 30 with real_qty 4 and bFreshWgt set gives valid_price
                    // 7.5. With valid_price 5 and bFreshWgt false it gives real_qty 6.
                    d.sub_amt = decFreshAmt;
                    //修改商品量
                    if (bFreshWgt)
                    {
                        //销售价
                        d.valid_price = d.real_qty == 0 ? 0 : d.sub_amt / d.real_qty;
                        // Returning here keeps the entered amount; falling through to the last
                        // line would recompute sub_amt from the solved price.
                        return;
                    }
                    //修改销售价
                    d.real_qty = d.valid_price == 0 ? 0 : d.sub_amt / d.valid_price;
                    // A zero price yields quantity 0 instead of dividing by zero.
                    return;
                }
            }
            // Reached when bFreshItem is false or no positive amount was entered. This product is
            // lifted, so it is null when either operand is null, and it replaces the
            // zero-defaulted value computed at the top.
            d.sub_amt = d.real_qty * d.valid_price;
        }

        /// <summary>
        /// Performs the same recalculation as FreshDeatil for item picker rows; a change to one
        /// needs the same change in the other to keep lines and picker rows consistent.
        /// </summary>
        protected override void FreshItem(MMItemDTO d, Boolean bFreshItem, Decimal? decFreshAmt, Boolean bFreshWgt)
        {
            //刷新合计
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (bFreshItem)
            {
                //修改小计
                if (decFreshAmt != null && decFreshAmt > 0)
                {
                    // Example: decFreshAmt 20 with real_qty 8 and bFreshWgt set gives valid_price
                    // 2.5.
                    d.sub_amt = decFreshAmt;
                    //修改商品量
                    if (bFreshWgt)
                    {
                        //销售价
                        d.valid_price = d.real_qty == 0 ? 0 : d.sub_amt / d.real_qty;
                        return;
                    }
                    //修改销售价
                    d.real_qty = d.valid_price == 0 ? 0 : d.sub_amt / d.valid_price;
                    return;
                }
            }
            // The result is null if real_qty or valid_price is null.
            d.sub_amt = d.real_qty * d.valid_price;
        }

        /// <summary>
        /// Uses the same shared filter as item entry.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Wraps the single sheet number in a one-element list for the base multi-sheet lookup.
        /// </summary>
        public override List<MMMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            return base.GetMasters(new List<string>() { sheetNo });
        }

        /// <summary>
        /// Converts candidate items to picker rows. The source query is materialized first, so the
        /// joins below run in memory and read each repository table they join in full.
        /// </summary>
        protected override List<MMItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            EvmetorRepository rep = new EvmetorRepository();
            var itemsLst = items.ToList();
            // Class and brand are left joins, so a missing class or brand gives an empty name.
            // t_bd_item_info is an inner join: an item with no row there is dropped, and several
            // matching rows would repeat the item.
            var joinLst = from item in itemsLst
                          join c in rep.t_bd_item_cls on item.item_clsno equals c.item_clsno into temp_cls
                          from c1 in temp_cls.DefaultIfEmpty()
                          join b in rep.t_bd_item_brand on item.item_brand equals b.item_brand into temp_bra
                          from b1 in temp_bra.DefaultIfEmpty()
                          join e in rep.t_bd_item_info on item.item_no equals e.item_no
                          select new MMItemDTO()
                          {
                              // stock_qty and cost_price fall back to 0 when the source value is
                              // missing, and cost_amt always starts at 0.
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
                              stock_qty = item.stock_qty ?? 0,
                              item_clsno = item.item_clsno,
                              item_clsname = (c1 == null ? string.Empty : c1.item_clsname),
                              item_brand = item.item_brand,
                              item_brandname = (b1 == null ? string.Empty : b1.item_brandname),
                              cost_price = item.avg_cost ?? 0,
                              cost_amt = 0,
                              main_supcust = item.main_supcust,
                              product_area = item.product_area,
                              valid_days = item.valid_days,
                              not_sale_days = item.not_sale_days,
                              place_no = item.place_no,
                              place_name = item.place_name,
                              package_ratio = e.package_ratio,
                          };
            // ToList runs the in-memory join and hands back a new list.
            return joinLst.ToList();

        }

        /// <summary>
        /// Builds a fresh detail line for an item, with quantities and amounts at 0 and num1
        /// defaulting to 1. When num1 is set, valid_price is base_price scaled by it (base_price
        /// 2.5 and num1 12 give valid_price 30), while orgi_price keeps the unscaled base_price.
        /// Without num1, valid_price equals base_price.
        /// </summary>
        protected override MMDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            MMDetailDTO detail = new MMDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                num1 = item.num1 ?? 1,
                sub_amt = 0,
                tax = item.sale_tax,
                tax_amt = 0,
                send_qty = 0,
                total_qty = 0,
                untaxed_income = 0,
                sale_price = item.sale_price,
                sale_amt = 0,
                orgi_price = item.base_price,
                orgi_amt = 0,
                spec = item.purchase_spec,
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
                cost_price = item.avg_cost ?? 0,
                cost_amt = 0,
                main_supcust = item.main_supcust,
                send_amt = 0,
                product_area = item.product_area,
                stock_qty = item.stock_qty,
                valid_days = item.valid_days,
                memo = "",
                not_sale_days = item.not_sale_days,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio
            };
            return detail;
        }

        protected override MMMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            return new MMMasterDTO();
        }

        /// <summary>
        /// Builds the totals row for a grid footer. Each numeric column is summed with nulls
        /// counted as 0, and the row is labeled "合计" in CardId. cost_price is summed like the
        /// amounts, so two lines costing 3 and 4 show 7.
        /// </summary>
        public override List<MMDetailDTO> GetFooterDTO(List<MMDetailDTO> details)
        {
            var footLst = new List<MMDetailDTO>();
            // Null and empty input both skip the sums.
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal sendQty = 0;
                decimal totalQty = 0;
                decimal stockQty = 0;
                decimal subAmt = 0;
                decimal saleAmt = 0;
                decimal taxAmt = 0;
                decimal orgiAmt = 0;
                decimal sendAmt = 0;
                decimal untaxedIncome = 0;
                decimal costPrice = 0;
                decimal costAmt = 0;
                foreach (MMDetailDTO detail in details)
                {
                    largeQty += detail.large_qty.GetValueOrDefault();
                    realQty += detail.real_qty.GetValueOrDefault();
                    sendQty += detail.send_qty.GetValueOrDefault();
                    totalQty += detail.total_qty.GetValueOrDefault();
                    stockQty += detail.stock_qty.GetValueOrDefault();
                    subAmt += detail.sub_amt.GetValueOrDefault();
                    saleAmt += detail.sale_amt.GetValueOrDefault();
                    taxAmt += detail.tax_amt.GetValueOrDefault();
                    orgiAmt += detail.orgi_amt.GetValueOrDefault();
                    sendAmt += detail.send_amt.GetValueOrDefault();
                    untaxedIncome += detail.untaxed_income.GetValueOrDefault();
                    costPrice += detail.cost_price.GetValueOrDefault();
                    costAmt += detail.cost_amt.GetValueOrDefault();
                }

                {
                    MMDetailDTO tmp = new MMDetailDTO();
                    tmp.CardId = "合计";
                    tmp.large_qty = largeQty;
                    tmp.real_qty = realQty;
                    tmp.send_qty = sendQty;
                    tmp.total_qty = totalQty;
                    tmp.stock_qty = stockQty;
                    tmp.sub_amt = subAmt;
                    tmp.sale_amt = saleAmt;
                    tmp.tax_amt = taxAmt;
                    tmp.orgi_amt = orgiAmt;
                    tmp.send_amt = sendAmt;
                    tmp.untaxed_income = untaxedIncome;
                    tmp.cost_price = costPrice;
                    tmp.cost_amt = costAmt;

                    footLst.Add(tmp);
                }
            }

            // This holds only when details is null or empty. The footer then still gets one
            // labeled row with all numbers null, so the grid always has exactly one footer row.
            if (footLst.Count == 0)
            {
                MMDetailDTO tmp = new MMDetailDTO();
                tmp.CardId = "合计";
                footLst.Add(tmp);
            }

            return footLst;
        }

        /// <summary>
        /// Maps the form to a new master entity, and a null DTO gives null. The sheet number comes
        /// from the numbering service for type "MM" and the caller's branchNo, which is also stored
        /// as branch_flag, while branch_no comes from the DTO. A new sheet starts not approved,
        /// with order status Not and the server's current time as oper_date.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(MMMasterDTO dto, String operId, String branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // The delivery area id is kept in the generic other column; db_no "-" and trans_no
            // "MM" are fixed values.
            t_wm_sheet_master m = new t_wm_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                other = dto.deliveryAreaId,
                memo = dto.memo,
                pay_date = dto.pay_date,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = this._sheetNoSrv.GetSheetNo("MM", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "MM",
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                valid_date = dto.valid_date
            };

            return m;
        }

        /// <summary>
        /// Builds one extension row per detail DTO, carrying member, address, area, delivery time
        /// and plan data. Each DTO first takes the flow_id of the entity detail with the same
        /// row_id, so the entities must already carry their flow_id; a DTO with no matching row
        /// keeps its own flow_id. Null input gives an empty list.
        /// </summary>
        public List<t_wm_sheet_detail_extension> CreateExtensionDetail(List<MMDetailDTO> detDtos, List<t_wm_sheet_detail> details)
        {
            if (detDtos == null || details == null)
            {
                return new List<t_wm_sheet_detail_extension>();
            }

            // This loop changes the caller's DTO objects themselves.
            detDtos.ForEach(u =>
            {
                var detail = details.FirstOrDefault(n => n.row_id == u.row_id);
                if (detail != null)
                {
                    u.flow_id = detail.flow_id;
                }
            });

            // Extension rows link to their details only through flow_id; BindDetailDtos matches
            // them back the same way.
            var masLst = detDtos.Select(u => new t_wm_sheet_detail_extension
            {
                flow_id = u.flow_id,
                vip_card_id = u.CardId,
                vip_name = u.VipName,
                vip_address = u.VipAddress,
                delivery_time_name = u.DeliveryTimeName,
                delivery_time = u.DeliveryTime,
                area_id = u.AreaId,
                area_name = u.AreaName,
                plan_id = u.plan_id
            }).ToList();
            return masLst;
        }

        /// <summary>
        /// Builds a partial entity for stopping a sheet. Only sheet_no, time_stamp, the modifier
        /// fields and the Stop status are set, and every other column stays at its default on this
        /// object. A null DTO gives null.
        /// </summary>
        protected override t_wm_sheet_master CreateStopMaster(MMMasterDTO dto, String operId, String branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_wm_sheet_master m = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };

            return m;
        }

        /// <summary>
        /// Marks the DTO returned to the caller as stopped, taking modified_date and time_stamp
        /// from the master passed in, so the caller holds the same values as that entity.
        /// </summary>
        protected override void DealStopReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master,String operId, string operName, String branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Sets a reference row's valid price and sale price. The valid price is looked up for the
        /// stock number in the "branchNo" parameter and the supplier, but the sale price uses
        /// loginBranchNo instead. Missing parameters become empty strings, and a price stays
        /// unchanged when no entry is found.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, String loginBranchNo,
                                                             Dictionary<String, Object> queryParams)
        {
            #region 设置价格信息
            //仓库编号
            String stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            //供应单位编号
            String supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            //查促销价并设置
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = this.GetValidPrice(stockNo, supplyNo,
                                                                                            new List<string> { obj.item_no });
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> salePriceLst = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo,
                                                                                         "2");
            //查基础价并设置
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
            #endregion
        }

        /// <summary>
        /// Reads stock for the "branchNo" parameter, or for an empty branch number when that
        /// parameter is absent.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, String loginBranchNo,
                                                             Dictionary<String, Object> queryParams)
        {
            #region 设置库存信息
            String branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
            #endregion
        }

        /// <summary>
        /// Maps a sort column name to a key selector. The base mapping is taken first and is
        /// replaced only for the names listed here, so any other name keeps the base result. Keys
        /// are returned as object, so numbers and dates are boxed.
        /// </summary>
        protected override Func<MMDetailDTO, object> CreateDetailDTOOrderBy(String order)
        {
            Func<MMDetailDTO, object> efun = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price"://销售价
                    efun = e => e.sale_price;
                    break;
                case "valid_price"://促销价
                    efun = e => e.valid_price;
                    break;
                case "sale_amt"://销售金额
                    efun = e => e.sale_amt;
                    break;
                case "send_qty": //赠品数量
                    efun = e => e.send_qty;
                    break;
                case "send_amt":
                    efun = e => e.send_amt;
                    break;
                case "stock_type":
                    efun = e => e.stock_type;
                    break;
                case "item_barcode":
                    efun = e => e.item_barcode;
                    break;
                case "num1":
                    efun = e => e.num1;
                    break;
                case "total_qty":
                    efun = e => e.total_qty;
                    break;
                case "orgi_price":
                    efun = e => e.orgi_price;
                    break;
                case "orgi_amt":
                    efun = e => e.orgi_amt;
                    break;
                case "item_clsno":
                    efun = e => e.item_clsno;
                    break;
                case "item_clsname":
                    efun = e => e.item_clsname;
                    break;
                case "item_brand":
                    efun = e => e.item_brand;
                    break;
                case "item_brandname":
                    efun = e => e.item_brandname;
                    break;
                case "main_supcust":
                    efun = e => e.main_supcust;
                    break;
                case "product_area":
                    efun = e => e.product_area;
                    break;
                case "produce_date":
                    efun = e => e.produce_date;
                    break;
                case "valid_date":
                    efun = e => e.valid_date;
                    break;
                case "stock_qty":
                    efun = e => e.stock_qty;
                    break;
                case "base_price":
                    efun = e => e.base_price;
                    break;
                case "valid_days":
                    efun = e => e.valid_days;
                    break;
                case "place_no":
                    efun = e => e.place_no;
                    break;
                case "place_name":
                    efun = e => e.place_name;
                    break;
                case "package_ratio":
                    efun = e => e.package_ratio;
                    break;
            }
            return efun;
        }

        /// <summary>
        /// Maps a DTO line to the entity row under sheetNo. order_qty and come_num are always
        /// written as 0, and sub_amt is copied as given; BeforeNewSave and BeforeUpdateSave
        /// overwrite sub_amt on the entities they receive.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(String sheetNo, MMDetailDTO dto)
        {
            var detail = new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                order_qty = 0,
                come_num = 0,
                memo = dto.memo,
                real_qty = dto.real_qty,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.valid_price,
                sale_price = dto.sale_price,
                orgi_price = dto.orgi_price,
                num1 = dto.num1,
                produce_date = dto.produce_date,
                valid_date = dto.valid_date,
                cost_price = dto.cost_price,
                package_ratio = dto.package_ratio
            };
            return detail;
        }

        #endregion

        #region 服务方法
        /// <summary>
        /// Like the settings properties below, this one queries its setting service on every read.
        /// </summary>
        public Boolean SOBySS
        {
            get
            {
                return _ssSetSrv.SOBySS();
            }
        }
        public Boolean PayAfterApprove
        {
            get
            {
                return _ssSetSrv.PayAfterApprove();
            }
        }
        /// <summary>
        /// This value comes from the purchase setting service; the other settings properties read
        /// the SS settings.
        /// </summary>
        public int PayValidDay { get { return _poSetSrv.PayValidDay(); } }

        public int SSValidDay { get { return _ssSetSrv.SSValidDay(); } }

        public Boolean AutoCalcPrice { get { return _ssSetSrv.AutoCalcPrice(); } }

        public Boolean SODisplayPresale { get { return _ssSetSrv.SODisplayPresale(); } }

        /// <summary>
        /// Returns one page of a sheet's lines as DTOs. sheetNo is required, pageIndex must be 0 or
        /// more, pageSize must be positive, and either paging value may be null. total is set by
        /// GetInnerDetails.
        /// </summary>
        public List<MMDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<MMDetailDTO> lst = new List<MMDetailDTO>();

            // Paging is applied to the stored lines before they are converted to DTOs.
            var details = this.GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var dtos = GetDetailDTO(details, branchNo);
            // A null or empty conversion result leaves the list empty, so callers never receive
            // null.
            if (dtos != null && dtos.Any())
            {
                lst.AddRange(dtos);
            }

            return lst;
        }

        /// <summary>
        /// Joins stored lines to their extension rows by flow_id, then fills item info and branch
        /// stock. Both queries are loaded in full first. Amount fields other than sub_amt, such as
        /// sale_amt and cost_amt, are not set here.
        /// </summary>
        private List<MMDetailDTO> BindDetailDtos(IQueryable<t_wm_sheet_detail> details, IQueryable<t_wm_sheet_detail_extension> extensionDetails, string warehouseNo)
        {
            List<MMDetailDTO> result = new List<MMDetailDTO>();
            List<t_wm_sheet_detail> detailList = details.ToList();
            List<t_wm_sheet_detail_extension> extensionDetailList = extensionDetails.ToList();
            detailList.ForEach(u =>
            {
                // If several extension rows share a flow_id, the first one is used.
                var detailExtension = extensionDetailList.FirstOrDefault(n => n.flow_id == u.flow_id);
                if (detailExtension == null)
                {
                    // A line without an extension row is left out of the result entirely.
                    return;
                }
                result.Add(new MMDetailDTO
                {
                    DeliveryTime = detailExtension.delivery_time,
                    DeliveryTimeName = detailExtension.delivery_time_name,
                    plan_id = detailExtension.plan_id,
                    CardId = detailExtension.vip_card_id,
                    VipName = detailExtension.vip_name,
                    VipAddress = detailExtension.vip_address,
                    AreaId = detailExtension.area_id,
                    AreaName = detailExtension.area_name,
                    valid_date = u.valid_date,
                    valid_price = u.valid_price,
                    sale_price = u.sale_price,
                    send_qty = u.send_qty,
                    cost_price = u.cost_price,
                    num1 = u.num1,
                    orgi_price = u.orgi_price,
                    produce_date = u.produce_date,
                    item_barcode = u.item_barcode,
                    package_ratio = u.package_ratio,
                    item_no = u.item_no,
                    tax = u.tax,
                    large_qty = u.large_qty,
                    real_qty = u.real_qty,
                    sub_amt = u.sub_amt,
                    memo = u.memo,
                    flow_id = u.flow_id,
                    row_id = u.row_id
                });
            });
            // The lines above carry only stored ids and values, so names, specs and stock come
            // from these calls. They edit the same DTO objects and touch different fields, so
            // their order does not matter.
            CompleteItemInfo(ref result);
            CompleteItemStock(ref result, warehouseNo);
            return result;
        }

        /// <summary>
        /// Replaces the caller's list with new DTOs that take their delivery time from
        /// deliveryTimes, matched on plan_id. Only the fields listed below are copied, so any other
        /// DTO property is left at its default, and references the caller held to the old elements
        /// no longer point into the list. A plan_id matched by several delivery time rows yields
        /// one line per match.
        /// </summary>
        public void CompleteDeliveryTimeInfo(ref List<MMDetailDTO> DetailDtos, List<t_rm_vip_delivery_time> deliveryTimes)
        {
            // DeliveryTimeName is set to the enum description of the matched delivery_time.
            var dtos = from dto in DetailDtos
                       join deliveryTime in deliveryTimes
                           on dto.plan_id equals deliveryTime.plan_id into deliveryTimeinto
                       from deliveryTimeFrom in deliveryTimeinto.DefaultIfEmpty()
                       select new MMDetailDTO
                       {
                           // Left join on plan_id: when no delivery time matches, deliveryTimeFrom
                           // is null and the line keeps its own delivery time values.
                           DeliveryTime = deliveryTimeFrom == null ? dto.DeliveryTime : deliveryTimeFrom.delivery_time,
                           DeliveryTimeName = deliveryTimeFrom == null ? dto.DeliveryTimeName : deliveryTimeFrom.delivery_time.GetEnumDescription(),
                           plan_id = dto.plan_id,
                           CardId = dto.CardId,
                           VipName = dto.VipName,
                           VipAddress = dto.VipAddress,
                           AreaId = dto.AreaId,
                           AreaName = dto.AreaName,
                           valid_date = dto.valid_date,
                           valid_price = dto.valid_price,
                           sale_price = dto.sale_price,
                           sale_amt = dto.sale_amt,
                           send_qty = dto.send_qty,
                           cost_price = dto.cost_price,
                           cost_amt = dto.cost_amt,
                           send_amt = dto.send_amt,
                           stock_type = dto.stock_type,
                           not_sale_days = dto.not_sale_days,
                           num1 = dto.num1,
                           total_qty = dto.total_qty,
                           orgi_price = dto.orgi_price,
                           orgi_amt = dto.orgi_amt,
                           orgi_large_qty = dto.orgi_large_qty,
                           orgi_real_qty = dto.orgi_real_qty,
                           orgi_send_qty = dto.orgi_send_qty,
                           item_clsno = dto.item_clsno,
                           item_clsname = dto.item_clsname,
                           item_brand = dto.item_brand,
                           item_brandname = dto.item_brandname,
                           main_supcust = dto.main_supcust,
                           product_area = dto.product_area,
                           produce_date = dto.produce_date,
                           item_barcode = dto.item_barcode,
                           stock_qty = dto.stock_qty,
                           base_price = dto.base_price,
                           valid_days = dto.valid_days,
                           place_no = dto.place_no,
                           place_name = dto.place_name,
                           package_ratio = dto.package_ratio,
                           untaxed_income = dto.untaxed_income,
                           item_no = dto.item_no,
                           item_subno = dto.item_subno,
                           item_rem = dto.item_rem,
                           item_supcust = dto.item_supcust,
                           item_name = dto.item_name,
                           item_size = dto.item_size,
                           unit_no = dto.unit_no,
                           item_price = dto.item_price,
                           spec = dto.spec,
                           tax = dto.tax,
                           pro_code1 = dto.pro_code1,
                           pro_code2 = dto.pro_code2,
                           pro_code3 = dto.pro_code3,
                           pro_code4 = dto.pro_code4,
                           pro_code5 = dto.pro_code5,
                           pro_code6 = dto.pro_code6,
                           large_qty = dto.large_qty,
                           real_qty = dto.real_qty,
                           price = dto.price,
                           sub_amt = dto.sub_amt,
                           tax_amt = dto.tax_amt,
                           memo = dto.memo,
                           combine_sta = dto.combine_sta,
                           flow_id = dto.flow_id,
                           row_id = dto.row_id
                       };
            // The ref assignment is what makes the caller see the new list; the original list
            // object is not modified.
            DetailDtos = dtos.ToList();
        }

        /// <summary>
        /// 补充商品资料信息(名称、自编码、规格、单位、类别、品牌、属性)；找不到的商品保持原样
        /// </summary>
        public void CompleteItemInfo(ref List<MMDetailDTO> DetailDtos)
        {
            // Item numbers are deduplicated so that each is sent once, and rows are loaded without
            // change tracking because they are only read. ToDictionary requires item_no to be
            // unique among the returned rows and throws ArgumentException otherwise.
            List<string> itemNos = DetailDtos.Select(u => u.item_no).Distinct().ToList();
            Dictionary<string, t_bd_item_info> items = Repository.t_bd_item_info.AsNoTracking()
                .Where(i => itemNos.Contains(i.item_no)).ToList().ToDictionary(i => i.item_no);
            // Lines are updated in place, and the ref parameter is never reassigned.
            DetailDtos.ForEach(u =>
            {
                t_bd_item_info item;
                // The null check comes first because TryGetValue throws on a null key.
                if (u.item_no == null || !items.TryGetValue(u.item_no, out item))
                {
                    return;
                }
                u.item_subno = item.item_subno;
                u.item_name = item.item_name;
                u.item_size = item.item_size;
                u.unit_no = item.unit_no;
                u.item_rem = item.item_rem;
                u.combine_sta = item.combine_sta;
                // spec is filled from the item's purchase spec.
                u.spec = item.purchase_spec;
                u.item_clsno = item.item_clsno;
                u.item_brand = item.item_brand;
                u.main_supcust = item.main_supcust;
                u.product_area = item.product_area;
                u.pro_code1 = item.pro_code1;
                u.pro_code2 = item.pro_code2;
                u.pro_code3 = item.pro_code3;
                u.pro_code4 = item.pro_code4;
                u.pro_code5 = item.pro_code5;
                u.pro_code6 = item.pro_code6;
            });
        }

        /// <summary>
        /// Sets stock_qty on every line from getBranchStockQty for warehouseNo. There is one call
        /// per line, so lines that repeat an item repeat the lookup.
        /// </summary>
        public void CompleteItemStock(ref List<MMDetailDTO> DetailDtos, String warehouseNo)
        {
            DetailDtos.ForEach(u =>
            {
                u.stock_qty = this.getBranchStockQty(u.item_no, warehouseNo);
            });
        }
        #endregion 

    }
}
