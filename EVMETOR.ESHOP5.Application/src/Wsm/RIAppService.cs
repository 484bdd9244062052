/*
 * Implements the wholesale return ("RI") sheet service as a set of overrides on
 * BaseFSBusinessAppService, working on t_wm_sheet_master and t_wm_sheet_detail rows. Item lookups
 * are turned into detail or item DTOs, filled with base, retail and average-cost prices, and their
 * line amounts are recalculated when quantity, price or amount is edited. Master entities are
 * built for create, update, stop and approve, and the resulting values are copied back into the
 * caller's DTO. Receipts are rendered as HTML, either standard or a custom layout chosen by a
 * setting, or as Bluetooth text. Sheet details are read with a SQL query that yields one row per
 * barcode quantity record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.BLL;
using t_sys_customer = EVMETOR.ISHOP4.MODEL.t_sys_customer;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发退货相关应用服务
    /// </summary>
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        #region Member Variable
        /// <summary>
        /// Settings service; CreatePosPrintContent and the public setting properties near the end
        /// of the class read from it on every call.
        /// </summary>
        private ISSSetting _ssSetSrv;
        /// <summary>
        /// Issues new sheet numbers; CreateNewMaster asks it for an "RI" number for the operator's
        /// branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        /// <summary>
        /// Created along with each RIAppService instance through the field initializer, before the
        /// constructor body runs.
        /// </summary>
        private SOAppService _soAppSrv = new SOAppService();
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public RIAppService()
            : base(new RIValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
        }

        #region 覆盖父类方法

        /// <summary>
        /// 覆盖父类方法,用于生成条码导出的文件名
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            // Takes the base class's file name and prefixes it with "批发退货单". For example, a base
            // name of "RI0001.xls" becomes "批发退货单RI0001.xls".
            string name = base.GenerateItemBarcodeExportFileName(sheetNo);

            name = "批发退货单" + name;

            return name;
        }

        /// <summary>
        /// 覆盖父类方法，用于创建商品(FirstOrDefault)过滤商品的表达式集合
        /// </summary>
        /// <param name="dicQueryParams">查询条件集合</param>
        /// <returns>表达式集合</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Delegates to CreateBaseWhereExpr, which returns an empty list, so item entry adds no
            // extra filter of its own.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 覆盖父类方法，弥补价格信息
        /// </summary>
        /// <param name="item">商品信息</param>
        /// <param name="queryParams">查询条件</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当先操作网点</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Uses the dictionary indexer, so queryParams must contain "supplyNo" or a
            // KeyNotFoundException is thrown. The list overloads below fall back to an empty
            // string instead.
            string supplyNo = Convert.ToString(queryParams["supplyNo"]);
            //根据商品取价格
            var privceList = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            var salePriceLst = this.getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            var costPriceLst = GetAvgCost(new List<string> { item.item_no }, stockNo);
            // Each price is copied only when its lookup returned a row. An empty result leaves the
            // item's existing value unchanged, and only the first row is used if several come
            // back.
            if (privceList.Any())
            {
                item.base_price = privceList.First().price;//吊牌价
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;//零售价
            }
            if (costPriceLst.Any())
            {
                item.avg_cost = costPriceLst.First().price;//成本价
            }
        }
        #endregion

        #region 转换方法

        /// <summary>
        /// 覆盖父类方法，用于创建商品(FirstOrDefault)过滤商品的表达式集合
        /// </summary>
        /// <param name="dicQueryParams">查询条件集合</param>
        /// <returns>表达式集合</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 覆盖父类方法，用于弥补明细价格
        /// </summary>
        /// <param name="items">商品明细</param>
        public override void CompletePriceInfo(List<RIDetailDTO> items,
            string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Runs one batch lookup per price kind for all item numbers. The lines that follow
            // then match each result back to its detail by item_no.
            var itemNoLst = items.Select(p => p.item_no).ToList();
            // A missing "supplyNo" key becomes an empty string, which is passed on to GetBasePrice
            // as-is.
            string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNoLst);
            var costPriceLst = GetAvgCost(itemNoLst, stockNo);
            var salePriceLst = this.getItemPriceBase(itemNoLst, stockNo, "2");
            // First() requires every detail's item_no to appear in all three price lists. A
            // missing entry throws InvalidOperationException and stops the loop. Rows already
            // processed keep their new prices. valid_price and orgi_price both start from the base
            // price, so any discount or edit must be applied afterwards.
            items.ForEach(p =>
            {
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                p.valid_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.orgi_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
            });
        }

        /// <summary>
        /// 覆盖父类方法，弥补商品的价格信息
        /// </summary>
        /// <param name="items">商品列表</param>
        /// <param name="queryParams">查询条件</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前操作网点</param>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Same pricing as the RIDetailDTO overload, applied to InnerItemInfo rows. It has the
            // same requirement that every item_no is found in each price list.
            var itemNoLst = items.Select(p => p.item_no).ToList();
            string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = this.GetBasePrice(stockNo, supplyNo, itemNoLst);
            var costPriceLst = GetAvgCost(itemNoLst, stockNo);
            var salePriceLst = this.getItemPriceBase(itemNoLst, stockNo, "2");
            //设置价格信息
            items.ForEach(p =>
            {
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                p.valid_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.orgi_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
            });
        }

        /// <summary>
        /// 覆盖父类方法，用于创建商品(扫描查询)过滤商品的表达式集合
        /// </summary>
        /// <param name="dicQueryParams">查询条件集合</param>
        /// <returns>表达式集合</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scan lookups also go through CreateBaseWhereExpr and get no extra filter.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 覆盖父类方法，刷新明细
        /// </summary>
        /// <param name="d">批发退货明细DTO(承载数据用于更新数据)</param>
        /// <param name="freshFlag">当前明细来自何处(Edit/Scan/Item/Import)</param>
        protected override void FreshDeatil(RIDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Starts with amount = price × quantity, treating a null as 0. For example, 50 × 3
            // gives 150.
            d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            // Only an explicit refresh with a positive amount takes this branch. A null amount
            // fails the > 0 comparison, and zero or negative amounts fall through to the plain
            // recalculation at the end.
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                // The entered amount wins. Depending on bFreshWgt, one of price or quantity is
                // then solved from it.
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    // Weight-style refresh keeps the quantity and solves the price. For example,
                    // amount 120 with quantity 3 gives valid_price 40. A zero or null quantity
                    // yields a price of 0 rather than a division by zero.
                    d.valid_price = d.real_qty == 0 || d.real_qty == null ? 0 : d.sub_amt / d.real_qty;
                    return;
                }
                else
                {
                    // Otherwise the price is kept and the quantity is solved. For example, amount
                    // 120 at price 50 gives real_qty 2.4. A zero or null price yields a quantity
                    // of 0.
                    d.real_qty = d.valid_price == 0 || d.valid_price == null ? 0
                        : d.sub_amt / d.valid_price;
                    return;
                }
            }

            // Overwrites the earlier result with a nullable product. If either quantity or price
            // is null, sub_amt ends up null here rather than 0.
            d.sub_amt = d.real_qty * d.valid_price;
        }

        /// <summary>
        /// 覆盖父类方法，刷新商品
        /// </summary>
        /// <param name="d">批发退货商品DTO(承载数据用于更新数据)</param>
        /// <param name="obType">当前商品来自何处(Edit/Scan/Item)</param>
        protected override void FreshItem(RIItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Same amount, price and quantity rules as FreshDeatil, applied to the item DTO. For
            // example, a price of 50 with an entered amount of 120 and no weight flag gives
            // real_qty 2.4.
            d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    // Weight refresh keeps quantity and derives price. A zero or null quantity
                    // gives a price of 0.
                    d.valid_price = d.real_qty == 0 || d.real_qty == null ? 0 : d.sub_amt / d.real_qty;
                    return;
                }
                else
                {
                    // Non-weight refresh keeps price and derives quantity. A zero or null price
                    // gives a quantity of 0.
                    d.real_qty = d.valid_price == 0 || d.valid_price == null ? 0
                        : d.sub_amt / d.valid_price;
                    return;
                }
            }

            // Nullable multiply again, so a missing quantity or price leaves sub_amt null.
            d.sub_amt = d.real_qty * d.valid_price;
        }

        /// <summary>
        /// 覆盖父类方法，创建导入数据的过滤表达式集合(指的是通过查询条件过滤)
        /// </summary>
        /// <param name="dicQueryParams">查询条件</param>
        /// <returns>查询表达式集合</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import filtering adds no expressions here either; any query conditions in
            // dicQueryParams are not turned into filters.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 刷新导入的价格
        /// </summary>
        protected void RefreshImportPrice(RIDetailDTO detDTO, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Wraps the single detail in a list so the batch CompletePriceInfo can be reused. That
            // method sets the prices on the same object, so detDTO itself carries the new values
            // afterwards.
            List<RIDetailDTO> details = new List<RIDetailDTO>() { detDTO };

            this.CompletePriceInfo(details, stockNo, queryParams, curOperId, curBranchNo);

            detDTO = details[0];
        }

        /// <summary>
        /// Expands one distinct item into one RIItemDTO per matching barcode row. Item-level fields
        /// come from item, and barcode, colour and size come from each row. With no rows at all, or
        /// none whose item_no matches, it falls back to the single-argument Convert2ItemDTO2(item).
        /// </summary>
        protected override List<RIItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            List<RIItemDTO> retList = new List<RIItemDTO>();
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            var list = items.Where(m => m.item_no == item.item_no).ToList();
            if (list == null || list.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            list.ForEach(p =>
            {
                // valid_price applies num1 as a multiplier when present. For example, base_price
                // 100 with num1 0.8 gives 80, and a null num1 leaves it at 100. Cost comes from
                // avg_cost and spec from purchase_spec.
                retList.Add(new RIItemDTO
                {
                    item_no = item.item_no
                    ,
                    item_name = item.item_name
                    ,
                    item_subno = item.item_subno
                    ,
                    item_rem = item.item_rem
                    ,
                    unit_no = item.unit_no
                    ,
                    item_size = item.item_size
                    ,
                    spec = item.purchase_spec
                    ,
                    base_price = item.base_price
                    ,
                    tax = item.sale_tax
                    ,
                    sale_price = item.sale_price
                    ,
                    pro_code1 = item.pro_code1
                    ,
                    pro_code2 = item.pro_code2
                    ,
                    pro_code3 = item.pro_code3
                    ,
                    pro_code4 = item.pro_code4
                    ,
                    pro_code5 = item.pro_code5
                    ,
                    pro_code6 = item.pro_code6
                    ,
                    stock_type = item.stock_type
                    ,
                    stock_qty = item.stock_qty
                    ,
                    item_clsno = item.item_clsno
                    ,
                    item_brand = item.item_brand
                    ,
                    cost_price = item.avg_cost
                    ,
                    main_supcust = item.main_supcust
                    ,
                    valid_days = item.valid_days
                    ,
                    place_no = item.place_no
                    ,
                    place_name = item.place_name
                    ,
                    price = item.price
                    ,
                    valid_price = item.num1 != null ? item.base_price * item.num1 : item.base_price
                    ,
                    vip_price = item.vip_price

                    ,
                    item_barcode = p.item_barcode
                    ,
                    color_id = p.color_id
                    ,
                    color_name = p.color_name
                    ,
                    size_id = p.size_id
                    ,
                    size_name = p.size_name
                    ,
                    item_picture = item.item_picture
                    ,
                    package_ratio = item.package_ratio
                    ,
                    item_brandname = item.item_brandname
                    ,
                    item_clsname = item.item_clsname
                    ,
                    lining_no = item.lining_no
                    ,
                    lining_name = item.lining_name
                    ,
                    fabric_no = item.fabric_no
                    ,
                    fabric_name = item.fabric_name
                });
            });

            return retList;
        }

        /// <summary>
        /// 覆盖父类方法，转换为明细DTO集合
        /// </summary>
        /// <param name="items">密织箱关联像过滤后的查询集合</param>
        /// <returns>明细DTO集合</returns>
        protected override List<RIDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            #region fast
            // items.ToList() runs the incoming query first. The join below then starts from an
            // in-memory list, so LINQ to Objects performs it and enumerates the repository's class
            // and brand sets in full.
            var repository = new EvmetorRepository();
            var lst = items.ToList();

            // Both joins are left joins via into … DefaultIfEmpty(): an item with no class or
            // brand row still produces a detail, with a null class or brand name.
            var retLst = (from item in lst
                          join temp_cls in repository.t_bd_item_cls on item.item_clsno equals temp_cls.item_clsno into cls
                          from c in cls.DefaultIfEmpty()
                          join temp_bra in repository.t_bd_item_brand on item.item_brand equals temp_bra.item_brand into bra
                          from b1 in bra.DefaultIfEmpty()
                          select new RIDetailDTO
                          {
                              item_no = item.item_no   //原商品编码，用于加载明细
                              ,
                              item_name = item.item_name
                              ,
                              item_subno = item.item_subno
                              ,
                              unit_no = item.unit_no
                              ,
                              item_size = item.item_size
                              ,
                              large_qty = 0                                   //件数没有初始化
                              ,
                              real_qty = 0                                    //数量没有初始化
                              ,
                              valid_price = item.base_price
                              ,
                              num1 = 1
                              ,
                              sub_amt = 0                                   //金额没有初始化
                              ,
                              tax = item.sale_tax
                              ,
                              tax_amt = 0                                   //税额没有初始化
                              ,
                              send_qty = 0                                  //赠送数量?
                              ,
                              total_qty = 0                                   //总数量?
                              ,
                              sale_price = item.sale_price
                              ,
                              sale_amt = 0                                  //零售金额没有初始化
                              ,
                              orgi_price = item.base_price
                              ,
                              orgi_amt = 0                                  //零售金额没有初始化
                              ,
                              spec = item.purchase_spec
                              ,
                              pro_code1 = item.pro_code1
                              ,
                              pro_code2 = item.pro_code2
                              ,
                              pro_code3 = item.pro_code3
                              ,
                              pro_code4 = item.pro_code4
                              ,
                              pro_code5 = item.pro_code5
                              ,
                              pro_code6 = item.pro_code6
                              ,
                              stock_type = item.stock_type
                              ,
                              item_clsno = item.item_clsno
                              ,
                              item_clsname = c == null ? null : c.item_clsname
                              ,
                              item_brand = item.item_brand
                              ,
                              item_brandname = b1 == null ? null : b1.item_brandname
                              ,
                              cost_price = item.avg_cost
                              ,
                              main_supcust = item.main_supcust
                              ,
                              send_amt = 0                                  //零售金额没有初始化
                              ,
                              product_area = item.product_area
                              ,
                              valid_days = item.valid_days
                              ,
                              memo = ""                                     //备注默认为空
                              ,
                              package_ratio = item.package_ratio
                          });
            var details = retLst.ToList();
            return details;
            #endregion
        }

        /// <summary>
        /// 覆盖父类方法，转换为明细DTO
        /// </summary>
        /// <param name="item">密织箱关联像过滤后的查询对象</param>
        /// <returns>明细DTO</returns>
        protected override RIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Builds one detail from an item whose class and brand names are already filled in.
            // valid_price is base_price × num1 when num1 is set, otherwise base_price. num1
            // defaults to 1, while orgi_price always stays at the unscaled base price.
            return new RIDetailDTO
            {
                item_no = item.item_no                          //原商品编码，用于加载明细
                ,
                item_name = item.item_name
                ,
                item_subno = item.item_subno
                ,
                unit_no = item.unit_no
                ,
                item_size = item.item_size
                ,
                large_qty = 0                                   //件数没有初始化
                ,
                real_qty = 0                                    //数量没有初始化
                ,
                valid_price = item.num1 != null ? item.base_price * item.num1 : item.base_price
                ,
                num1 = item.num1 != null ? item.num1 : 1
                ,
                sub_amt = 0                                   //金额没有初始化
                ,
                tax = item.sale_tax
                ,
                tax_amt = 0                                   //税额没有初始化
                ,
                send_qty = 0                                  //赠送数量?
                ,
                total_qty = 0                                   //总数量?
                ,
                sale_price = item.sale_price
                ,
                sale_amt = 0                                  //零售金额没有初始化
                ,
                orgi_price = item.base_price
                ,
                orgi_amt = 0                                  //零售金额没有初始化
                ,
                spec = item.purchase_spec
                ,
                pro_code1 = item.pro_code1
                ,
                pro_code2 = item.pro_code2
                ,
                pro_code3 = item.pro_code3
                ,
                pro_code4 = item.pro_code4
                ,
                pro_code5 = item.pro_code5
                ,
                pro_code6 = item.pro_code6
                ,
                stock_type = item.stock_type
                ,
                item_clsno = item.item_clsno
                ,
                item_clsname = item.item_clsname
                ,
                item_brand = item.item_brand
                ,
                item_brandname = item.item_brandname
                ,
                cost_price = item.avg_cost
                ,
                main_supcust = item.main_supcust
                ,
                send_amt = 0                                  //零售金额没有初始化
                ,
                product_area = item.product_area
                ,
                valid_days = item.valid_days
                ,
                memo = ""                                     //备注默认为空
                ,
                place_no = item.place_no
                ,
                place_name = item.place_name
                ,
                package_ratio = item.package_ratio
                ,
                vip_price = item.vip_price

                  ,
                fabric_no = item.fabric_no
                  ,
                fabric_name = item.fabric_name
                  ,
                lining_no = item.lining_no
                  ,
                lining_name = item.lining_name
                  ,
                item_picture = item.item_picture
            };
        }

        /// <summary>
        /// 覆盖父类方法，获取合计对象
        /// </summary>
        /// <param name="details">明细</param>
        /// <returns>明细</returns>
        public override List<RIDetailDTO> GetFooterDTO(List<RIDetailDTO> details)
        {
            // Always returns exactly one footer row labelled "合计". The totals are filled only when
            // there are details.
            List<RIDetailDTO> footers = new List<RIDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal total_qty = 0;
                decimal sub_amt = 0;
                decimal sale_amt = 0;
                decimal tax_amt = 0;
                decimal orgi_amt = 0;
                decimal send_amt = 0;

                // Sums nine quantity and amount columns, counting nulls as 0. For example,
                // real_qty values 2, null and 5 give 7. Prices are not summed because they are not
                // additive.
                foreach (RIDetailDTO i in details)
                {
                    large_qty += i.large_qty.GetValueOrDefault(0);
                    real_qty += i.real_qty.GetValueOrDefault(0);
                    send_qty += i.send_qty.GetValueOrDefault(0);
                    total_qty += i.total_qty.GetValueOrDefault(0);
                    sub_amt += i.sub_amt.GetValueOrDefault(0);
                    sale_amt += i.sale_amt.GetValueOrDefault(0);
                    tax_amt += i.tax_amt.GetValueOrDefault(0);
                    orgi_amt += i.orgi_amt.GetValueOrDefault(0);
                    send_amt += i.send_amt.GetValueOrDefault(0);
                }

                footers.Add(new RIDetailDTO
                {
                    item_no = "合计"
                    ,
                    large_qty = large_qty
                    ,
                    real_qty = real_qty
                    ,
                    send_qty = send_qty
                    ,
                    total_qty = total_qty
                    ,
                    sub_amt = sub_amt
                    ,
                    sale_amt = sale_amt
                    ,
                    tax_amt = tax_amt
                    ,
                    orgi_amt = orgi_amt
                    ,
                    send_amt = send_amt
                });
            }
            // A null or empty detail list still yields a "合计" row, with every total left at the
            // DTO defaults.
            if (footers.Count == 0)
            {
                RIDetailDTO footer = new RIDetailDTO();
                footer.item_no = "合计";
                footers.Add(footer);
            }

            return footers;
        }

        /// <summary>
        /// 覆盖父类方法，创建新的批发退货实体
        /// </summary>
        /// <param name="dto">用于代码再利用</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="branchNo">网点</param>
        /// <returns>批发退货实体</returns>
        protected override t_wm_sheet_master CreateNewMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO produces a null entity, which callers must handle.
            if (dto == null)
            {
                return null;
            }
            else
            {
                t_wm_sheet_master model = new t_wm_sheet_master();
                model.branch_no = dto.branch_no;
                // The DTO's sale_man is stored as order_man and cust_no as supcust_no.
                model.order_man = dto.sale_man;
                model.memo = dto.memo;
                model.supcust_no = dto.cust_no;
                model.pay_date = dto.pay_date;
                model.oper_date = DateTime.Now;
                model.oper_id = operId;
                model.time_stamp = dto.time_stamp;
                // The sheet number is drawn from the number service under the "RI" type for the
                // operator's branchNo, not the DTO's branch_no. The operator's branch is also
                // stored as branch_flag.
                model.sheet_no = _sheetNoSrv.GetSheetNo("RI", branchNo);
                model.branch_flag = branchNo;
                // A new sheet always starts unapproved with order status Not. db_no is fixed to
                // "-" and trans_no to "RI".
                model.approve_flag = ApproveFlag.NotApproved;
                model.order_status = OrderStatus.Not;

                model.db_no = "-";
                model.trans_no = "RI";      //业务类别

                model.voucher_no = dto.voucher_no;
                model.pay_way = dto.pay_way;
                model.other1 = dto.other1;
                model.car_id = dto.car_id;

                return model;
            }
        }

        /// <summary>
        /// 覆盖父类方法，处理新增销售单时的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master">新增方法返回的销售单</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作网点编号</param>
        /// <param name="branchName">操作网点名称</param>
        protected override void DealNewReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies back what was assigned when the sheet was saved: the generated sheet number,
            // time stamp, sheet amount and print count. The operator fields come from the
            // arguments.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 覆盖父类方法，处理编辑时的主档DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update, the modifier id and date are read from the saved entity, while the
            // display name comes from the operName argument.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 覆盖父类方法，创建更新主档实体
        /// </summary>
        /// <param name="dto">主档承载对象</param>
        /// <param name="operId">操作员工号</param>
        /// <returns>更新主档实体</returns>
        protected override t_wm_sheet_master CreateUpdateMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            // Builds a partial entity holding only the editable header fields plus modifier id and
            // date. oper_id and sheet type are not set here. Any edit puts the sheet back to
            // NotApproved.
            t_wm_sheet_master model = new t_wm_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.memo = dto.memo;
            model.supcust_no = dto.cust_no;
            model.pay_date = dto.pay_date;
            model.time_stamp = dto.time_stamp;
            model.modified_id = operId;
            model.modified_date = DateTime.Now;
            model.approve_flag = ApproveFlag.NotApproved;

            model.pay_way = dto.pay_way;
            model.other1 = dto.other1;
            model.order_man = dto.sale_man;
            model.voucher_no = dto.voucher_no;
            model.car_id = dto.car_id;
            return model;
        }

        /// <summary>
        /// 覆盖父类方法，创建终止实体
        /// </summary>
        /// <param name="dto">主档DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">仓库账号</param>
        /// <returns>终止实体</returns>
        protected override t_wm_sheet_master CreateStopMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            // A stop entity carries only the sheet number, time stamp, modifier and order status
            // Stop. A null DTO yields null.
            if (dto == null)
            {
                return null;
            }
            else
            {
                t_wm_sheet_master model = new t_wm_sheet_master();
                model.sheet_no = dto.sheet_no;
                model.time_stamp = dto.time_stamp;
                model.modified_id = operId;
                model.modified_date = DateTime.Now;
                model.order_status = OrderStatus.Stop;

                return model;
            }
        }

        /// <summary>
        /// 覆盖父类方法，处理终止时的主档DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Marks the DTO as stopped and refreshes the modifier details and time stamp from the
            // stopped entity.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 覆盖父类方法，更新单据主信息(为了刷新基准信息的价格)
        /// </summary>
        /// <param name="obj">基准信息</param>
        /// <param name="loginBranchNo">当前操作网点</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The valid price is looked up with the branch and supplier from queryParams, each
            // defaulting to "" when absent. The retail price instead uses loginBranchNo, so the
            // two prices can come from different branches.
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> privceList = this.GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            List<PriceDTO> salePriceList = this.getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            // As in the single-item CompletePriceInfo, each price is assigned only when a lookup
            // row exists, and only the first row is used.
            if (privceList.Any())
            {
                obj.price = privceList.First().price;//吊牌价
            }
            if (salePriceList.Any())
            {
                obj.sale_price = salePriceList.First().price;//单品零售价
            }
        }

        /// <summary>
        /// 覆盖父类方法，根据查询条件更新库存信息
        /// </summary>
        /// <param name="obj">基础对象信息</param>
        /// <param name="loginBranchNo">当前操作网点</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Stock quantity is read for the branch named in queryParams; a missing key passes an
            // empty branch number to getBranchStockQty.
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// 覆盖父类方法，创建明细DTO中排序语句
        /// </summary>
        /// <param name="order">排序字段</param>
        /// <param name="asc">排序规则(顺逆序)</param>
        /// <returns>明细DTO的排序语句</returns>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string detailOrder = string.Empty;
            string orderByCol = string.Empty;
            // A null or empty sort key becomes "row_id", so the following check always passes and
            // the switch always runs.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    // Unlisted keys are accepted only if they name a public instance property of
                    // RIDetailDTO, and then the bare property name is emitted with no table alias.
                    // For example, "real_qty" gives "order by real_qty desc" when asc is false,
                    // which relies on the column alias in GetDetailsSqlString. An unknown key
                    // falls back to detail.row_id.
                    default: 
                        PropertyInfo sortProp = typeof(RIDetailDTO).GetProperty(order, BindingFlags.Public | BindingFlags.Instance);
                        orderByCol = sortProp != null ? sortProp.Name : "detail.row_id";
                        break;
                    case "row_id":
                    // "size_group" has no column of its own and sorts by row order.
                    case "size_group":
                        orderByCol = "detail.row_id";
                        break;
                    case "flow_id":
                        orderByCol = "detail.flow_id";
                        break;
                    case "sheet_no":
                        orderByCol = "detail.sheet_no";
                        break;
                    case "item_no":
                        orderByCol = "detail.item_no";
                        break;
                    case "item_barcode":
                        // Barcode, colour and size keys use the barcode alias, and class and brand
                        // names use cls and brand, matching the aliases in GetDetailsSqlString.
                        orderByCol = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        orderByCol = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        orderByCol = "brand.item_brandname";
                        break;
                    case "color_id":
                        orderByCol = "barcode.color_id";
                        break;
                    case "size_id":
                        orderByCol = "barcode.size_id";
                        break;
                }
            }
            // The result always starts with "order by" and is appended directly to the end of the
            // detail SQL.
            detailOrder = string.Format("order by {0} {1}", orderByCol, asc ? "asc" : "desc");
            return detailOrder;
        }
        #endregion

        #region 打印

        // 拼装多色多码的数量与金额
        private void renderPosPrintQtyAndAmtCustom(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            // Writes a nested five-column table: line number, name, quantity, price, amount.
            sb.Append("<table border=\"0\" class=\"posprint2\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:20%;\" align=\"center\">行号</td><td style=\"width:40%\" align=\"center\">品名</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");

            int rowNum = 0;
            foreach (var d in details)
            {
                // Quantity, price and amount are rounded to 2 decimals before printing and
                // totalling. For example, 1.005 prints as 1.00 under the default banker's
                // rounding. The totals are therefore sums of the rounded values.
                decimal d1 = d.real_qty.GetValueOrDefault(0);
                decimal d2 = d.valid_price.GetValueOrDefault(0);
                decimal d3 = d.sub_amt.GetValueOrDefault(0);
                decimal d4 = d.send_qty.GetValueOrDefault(0);

                d1 = Math.Round(Convert.ToDecimal(d1), 2);
                d2 = Math.Round(Convert.ToDecimal(d2), 2);
                d3 = Math.Round(Convert.ToDecimal(d3), 2);

                // Line numbers start at 1 and follow the order of the details list.
                rowNum++;
                sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:40%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                    rowNum.ToString(), d.item_name.Trim(), d1.ToString(), d2.ToString(), d3.ToString());

                qtytotal += d1;
                amttotal += d3;
            }

            // The closing row prints the running totals, which also come back to the caller
            // through the ref arguments.
            sb.AppendFormat("<tr><td>总计：</td><td></td><td align=\"right\">{0}</td><td></td><td align=\"right\">{1}</td></tr>", qtytotal.ToString(), amttotal.ToString());
            sb.Append("</table>");
        }

        /// <summary>
        /// 自定义小票样式
        /// </summary>
        public void CreatePosPrintContentCustom(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details)
        {
            // Looks up the customer record for the print branch, then for branch "0000". If
            // neither exists, it uses an empty record so that the phone, address and note lines
            // print blank.
            SYSCustomerBll sysbll = new SYSCustomerBll();
            t_sys_customer taobocus = sysbll.SelectCustomer(printDto.branchNo);
            if (taobocus == null)
            {
                taobocus = sysbll.SelectCustomer("0000");
                if (taobocus == null)
                {
                    taobocus = new t_sys_customer();
                    taobocus.tel = "";
                    taobocus.address = "";
                    taobocus.acct_no = "";
                }
            }
            StringBuilder sb = new StringBuilder();
            // The custom layout always forces a 280px table width, overriding whatever printDto
            // carried.
            printDto.tbWidth = "280px";

            //基本不变
            string tbTitle = (taobocus.name ?? "").Trim() + printDto.title.Replace("&nbsp;", "").Trim();
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + tbTitle + "</td></tr>");
            sb.Append("<tr><td align=\"left\"  colspan=\"4\">" + master.sheet_no + "</td></tr>");
            // master.oper_date.Value requires the sheet to have an operation date; a null date
            // throws InvalidOperationException.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">仓 库：</td><td style=\"width:50px;\" align=\"left\">" + master.branch_name + "</td><td style=\"width:40px;\" align=\"left\">制单日期：</td><td style=\"width:60px;\" align=\"left\">" + master.oper_date.Value.ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">客 户：</td><td style=\"width:50px;\" align=\"left\">" + System.Net.WebUtility.HtmlEncode(master.cust_name) + "</td><td style=\"width:40px;\" align=\"left\">制单人员：</td><td style=\"width:60px;\" align=\"left\">" + master.oper_name + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            decimal qtytotal = 0;
            decimal amttotal = 0;
            // The detail table fills qtytotal and amttotal, and the amount total then feeds the
            // uppercase line below.
            renderPosPrintQtyAndAmtCustom(printDto, master, details, sb, ref qtytotal, ref amttotal);
            sb.Append("</td></tr>");
            // The amount total's text is passed through MoneyToChinese for the 合计(大写) row.
            sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + amttotal.ToString().MoneyToChinese() + "</td></tr>");
            sb.Append("<tr><td  >联系电话:</td><td align=\"left\" colspan=\"3\">" + taobocus.tel + "</td></tr>");
            sb.Append("<tr><td  >地    址:</td><td align=\"left\" colspan=\"3\">" + taobocus.address + "</td></tr>");
            // The customer record's acct_no field is printed under the 温馨提示 label.
            sb.Append("<tr><td align=\"left\" valign=\"top\">温馨提示:</td><td align=\"left\" colspan=\"3\">" + taobocus.acct_no + "</td></tr>");

            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// 覆盖父类方法，拼装多色多码的数量与金额
        /// </summary>
        public override void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal qtytotal, ref decimal amttotal)
        {
            // Column layout depends on hasPriceGrant: with the grant it shows colour, size,
            // quantity, price and amount; without it only colour, size and quantity.
            sb.Append("<table border=\"0\" style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            if (hasPriceGrant)
                sb.Append("<tr><td style=\"width:20%\" align=\"center\">花色</td><td style=\"width:20%\" align=\"center\">尺码</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            else
                sb.Append("<tr><td style=\"width:30%\" align=\"center\">花色</td><td style=\"width:30%\" align=\"center\">尺码</td><td style=\"width:40%\" align=\"center\">数量</td></tr>");

            // Details are grouped by item_no, and each group gets a header row built from its
            // first line's name and number.
            var rbody = details.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList();
            foreach (var b in rbody)
            {
                sb.AppendFormat("<tr><td colspan=\"5\" style=\"width:40%\" align=\"left\">款号/名称：{0}</td></tr>", b[0].item_name + " [" + b[0].item_no + "]");

                // Within an item, lines are ordered by colour, then by size sort_no (null counts
                // as 0), then by size id.
                var body = b.OrderBy(p => p.color_id).ThenBy(p => p.sort_no ?? 0).ThenBy(p => p.size_id).ToList();
                foreach (var d in body)
                {
                    decimal d1 = d.real_qty.GetValueOrDefault(0);
                    decimal d2 = d.valid_price.GetValueOrDefault(0);
                    decimal d3 = d.sub_amt.GetValueOrDefault(0);
                    decimal d4 = d.send_qty.GetValueOrDefault(0);

                    // Quantity is converted to an integer using banker's rounding. For example,
                    // 2.5 becomes 2 and 3.5 becomes 4, so fractional quantities are printed and
                    // totalled as whole numbers.
                    d1 = Convert.ToInt32(d1);
                    d2 = Math.Round(Convert.ToDecimal(d2), 2);
                    d3 = Math.Round(Convert.ToDecimal(d3), 2);

                    if (hasPriceGrant)//有查看定价权限
                    {
                        sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:20%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                                    d.color_name, d.size_name,
                                    d1.ToString(), d2.ToString(), d3.ToString());
                    }
                    else
                    {
                        sb.AppendFormat("<tr><td style=\"width:30%\" align=\"left\">{0}</td><td style=\"width:30%\" align=\"left\">{1}</td><td style=\"width:40%\" align=\"right\">{2}</td></tr>",
                                    d.color_name, d.size_name, d1.ToString());
                    }
                    // Amounts are added to amttotal even when the price columns are hidden.
                    qtytotal += d1;
                    amttotal += d3;
                }
            }

            sb.Append("</table>");
        }

        /// <summary>
        /// 覆盖父类方法，生成打印内容样式
        /// </summary>
        /// <param name="printDto">打印配置</param>
        /// <param name="master">单据主对象</param>
        /// <param name="details">单据明细</param>
        /// <param name="currentOperId">当前操作人</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, string currentOperId = "")
        {
            //是否是自定义小票
            if (_ssSetSrv.IsWSPOSPrintSpec())
            {
                // When the WS POS print setting is on, the custom layout replaces the standard one
                // entirely; nothing below runs.
                CreatePosPrintContentCustom(printDto, master, details);//收银打印样式定制
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // master.sheet_no, master.cust_name and master.branch_name are trimmed without null
            // checks, so all three must be set. voucher_no may be null and prints as empty.
            sb.Append("<tr><td  colspan=\"2\">No:" + master.sheet_no.Trim() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">原单号:" + (master.voucher_no ?? "").Trim() + "</td></tr>");
            // The customer name and the memo are the only values HTML-encoded before going into
            // the markup.
            sb.Append("<tr><td  colspan=\"2\">客户:" + System.Net.WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">发货仓库:" + master.branch_name.Trim() + "</td></tr>");
            // A missing approval date prints as an empty string; otherwise the default DateTime
            // text is used.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + master.confirm_manName + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + master.oper_name + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            decimal tQty = 0;
            decimal tAmt = 0;
            // Uses this class's private renderPosPrintQtyAndAmt. The totals it returns through
            // tQty and tAmt fill the two summary rows below.
            renderPosPrintQtyAndAmt(printDto, master, details, sb, ref tQty, ref tAmt);
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  >数量合计:</td><td align=\"right\">" + tQty.ToString() + "</td></tr>");
            sb.Append("<tr><td  >金额合计:</td><td align=\"right\">" + tAmt.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// 覆盖父类方法，创建蓝牙打印内容
        /// </summary>
        /// <param name="master">单据主香橼</param>
        /// <param name="details">单据明细</param>
        /// <returns>打印内容</returns>
        public override string CreateBluetoothPrintContent(RIMasterDTO master, List<RIDetailDTO> details)
        {
            // The content is built as bytes from BluetoothPrintHelper.GetText and decoded as UTF-8
            // at the end, so every piece must come through that helper.
            List<byte> contentBytes = new List<byte>();
            BluetoothPrintHelper bluetoothHelper = new BluetoothPrintHelper();

            contentBytes.AddRange(bluetoothHelper.GetText("批发退货单\n"));

            StringBuilder headerBuilder = new StringBuilder();

            headerBuilder.Append(bluetoothHelper.DashLine2);

            headerBuilder.Append("No:" + master.sheet_no + "\n");

            // An empty voucher number still prints the "原单号:" label, followed only by a newline.
            headerBuilder.Append("原单号:" + (string.IsNullOrEmpty(master.voucher_no) ? "\n" : master.voucher_no.Trim() + "\n"));
            headerBuilder.Append("客户:" + master.cust_name.Trim() + "\n");
            headerBuilder.Append("审核时间:" + (!master.work_date.HasValue ? ""
                                               : master.work_date.ToString()) + "\n");
            headerBuilder.Append("审核人:" + master.confirm_manName + "\n");
            headerBuilder.Append("制单人:" + master.oper_name + "\n");
            headerBuilder.Append("打印时间:" + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            headerBuilder.Append(bluetoothHelper.DashLine2);

            contentBytes.AddRange(bluetoothHelper.GetText(headerBuilder.ToString()));

            decimal qtyTotal = 0;
            decimal amtTotal = 0;


            contentBytes.AddRange(bluetoothHelper.GetText("款号/品名\t\t" + "数量".PadLeft(8)
                                                                       + "金额".PadLeft(8) + "\n"));

            foreach (var item in details)
            {
                decimal itemReal_qty = item.real_qty.GetValueOrDefault(0);
                decimal itemValid_price = item.valid_price.GetValueOrDefault(0);
                decimal itemSub_amt = item.sub_amt.GetValueOrDefault(0);
                decimal itemSend_qty = item.send_qty.GetValueOrDefault(0);
                contentBytes.AddRange(bluetoothHelper.GetText(item.item_no + "/" + item.item_name + "\n"));

                string reQty = Math.Round(Convert.ToDecimal(itemReal_qty), 2).ToString();

                // A gift quantity is shown in brackets next to the sold quantity and is also added
                // to qtyTotal. For example, real 3 with gift 1 prints "3(赠:1)" and adds 4. The
                // HTML receipt adds only the sold quantity.
                if (itemSend_qty > 0)
                {
                    reQty += string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(itemSend_qty), 2).ToString().Trim());
                    qtyTotal += Math.Round(Convert.ToDecimal(itemSend_qty), 2);
                }
                // The quantity and amount are each right-aligned to 10 characters after tabs,
                // under the header padded to 8.
                contentBytes.AddRange(bluetoothHelper.GetText("         \t\t" + reQty.PadLeft(10)
                                        + Math.Round(Convert.ToDecimal(itemSub_amt), 2).ToString().Trim().PadLeft(10) + "\n"));

                // Totals accumulate the values rounded to 2 decimals, the same figures that were
                // printed.
                qtyTotal += Math.Round(Convert.ToDecimal(itemReal_qty), 2);
                amtTotal += Math.Round(Convert.ToDecimal(itemSub_amt), 2);
            }
            contentBytes.AddRange(bluetoothHelper.GetText(bluetoothHelper.DashLine2));

            contentBytes.AddRange(bluetoothHelper.GetText("合计数量:\t\t" + qtyTotal.ToString().PadLeft(20).PadLeft(20) + "\n"));
            contentBytes.AddRange(bluetoothHelper.GetText("合计金额:\t\t" + amtTotal.ToString().PadLeft(20) + "\n"));

            contentBytes.AddRange(bluetoothHelper.GetText("备注:" + master.memo + "\n\n\n"));

            // Decodes the collected bytes as UTF-8 text for the return value.
            string strBody = System.Text.Encoding.UTF8.GetString(contentBytes.ToArray());

            return strBody;
        }

        /// <summary>
        /// 拼装多色多码的数量与金额
        /// </summary>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details,
                                                        StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            // Writes each detail as two rows: the item number and name across all columns, then
            // price, quantity and amount right-aligned.
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:25%\" align=\"right\">数量</td><td style=\"width:30%\" align=\"right\">金额</td></tr>");
            foreach (var d in details)
            {
                decimal d1 = d.real_qty.GetValueOrDefault(0);
                decimal d2 = d.valid_price.GetValueOrDefault(0);
                decimal d3 = d.sub_amt.GetValueOrDefault(0);
                decimal d4 = d.send_qty.GetValueOrDefault(0);
                sb.AppendFormat("<tr><td  colspan=\"4\" align=\"left\">{0}/{1}</td></tr>",
                    d.item_no.Trim(), d.item_name.Trim());
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>",
                    Math.Round(Convert.ToDecimal(d2), 2).ToString().Trim());
                sb.AppendFormat("<td  align=\"right\">{0}", Math.Round(Convert.ToDecimal(d1), 2).ToString().Trim());

                // A positive gift quantity is shown in brackets after the quantity but is not
                // added to qtytotal.
                if (d4 > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(d4), 2).ToString().Trim());
                }
                sb.Append("</td>");
                sb.AppendFormat("<td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(d3), 2).ToString().Trim());
                sb.Append("</td></tr>");
                // Totals sum values rounded to 2 decimals, matching what was printed.
                qtytotal += Math.Round(Convert.ToDecimal(d1), 2);
                amttotal += Math.Round(Convert.ToDecimal(d3), 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// 拼装数量
        /// </summary>
        private void renderPosPrintQty(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details,
                                                        StringBuilder sb, ref decimal total)
        {
            // Quantity-only variant: a name row per detail followed by the quantity, plus any
            // bracketed gift quantity. Only the sold quantity goes into total.
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">款号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            foreach (var d in details)
            {
                decimal d1 = d.real_qty.GetValueOrDefault(0);
                decimal d2 = d.valid_price.GetValueOrDefault(0);
                decimal d3 = d.sub_amt.GetValueOrDefault(0);
                decimal d4 = d.send_qty.GetValueOrDefault(0);
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>",
                    d.item_no.Trim(), d.item_name.Trim());
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(d1), 2).ToString().Trim());
                if (d4 > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(d4), 2).ToString().Trim());
                }

                sb.Append("</td></tr>");
                total += Math.Round(Convert.ToDecimal(d1), 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// 拼装金额
        /// </summary>
        private void renderPosPrintAmt(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details,
                                                        StringBuilder sb, ref decimal total)
        {
            // Amount-only variant: a name row per detail, then price and amount. Only the amount
            // goes into total.
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            foreach (var d in details)
            {
                decimal d2 = d.valid_price.GetValueOrDefault(0);
                decimal d3 = d.sub_amt.GetValueOrDefault(0);
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", d.item_no.Trim(), d.item_name.Trim());
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>"
                     , Math.Round(Convert.ToDecimal(d2), 2).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(d3), 2).ToString().Trim());
                total += Math.Round(Convert.ToDecimal(d3), 2);
            }
            sb.Append("</table>");
        }
        #endregion

        #region 保存
        /// <summary>
        /// 创建明细对象
        /// </summary>
        /// <param name="sheetNo">单据编码</param>
        /// <param name="dto">明细DTO</param>
        /// <returns>返回明细对象</returns>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, RIDetailDTO dto)
        {
            // Maps a detail DTO to its table row under the given sheet number. order_qty and
            // come_num always start at 0, and prices, num1, dates, cost and item_subno are copied
            // as-is.
            return new t_wm_sheet_detail
            {
                flow_id = dto.flow_id
              ,
                row_id = dto.row_id
              ,
                item_no = dto.item_no
              ,
                large_qty = dto.large_qty
              ,
                order_qty = 0
              ,
                come_num = 0
              ,
                memo = dto.memo
              ,
                real_qty = dto.real_qty
              ,
                send_qty = dto.send_qty
              ,
                sheet_no = sheetNo
              ,
                sub_amt = dto.sub_amt
              ,
                tax = dto.tax
              ,
                valid_price = dto.valid_price
              ,
                sale_price = dto.sale_price
              ,
                orgi_price = dto.orgi_price
              ,
                num1 = dto.num1
              ,
                produce_date = dto.produce_date                         //生产日期
              ,
                valid_date = dto.valid_date                            //有效日期
              ,
                cost_price = dto.cost_price //成本价
              ,
                package_ratio = dto.package_ratio
              ,
                item_subno = dto.item_subno //副号
            };
        }

        /// <summary>
        /// 覆盖父类方法，创建审核主档实体
        /// </summary>
        /// <param name="dto">主档DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">当前操作网点</param>
        /// <returns>审核主档实体</returns>
        protected override t_wm_sheet_master CreateApproveMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            // The approval entity carries the header fields together with approver operId,
            // work_date set to now and approve_flag Approved. oper_id is taken from the DTO so the
            // original maker is kept. A null DTO yields null.
            if (dto == null)
            {
                return null;
            }
            else
            {
                t_wm_sheet_master model = new t_wm_sheet_master();
                model.sheet_no = dto.sheet_no;
                model.branch_no = dto.branch_no;
                model.supcust_no = dto.cust_no;
                model.voucher_no = dto.voucher_no;
                model.pay_way = dto.pay_way;
                model.pay_date = dto.pay_date;
                model.order_man = dto.sale_man;
                model.time_stamp = dto.time_stamp;
                model.confirm_man = operId;
                model.oper_id = dto.oper_id;
                model.work_date = DateTime.Now;
                model.approve_flag = ApproveFlag.Approved;
                model.car_id = dto.car_id;//VIP卡 

                return model;
            }
        }

        /// <summary>
        /// 覆盖父类方法，处理审核单据时返回的DTO
        /// </summary>
        /// <param name="mstDTO">审核单据后的返回对象</param>
        /// <param name="master">操作数据库实体</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作网点编号</param>
        protected override void DealApproveReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the approval time, approver and new time stamp into the DTO and flags it
            // approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        /// <summary>
        /// Each of these properties reads the setting anew on every access; nothing is cached in
        /// this class.
        /// </summary>
        public string VipManageByArea { get { return _ssSetSrv.VipManageByArea(); } }

        public bool Iswmusevip { get { return _ssSetSrv.Iswmusevip(); } }//门店销售尝试VIP认证

        public bool PromptPriceBelowCost { get { return _ssSetSrv.PromptPriceBelowCost(); } }//销售时价格低于成本价提示

        public bool RIBySO { get { return _ssSetSrv.RIBySO(); } }//销售参数(批发拿货单付款方式)

        public bool PayAfterApprove { get { return _ssSetSrv.PayAfterApprove(); } }//销售参数(销售单付款审核后方可提交)

        /// <summary>
        /// Returns an empty list and ignores dicQueryParams. All four Create*WhereExpr overrides
        /// above therefore add no filter expressions for wholesale returns.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            return whereExprs;
        }

        #region Get

        /// <summary>
        /// 获取明细DTO(供前台显示)
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页尺寸</param>
        /// <param name="total">返回总的页数</param>
        /// <returns>明细数据集合</returns>
        public List<RIDetailDTO> GetDetails(string sheetNo,
            string branchNo, int? pageIndex, int? pageSize, out int total)
        {

            #region 参数验证
            // A null or empty sheet number is rejected. A null pageIndex or pageSize skips its
            // range check, while a given index must be ≥ 0 and a given size > 0.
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
            #endregion

            List<RIDetailDTO> details = new List<RIDetailDTO>();

            // Loads the raw rows through the base class's GetInnerDetails and converts them with
            // GetDetailDTO. A null or empty conversion result yields an empty list rather than
            // null.
            var innerDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var ret = GetDetailDTO(innerDetails, branchNo);
            if (ret != null && ret.Any())
            {
                details.AddRange(ret);
            }

            return details;
        }

        /// <summary>
        /// 取得明细DTO(支持排序)
        /// </summary>
        /// <param name="sheetNo">单据编码</param>
        /// <param name="branchNo">网点编码</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页尺寸</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">排序规则(顺序逆序)</param>
        /// <param name="total">返回总的页数</param>
        /// <returns>明细DTO集合</returns>
        public List<RIDetailDTO> GetDetails(string sheetNo,
            string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {

            #region 参数验证
            // Same argument rules as the unsorted overload: non-empty sheet number, pageIndex ≥ 0
            // and pageSize > 0 when given.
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
            #endregion
            #region run
            List<RIDetailDTO> details = new List<RIDetailDTO>();

            // The sort key and direction are passed to the base query, and OrderByDetailDTOList
            // then sorts the returned list in memory as well. That second sort only reorders the
            // rows already in this page.
            var innerDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var ret = GetDetailDTO(innerDetails, branchNo);
            if (ret != null && ret.Any())
            {
                details.AddRange(ret);
            }
            //排序
            details = OrderByDetailDTOList(details)(sort)(asc);
            return details;
            #endregion
        }

        /// <summary>
        /// 获取明细DTO的select的sql语句
        /// </summary>
        /// <param name="dicParams">明细DTO的select的sql语句参数</param>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="orderBy">排序语句</param>
        /// <returns>明细DTO的select的sql语句</returns>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            // The only parameter the text references is @sheetNo, which the caller must bind. The
            // orderBy clause is appended raw after the query.
            StringBuilder sb = new StringBuilder();
            // Produces one row per detail and barcode-quantity record, with real_qty taken from
            // the barcode quantity. sub_amt = price × qty. tax_amt extracts tax from a
            // tax-inclusive amount: 113 at 0.13 gives 113 × 0.13 / 1.13 = 13, and untaxed_income
            // gives 100. The voucher join shows how much of the referenced sheet's line remains:
            // 10 − 4 gives 6, and 3 − 5 is floored to 0. The target join takes max(place_no), so
            // each barcode gets at most one location.
            sb.Append(@"
               SELECT detail.flow_id,detail.item_no,BD.item_name,BD.item_size,bd.item_subno,bd.item_supcust,
                        ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
                        ISNULL(stock.avg_cost,0.00) AS cost_price,bd.package_ratio,detail.valid_price,detail.orgi_price,bd.vip_price,bd.purchase_spec,bd.unit_no,ISNULL(barcodeQty.qty,0.00) AS real_qty,
                        detail.row_id,detail.sheet_no,detail.memo,detail.sale_price,(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,detail.tax,detail.num1,
                        (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1 + detail.tax)) AS tax_amt,
                        (ISNULL(barcodeQty.qty,0.00) * ISNULL(detail.sale_price,0.00)) AS sale_amt,(ISNULL(barcodeQty.qty,0.00) * ISNULL(detail.orgi_price,0.00)) AS orgi_amt,bd.item_clsno,cls.item_clsname,bd.item_brand,
                        brand.item_brandname,bd.main_supcust,isnull(target.place_no,'') AS place_no,isnull(place.place_name,'') AS place_name,barcode.item_barcode,barcode.color_id,barcode.size_id,color.color_name,size.size_name,ISNULL(bd.lining_no,'') AS lining_no,ISNULL(bd.fabric_no,'') AS fabric_no,
                        ISNULL(lining.lining_name,'') AS lining_name,ISNULL(fabric.fabric_name,'') AS fabric_name,bd.item_picture,ISNULL(voucher.real_qty,0.00) AS orgi_real_qty,
                        (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)/(1+detail.tax)) AS untaxed_income,(detail.cost_price * ISNULL(barcodeQty.qty,0.00)) AS cost_amt,bd.product_area,ISNULL(stock.stock_qty,0.00) AS stock_qty, bd.valid_days,bd.stock_type,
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
                --LEFT JOIN t_im_barcode_stock barcodeStock ON master.branch_no = barcodeStock.branch_no AND barcode.item_barcode = barcodeStock.item_barcode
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
            // An empty orderBy leaves the query unordered; otherwise the text from
            // CreateDetailDTOOrderBy is appended as-is.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sb.Append(orderBy);
            }

            return sb.ToString();
        }

        #endregion

        #region Barcode
        /// <summary>
        /// 覆盖父类方法，刷新条码明细
        /// </summary>
        /// <param name="bdTable">条码明细，用于刷新</param>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // Rewrites each barcode row in place: real_qty takes the value read from "qty", and
            // sub_amt is that quantity times valid_price. For example, qty 4 at price 25 gives
            // sub_amt 100. The "real_qty", "sub_amt" and "tax" values are read here but not used
            // in the result.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                var r = bdTable.Rows[i];
                var d1 = SIConverter.TryDec(r["real_qty"], 1);
                var d2 = SIConverter.TryDec(r["qty"], 0);
                var d3 = SIConverter.TryDec(r["sub_amt"], 0);
                var d4 = SIConverter.TryDec(r["tax"], 0);
                var d5 = SIConverter.TryDec(r["valid_price"], 0);

                r["real_qty"] = d2;
                r["sub_amt"] = d2 * d5;
            }
        }

        /// <summary>
        /// 覆盖父类方法，判断明细的内容是否发生改变
        /// </summary>
        /// <param name="originModel">原始明细实体对象</param>
        /// <param name="model">明细实体对象</param>
        /// <returns>明细的内容是否发生改变</returns>
        protected override bool CheckSheetDetailChange(t_wm_sheet_detail originModel, t_wm_sheet_detail model)
        {
            // Reports a change on the first difference among item_no, valid_price, real_qty, memo
            // and num1. Nullable values compare equal only when both are null or both hold the
            // same number, so null versus 0 counts as a change. A difference only in sub_amt or
            // orgi_price is not reported.
            if (originModel.item_no != model.item_no)
            {
                return true;
            }

            decimal? ori = originModel.valid_price;
            decimal? cur = model.valid_price;
            if (ori != cur)
            {
                return true;
            }
            ori = originModel.real_qty;
            cur = model.real_qty;
            if (ori != cur)
            {
                return true;
            }
            if (originModel.memo != model.memo)
            {
                return true;
            }
            ori = originModel.num1;
            cur = model.num1;
            if (ori != cur)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 覆盖父类方法，创建更新明细
        /// </summary>
        /// <param name="originModel">明细实体对象</param>
        /// <param name="model">原始明细实体对象</param>
        /// <returns>返回的明细</returns>
        protected override t_wm_sheet_detail CreateUpdateDetail(t_wm_sheet_detail originModel, t_wm_sheet_detail model)
        {
            // Writes the new values onto originModel itself and returns that same instance. The
            // caller's original row therefore changes too, including sub_amt and orgi_price, which
            // CheckSheetDetailChange does not compare.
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
    }
}
