/*
 * Fills the base sheet service's hooks for sheets stored in t_wm_sheet_master and
 * t_wm_sheet_detail. It covers item lookup filters, turning item data into detail and item DTOs,
 * and keeping quantity, price and amount consistent. It also builds the partial master entities
 * for approve and stop, and the detail entities for save and update, then copies server values
 * back into DTOs. Prices come from batch lookups keyed by item_no: base price, price type "2" and
 * average cost. Print output is either HTML written into printDto.content, where a header is
 * followed by a render helper that adds up totals through ref parameters, or Bluetooth text built
 * as bytes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Settings source, created once in the constructor and shared by Iswmusevip and
        /// CreatePosPrintContent's layout choice.
        /// </summary>
        private ISSSetting _ssSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IPOSetting _poSetSrv;
        private ICustomerValidator _custValid;
        private SOAppService _soAppSrv = new SOAppService();

        /// <summary>
        /// The base class receives an SSValidator here, and the settings objects are built before
        /// any method can use them.
        /// </summary>
        public SSAppService()
            : base(new SSValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _poSetSrv = new POSetting();
            _custValid = new CustomerValidator();
        }

        /// <summary>
        /// Keeps whatever name the base class builds for the barcode export and puts the fixed
        /// wholesale-order text in front of it. No other part of the name changes.
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemBarcodeExportFileName(sheetNo);
            fileName = "批发订单" + fileName;
            return fileName;
        }

        #region 基类实现

        /// <summary>
        /// 创建【录入界面弹出商品信息窗口】的where条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The item pop-up, select, scan and import paths all return CreateBaseWhereExpr
            // unchanged, so a change there changes every one of these searches at once.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 创建【选择商品】的where条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Same filter as the pop-up window, so a selected item passes the same conditions as
            // one typed in.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scanning uses the shared base filter as well.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Keeps sub_amt, valid_price and real_qty consistent after an edit. When bFreshItem is set
        /// and decFreshAmt is positive, the given amount is kept and either the price or the
        /// quantity is derived from it, depending on bFreshWgt. In every other case the amount is
        /// recomputed from quantity times price.
        /// </summary>
        protected override void FreshDeatil(SSDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            #region 批发销售规则

            //  自由金额按照两种方式
            //  修改金额 、修改折扣

            //  两种规则
            //  1 修改输入框里的价格 后果 金额变更  自动算回积重
            //  2 数量变更 或者是手动修改了金额 价格不会变动 只影响 金额+ 积重

            #endregion

            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            // Both bFreshItem and a positive amount are needed to take the amount as given. A
            // null, zero or negative amount drops to the recompute branch, so entering 0 cannot
            // clear a line while its quantity and price stay set.
            if (bFreshItem && decFreshAmt != null && decFreshAmt > 0 && decFreshAmt.HasValue)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    // Price follows amount and quantity. For example, amount 120 with real_qty 10
                    // gives valid_price 12. A quantity of 0 gives price 0 instead of dividing by
                    // zero, and a null quantity gives a null price.
                    d.valid_price = (d.real_qty == 0) ? 0 : (((d.sub_amt == null || d.real_qty == null) ? (decimal?)null : (d.sub_amt.GetValueOrDefault() / d.real_qty.GetValueOrDefault())));
                }
                else
                {
                    // Quantity follows amount and price. For example, amount 120 with valid_price
                    // 8 gives real_qty 15. A price of 0 gives quantity 0, and a null price gives a
                    // null quantity.
                    d.real_qty = (d.valid_price == 0) ? 0 : (((d.sub_amt == null || d.valid_price == null) ? (decimal?)null : (d.sub_amt.GetValueOrDefault() / d.valid_price.GetValueOrDefault())));
                }
            }
            else
            {
                // Unlike the `?? 0` form above, this result is null when either operand is null,
                // so a line without a quantity or price ends with a null amount rather than 0.
                d.sub_amt = ((d.real_qty == null || d.valid_price == null) ? (decimal?)null : (d.real_qty.GetValueOrDefault() * d.valid_price.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// Applies FreshDeatil's rules to SSItemDTO. Given amount 50 and quantity 4 with bFreshWgt
        /// set, price becomes 12.5. Without a positive amount, sub_amt is quantity times price, or
        /// null when either is null.
        /// </summary>
        protected override void FreshItem(SSItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (bFreshItem && decFreshAmt != null && decFreshAmt > 0 && decFreshAmt.HasValue)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = (d.real_qty == 0) ? 0 : (((d.sub_amt == null || d.real_qty == null) ? (decimal?)null : (d.sub_amt.GetValueOrDefault() / d.real_qty.GetValueOrDefault())));
                }
                else
                {
                    d.real_qty = (d.valid_price == 0) ? 0 : (((d.sub_amt == null || d.valid_price == null) ? (decimal?)null : (d.sub_amt.GetValueOrDefault() / d.valid_price.GetValueOrDefault())));
                }
            }
            else
            {
                d.sub_amt = ((d.real_qty == null || d.valid_price == null) ? (decimal?)null : (d.real_qty.GetValueOrDefault() * d.valid_price.GetValueOrDefault()));
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Wraps one detail in a list so the list overload of CompletePriceInfo can fill it. That
        /// overload sets the price fields on the object itself, so the caller's detDTO carries the
        /// new prices.
        /// </summary>
        protected void RefreshImportPrice(SSDetailDTO detDTO, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<SSDetailDTO> tmp = new List<SSDetailDTO>() { detDTO };
            CompletePriceInfo(tmp, stockNo, queryParams, curOperId, curBranchNo);
            detDTO = tmp[0];
        }

        /// <summary>
        /// 获取批销单明细表，用于打印
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public DataTable GetDetailDataBySheetNo(string sheetNo)
        {
            // Passes an empty orderBy, so the SQL has no ORDER BY clause. Row order is left to the
            // database. The sheet is chosen only by the @sheetNo placeholder inside the query
            // text.
            var sqlTxt = GetDetailsSqlString(null, string.Empty, string.Empty, string.Empty);
            // The sheet number is sent as a VarChar parameter that fills @sheetNo, not pasted into
            // the SQL text.
            var sqlparams = new SqlParameter("@sheetNo", SqlDbType.VarChar) { Value = sheetNo };
            return Repository.Database.SqlQueryForDatatable(sqlTxt, CommandType.Text, sqlparams);
        }

        /// <summary>
        /// Expands one distinct item into one SSItemDTO per matching InnerItemInfo row. Item-level
        /// fields come from `item`, while barcode, color and size come from each row `p`. With no
        /// rows, or no row for this item_no, it falls back to the single-item overload. valid_price
        /// is base_price times num1 when num1 is set: base 10 with num1 12 gives 120.
        /// </summary>
        protected override List<SSItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            var retList = new List<SSItemDTO>();
            if (items == null || items.Count <= 0)
                return Convert2ItemDTO2(item);

            var resList = items.Where(m => m.item_no == item.item_no).ToList();
            if (resList == null || resList.Count <= 0)
                return Convert2ItemDTO2(item);

            resList.ForEach(p =>
            {
                retList.Add(new SSItemDTO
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
                    valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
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
                    fabric_name = item.fabric_name,
                });
            });

            return retList;
        }

        /// <summary>
        /// Builds blank detail lines for many items, with quantities and amounts at 0, num1 at 1,
        /// and valid and original price equal to base_price. Class and brand names come from left
        /// joins, so an item with no matching class or brand row gets null names rather than being
        /// dropped.
        /// </summary>
        protected override List<SSDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            #region [获取条码信息]

            // A new repository instance is created for each call. Its class and brand sets are the
            // right-hand side of the joins below.
            var dbWms = new EvmetorRepository();
            // ToList runs the query first, so the joins below run as LINQ to Objects over the
            // list, reading the class and brand sets from the repository.
            var itemList = items.ToList();

            var query = from item in itemList
                        join c in dbWms.t_bd_item_cls on item.item_clsno equals c.item_clsno into temp_cls
                        from c1 in temp_cls.DefaultIfEmpty()
                        join b in dbWms.t_bd_item_brand on item.item_brand equals b.item_brand into temp_bra
                        from b1 in temp_bra.DefaultIfEmpty()
                        select new SSDetailDTO
             {
                 item_no = item.item_no,
                 item_name = item.item_name,
                 item_subno = item.item_subno,
                 unit_no = item.unit_no,                 
                 item_size = item.item_size,
                 large_qty = 0,
                 real_qty = 0,
                 valid_price = item.base_price,
                 num1 = 1,
                 sub_amt = 0,
                 tax = item.sale_tax,
                 tax_amt = 0,
                 send_qty = 0,
                 total_qty = 0,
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
                 item_clsname = c1 == null ? null : c1.item_clsname,
                 item_brand = item.item_brand,
                 item_brandname = b1 == null ? null : b1.item_brandname,
                 cost_price = item.avg_cost,
                 main_supcust = item.main_supcust,
                 memo = "",
                 package_ratio = item.package_ratio
             };
            var retList = query.ToList();
            return retList;
            #endregion
        }

        /// <summary>
        /// Differs from the list overload. valid_price is scaled by num1 when one is given, num1
        /// defaults to 1, and class and brand names are taken from the item itself. It also copies
        /// place, VIP price, fabric, lining and picture. Base 10 with num1 6 gives valid_price 60,
        /// while orgi_price stays 10.
        /// </summary>
        protected override SSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            SSDetailDTO d = new SSDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,                
                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                num1=(item.num1.HasValue)?item.num1:1,
                sub_amt = 0,
                tax = item.sale_tax,
                tax_amt = 0,
                send_qty = 0,
                total_qty = 0,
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
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                vip_price = item.vip_price,
                fabric_no = item.fabric_no,
                fabric_name = item.fabric_name,
                lining_no = item.lining_no,
                lining_name = item.lining_name,
                item_picture = item.item_picture,
            };
            return d;
        }

        /// <summary>
        /// After a new sheet is saved, copies the server-made sheet number, time_stamp, amount and
        /// print count back into the DTO, along with the current operator, so the client sees what
        /// was stored.
        /// </summary>
        protected override void DealNewReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds only the fields the approve step needs. A null DTO gives null. The customer
        /// number goes into supcust_no and the salesman into order_man. The current operator
        /// becomes confirm_man, the server clock sets work_date, and time_stamp is carried over
        /// from the DTO as given.
        /// </summary>
        protected override t_wm_sheet_master CreateApproveMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var model = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                order_man = dto.sale_man,
                car_id = dto.car_id,
                time_stamp = dto.time_stamp,
                oper_id = dto.oper_id,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
            };
            return model;
        }

        /// <summary>
        /// Marks the DTO approved and copies the approval time and the stored time_stamp from the
        /// entity. The confirmer's id and name come from the current operator.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Builds a partial master for stopping a sheet. A null DTO gives null. It sets
        /// order_status to Stop, records the operator and server time as the modifier, and keeps
        /// the DTO's memo and time_stamp.
        /// </summary>
        protected override t_wm_sheet_master CreateStopMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var model = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                order_man = dto.sale_man,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop,
                memo = dto.memo,
            };
            return model;
        }



        /// <summary>
        /// Reflects a finished stop in the DTO, using the entity's modified date and time_stamp and
        /// the current operator's id and name.
        /// </summary>
        protected override void DealStopReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 批发单打印扩展字段
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> priceInfo = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            var salePrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2"); //零售价 
            if (priceInfo.Any())
            {
                obj.price = priceInfo.First().price;
            }
            if (priceInfo.Any() && salePrice.Any())
            {
                obj.sale_price = salePrice.First().price;
            }
        }



        /// <summary>
        /// 批发单打印扩展字段
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// 创建排序表达式
        /// </summary>
        /// <param name="order"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            var orderSqlString = string.Empty;
            var tmp = string.Empty;
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // size_group is the key the grid uses in place of row_id, so sorting by it
                    // sorts by detail.row_id.
                    case "size_group": ////由于采用使用gridview的关系，因此将size_group作为row_id来使用
                        tmp = "detail.row_id"; break;
                    case "flow_id": tmp = "detail.flow_id"; break;
                    case "sheet_no": tmp = "detail.sheet_no"; break;
                    case "item_no": tmp = "detail.item_no"; break;
                    case "item_barcode": tmp = "barcode.item_barcode"; break;
                    case "item_clsname": tmp = "cls.item_clsname"; break;
                    case "item_brandname": tmp = "brand.item_brandname"; break;
                    case "color_id": tmp = "barcode.color_id"; break;
                    case "size_id": tmp = "barcode.size_id"; break;
                    // Any other name goes into the SQL text unchanged only when it has nothing but
                    // letters, digits, underscores and dots. "qty desc" has a space, so it fails
                    // the check and the clause becomes "order by detail.row_id asc".
                    default: tmp = System.Text.RegularExpressions.Regex.IsMatch(order, @"^[A-Za-z0-9_\.]+$") ? order : "detail.row_id"; break;
                }
            }

            orderSqlString = string.Format("order by {0} {1}", tmp, asc ? "asc" : "desc");

            return orderSqlString;
        }

        /// <summary>
        /// Maps a detail DTO to a new entity for the given sheet. The sheetNo argument is used, not
        /// a sheet number on the DTO. order_qty and come_num always start at 0. Fields such as
        /// tax_amt, sale_amt and orgi_amt are not stored here.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SSDetailDTO dto)
        {
            var model = new t_wm_sheet_detail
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
                cost_price = dto.cost_price,
                package_ratio = dto.package_ratio,
                item_subno = dto.item_subno,
            };
            return model;
        }

        #region 打印

        /// <summary>
        /// Single-item price fill. queryParams must contain "supplyNo", because the indexer throws
        /// KeyNotFoundException when it is absent, unlike the list overloads. Each price is
        /// overwritten only when its lookup returns a row, so an empty lookup leaves the existing
        /// value in place.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var supplyNo = Convert.ToString(queryParams["supplyNo"]);
            var pblst = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no }); //获取核准价
            var pblst2 = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2"); //零售价 
            var costPriceLst = GetAvgCost(new List<string> { item.item_no }, stockNo);//层顶价
            if (pblst.Any())
            {
                item.base_price = pblst.First().price;
            }
            if (pblst2.Any())
            {
                item.sale_price = pblst2.First().price;
            }
            if (costPriceLst.Any())
            {
                item.avg_cost = costPriceLst.First().price;
            }
        }

        /// <summary>
        /// Runs each price lookup once for all item numbers, then gives each detail the first entry
        /// with its item_no. Every lookup must return an entry for every item, because First throws
        /// InvalidOperationException when one is missing. valid_price and orgi_price are both reset
        /// to the base price, which discards any price entered earlier.
        /// </summary>
        public override void CompletePriceInfo(List<SSDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNoLst = items.Select(p => p.item_no).ToList();
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNoLst);
            var costPriceLst = GetAvgCost(itemNoLst, stockNo);//层顶价
            var salePriceLst = getItemPriceBase(itemNoLst, stockNo, "2");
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
        /// Same batch fill as the SSDetailDTO overload, for InnerItemInfo rows. The same rule
        /// holds: a missing entry in any of the three lookups throws.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNoLst = items.Select(p => p.item_no).ToList();
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNoLst);
            var costPriceLst = GetAvgCost(itemNoLst, stockNo);//层顶价
            var salePriceLst = getItemPriceBase(itemNoLst, stockNo, "2");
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
        /// Reads the setting on every access. The value is not cached, so a change in settings
        /// shows up on the next read.
        /// </summary>
        public bool Iswmusevip
        {
            get { return _ssSetSrv.Iswmusevip(); }
        }

       
        /// <summary>
        /// Rewrites each row of a barcode detail table in place. real_qty is replaced by the row's
        /// per-barcode qty (0 when it cannot be read), and sub_amt becomes that qty times
        /// valid_price. For example, qty 3 at price 12.5 gives real_qty 3 and sub_amt 37.5.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                var dr = bdTable.Rows[i];
                var big_qty = SIConverter.TryDec(dr["real_qty"], 1);
                var qty = SIConverter.TryDec(dr["qty"], 0);

                var sub_amt = SIConverter.TryDec(dr["sub_amt"]);
                var tax = SIConverter.TryDec(dr["tax"]);
                var valid_price = SIConverter.TryDec(dr["valid_price"]);

                dr["real_qty"] = qty;
                dr["sub_amt"] = qty * valid_price;
            }
        }

        /// <summary>
        /// A detail counts as changed only when item_no, valid_price, real_qty or memo differ. The
        /// nullable comparisons treat null and 0 as different. Differences in sub_amt, num1 or
        /// orgi_price alone do not count as a change, even though CreateUpdateDetail copies those
        /// fields.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_wm_sheet_detail originModel, t_wm_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
                return true;
            if (originModel.valid_price != model.valid_price || originModel.valid_price != model.valid_price)
                return true;
            if (originModel.real_qty != model.real_qty || originModel.real_qty != model.real_qty)
                return true;
            if (originModel.memo != model.memo)
                return true;
            return false;
        }

        /// <summary>
        /// Writes the editable fields onto the entity that is already loaded and returns that same
        /// object, so the update goes through it. Fields not listed here, such as tax or
        /// sale_price, keep their stored values.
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

        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {

            var sqlstring = new StringBuilder();
            // sub_amt is valid_price times barcode qty. tax_amt takes the tax out of a
            // tax-inclusive amount: price 11.3, qty 10 and tax 0.13 give 113 × 0.13 / 1.13 = 13.
            // The place join takes max(place_no) per branch, item and barcode so that it adds at
            // most one row, and code names for pro_code1 to pro_code6 come from base codes S1 to
            // S6.
            sqlstring.Append(@"
                SELECT detail.flow_id,detail.item_no,BD.item_name,BD.item_size,bd.item_subno,bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                ISNULL(stock.avg_cost,0.00) AS cost_price,bd.package_ratio,detail.valid_price,detail.orgi_price,bd.vip_price,bd.purchase_spec,bd.unit_no,ISNULL(barcodeQty.qty,0.00) AS real_qty,
		                detail.row_id,detail.sheet_no,detail.memo,detail.sale_price,(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,detail.tax,detail.num1,
                       (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1 + detail.tax)) AS tax_amt,
		                (ISNULL(barcodeQty.qty,0.00) * ISNULL(detail.sale_price,0.00)) AS sale_amt,(ISNULL(barcodeQty.qty,0.00) * ISNULL(detail.orgi_price,0.00)) AS orgi_amt,bd.item_clsno,cls.item_clsname,bd.item_brand,
		                brand.item_brandname,bd.main_supcust,isnull(target.place_no,'') AS place_no,isnull(place.place_name,'') AS place_name,barcode.item_barcode,barcode.color_id,barcode.size_id,color.color_name,size.size_name,ISNULL(bd.lining_no,'') AS lining_no,ISNULL(bd.fabric_no,'') AS fabric_no,
		                ISNULL(lining.lining_name,'') AS lining_name,ISNULL(fabric.fabric_name,'') AS fabric_name,bd.item_picture,isnull(size.sort_no,0) as sort_no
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
			");
            // orderBy is added straight after the last join, so it must be a complete clause, as
            // CreateDetailDTOOrderBy returns.
            if (!string.IsNullOrEmpty(orderBy))
                sqlstring.Append(orderBy);

            return sqlstring.ToString();

        }

        #region [Pos打印]
        /// <summary>
        /// Every text value from data goes through this before it is placed in the print HTML, so
        /// names containing &lt; or &amp; display as text.
        /// </summary>
        private static string HtmlText(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Writes the custom-layout item table. Each detail gets a serial number from 1, its name,
        /// and quantity, price and amount rounded to 2 places. item_name must not be null because
        /// of Trim. The totals add the rounded values to whatever the caller passed in, and the
        /// closing row prints those running totals.
        /// </summary>
        void renderPosPrintQtyAndAmtCustom(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\" class=\"posprint2\"  style=\"width:" + "100%" + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:20%;\" align=\"center\">行号</td><td style=\"width:40%\" align=\"center\">品名</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            int no = 0;
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal price = d.valid_price ?? 0;
                decimal sub_amt = d.sub_amt ?? 0;
                decimal send_qty = d.send_qty ?? 0;

                qty = Math.Round(Convert.ToDecimal(qty), 2);
                price = Math.Round(Convert.ToDecimal(price), 2);
                sub_amt = Math.Round(Convert.ToDecimal(sub_amt), 2);

                no = no + 1;

                sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:40%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                                                no.ToString(),
                                                HtmlText(d.item_name.Trim()),
                                                qty.ToString(),
                                                price.ToString(),
                                                sub_amt.ToString());

                qtytotal = qtytotal + qty;
                amttotal = amttotal + sub_amt;
            }
            sb.AppendFormat("<tr><td>总计：</td><td></td><td align=\"right\">{0}</td><td></td><td align=\"right\">{1}</td></tr>", qtytotal.ToString(), amttotal.ToString());
            sb.Append("</table>");
        }

        /// <summary>
        /// Finds shop contact data for the print branch, then falls back to the "0000" record, and
        /// finally to an empty record. Because of these fallbacks, the tel, address and acct_no
        /// rows below always have an object to read. It forces the table width to 280px whatever
        /// the caller set. master.oper_date must have a value, because .Value throws otherwise.
        /// </summary>
        public void CreatePosPrintContentCustom(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details)
        {
            var sysCust = new ISHOP4.BLL.SYSCustomerBll().SelectCustomer(printDto.branchNo);
            if (sysCust == null)
                sysCust = new ISHOP4.BLL.SYSCustomerBll().SelectCustomer("0000");
            if(sysCust == null)
                sysCust=new ISHOP4.MODEL.t_sys_customer(){tel="", address="", acct_no=""};
            var sb = new StringBuilder();

            printDto.tbWidth = "280px";
            // The shop name is HTML-encoded. The title is used as given, with only "&nbsp;"
            // removed.
            var sheetTitle = HtmlText((sysCust.name ?? "").Trim()) + printDto.title.Replace("&nbsp;", "").Trim();
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + sheetTitle + "</td></tr>");
            sb.Append("<tr><td align=\"left\"  colspan=\"4\">" + HtmlText(master.sheet_no) + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">仓 库：</td><td style=\"width:50px;\" align=\"left\">" + HtmlText(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">制单日期：</td><td style=\"width:60px;\" align=\"left\">" + master.oper_date.Value.ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">客 户：</td><td style=\"width:50px;\" align=\"left\">" + HtmlText(master.cust_name) + "</td><td style=\"width:40px;\" align=\"left\">制单人员：</td><td style=\"width:60px;\" align=\"left\">" + HtmlText(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");

            var qtytotal = 0.00M;
            var amttotal = 0.00M;
            // The totals must be filled before the amount-in-Chinese row below, which is built
            // from amttotal.
            renderPosPrintQtyAndAmtCustom(printDto, master, details, sb, ref qtytotal, ref amttotal);

            sb.Append("</td></tr>");
            // Converts the rounded total amount, as text, to Chinese capital form. For example, a
            // total of 37.50 is spelled out from "37.50".
            sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + EVMETOR.Common.SIString.MoneyToChinese(amttotal.ToString()) + "</td></tr>");
            sb.Append("<tr><td  >联系电话:</td><td align=\"left\" colspan=\"3\">" + HtmlText(sysCust.tel) + "</td></tr>");
            sb.Append("<tr><td  >地    址:</td><td align=\"left\" colspan=\"3\">" + HtmlText(sysCust.address) + "</td></tr>");
            sb.Append("<tr><td align=\"left\" valign=\"top\">温馨提示:</td><td align=\"left\" colspan=\"3\">" + HtmlText(sysCust.acct_no) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Prints one header row per item_no, with the name and number. Groups follow the order in
        /// which each item first appears. Inside a group, lines are ordered by color_id, then
        /// sort_no (null counts as 0), then size_id. Price and amount columns are shown only with
        /// hasPriceGrant, but amttotal adds up either way.
        /// </summary>
        public override void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal qtytotal, ref decimal amttotal)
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
            var result = details.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList();
            foreach (var item in result)
            {
                sb.AppendFormat("<tr><td colspan=\"5\" style=\"width:40%\" align=\"left\">款号/名称：{0}</td></tr>", HtmlText(item[0].item_name + " [" + item[0].item_no + "]"));

                var dt = item.OrderBy(p => p.color_id).ThenBy(p => p.sort_no ?? 0).ThenBy(p => p.size_id).ToList();
                foreach (var d in dt)
                {
                    decimal qty = d.real_qty ?? 0;
                    decimal price = d.valid_price ?? 0;
                    decimal sub_amt = d.sub_amt ?? 0;
                    decimal send_qty = d.send_qty ?? 0;

                    // Quantity is cut to a whole number with Convert.ToInt32, which rounds halves
                    // to even: 2.5 prints and totals as 2, and 3.5 as 4.
                    qty = (int)Convert.ToInt32(qty);
                    price = Math.Round(Convert.ToDecimal(price), 2);
                    sub_amt = Math.Round(Convert.ToDecimal(sub_amt), 2);

                    if (hasPriceGrant)
                    {
                        sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:20%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                                                        HtmlText(d.color_name),
                                                        HtmlText(d.size_name),
                                                        qty.ToString(),
                                                        price.ToString(),
                                                        sub_amt.ToString());
                    }
                    else
                    {
                        sb.AppendFormat("<tr><td style=\"width:30%\" align=\"left\">{0}</td><td style=\"width:30%\" align=\"left\">{1}</td><td style=\"width:40%\" align=\"right\">{2}</td></tr>",
                                                        HtmlText(d.color_name),
                                                        HtmlText(d.size_name),
                                                        qty.ToString());
                    }
                    qtytotal = qtytotal + qty;
                    amttotal = amttotal + sub_amt;
                }
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// When the settings ask for the special wholesale layout, the custom builder produces the
        /// whole content and this method stops. Otherwise the header uses printDto.title as given.
        /// sheet_no, cust_name and branch_name must not be null because of Trim. The table helper
        /// then fills both totals used in the footer.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details, string currentOperId = "")
        {
            if (_ssSetSrv.IsWSPOSPrintSpec())
            {
                CreatePosPrintContentCustom(printDto, master, details);
                return;
            }
            var sb = new StringBuilder();
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + HtmlText(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">客户:" + HtmlText(master.cust_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">发货仓库:" + HtmlText(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + HtmlText(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + HtmlText(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            var qtytotal = 0.00M;
            var amttotal = 0.00M;
            renderPosPrintQtyAndAmt(printDto, master, details, sb, ref qtytotal, ref amttotal);
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  >数量合计:</td><td align=\"right\">" + qtytotal.ToString() + "</td></tr>");
            sb.Append("<tr><td  >金额合计:</td><td align=\"right\">" + amttotal.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + HtmlText(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }


        /// <summary>
        /// Builds Bluetooth output by adding the printer's bytes for each text piece, then decodes
        /// the whole byte list as UTF-8 into the returned string. The header adds the print time
        /// from the server clock. Each detail prints code and name on one line, then quantity and
        /// amount padded to 10 characters.
        /// </summary>
        public override string CreateBluetoothPrintContent(SSMasterDTO master, List<SSDetailDTO> details)
        {
            var datastr = new List<byte>();
            var printer = new BluetoothPrintHelper();
            datastr.AddRange(printer.GetText("批发订单\n"));
            var sb = new StringBuilder();
            sb.Append(printer.DashLine2);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("分店仓库:" + master.branch_name.Trim() + "\n");
            sb.Append("客户:" + master.cust_name.Trim() + "\n");
            sb.Append("有效期限:" + master.valid_date.ToString() + "\n");
            sb.Append("审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append("打印时间:" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            sb.Append(printer.DashLine2);
            datastr.AddRange(printer.GetText(sb.ToString()));
            var qtytotal = 0.00M;
            var amttotal = 0.00M;
            datastr.AddRange(printer.GetText("货号/品名" + "\t\t" + "数量".PadLeft(8) + "金额".PadLeft(8) + "\n"));
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal price = d.valid_price ?? 0;
                decimal sub_amt = d.sub_amt ?? 0;
                decimal send_qty = d.send_qty ?? 0;
                datastr.AddRange(printer.GetText(d.item_no + "/" + d.item_name + "\n"));
                var q = Math.Round(Convert.ToDecimal(qty), 2);
                var sendQty = "";
                // A gift quantity is shown beside the ordinary quantity and also added to the
                // total quantity, but not to the amount. Quantity 5 with gift 1 prints "5(赠:1)"
                // and adds 6 to qtytotal.
                if (send_qty > 0)
                {
                    sendQty = string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                    //赠出数量也合计统计
                    qtytotal += Math.Round(Convert.ToDecimal(send_qty), 2);
                }
                // Adding the decimal q to the string sendQty joins them as text, so the padding
                // applies to the combined quantity text.
                datastr.AddRange(printer.GetText("         " + "\t\t" + (q + sendQty).PadLeft(10) + Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim().PadLeft(10) + "\n"));
                qtytotal += Math.Round(Convert.ToDecimal(qty), 2);
                amttotal += Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            datastr.AddRange(printer.GetText(printer.DashLine2));
            datastr.AddRange(printer.GetText("合计数量:" + "\t\t" + qtytotal.ToString().PadLeft(20) + "\n"));
            datastr.AddRange(printer.GetText("合计金额:" + "\t\t" + amttotal.ToString().PadLeft(20) + "\n"));
            datastr.AddRange(printer.GetText("备注:" + master.memo + "\n\n\n"));
            var retStr = System.Text.Encoding.UTF8.GetString(datastr.ToArray());
            return retStr;
        }

        /// <summary>
        /// Default POS item table. Each detail takes two rows: code and name, then price, quantity
        /// and amount rounded to 2 places. A gift quantity is shown in brackets after the quantity
        /// but, unlike the Bluetooth output, is not added to qtytotal.
        /// </summary>
        void renderPosPrintQtyAndAmt(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\"  style=\"width:" + "100%" + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:25%\" align=\"right\">数量</td><td style=\"width:30%\" align=\"right\">金额</td></tr>");
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal price = d.valid_price ?? 0;
                decimal sub_amt = d.sub_amt ?? 0;
                decimal send_qty = d.send_qty ?? 0;
                sb.AppendFormat("<tr><td  colspan=\"4\" align=\"left\">{0}/{1}</td></tr>", HtmlText(d.item_no.Trim()), HtmlText(d.item_name.Trim()));
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(Convert.ToDecimal(price), 2).ToString().Trim());
                sb.AppendFormat("<td  align=\"right\">{0}", Math.Round(Convert.ToDecimal(qty), 2).ToString().Trim());
                if (send_qty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                }
                sb.Append("</td>");
                sb.AppendFormat("<td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                sb.Append("</td></tr>");
                qtytotal = qtytotal + Math.Round(Convert.ToDecimal(qty), 2);
                amttotal = amttotal + Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// Quantity-only table. It prints code and name, then the rounded quantity with any gift in
        /// brackets. total adds only the ordinary rounded quantities.
        /// </summary>
        void renderPosPrintQty(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:" + "100%" + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">款号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            foreach (var d in details)
            {
                decimal qty = d.real_qty ?? 0;
                decimal price = d.valid_price ?? 0;
                decimal sub_amt = d.sub_amt ?? 0;
                decimal send_qty = d.send_qty ?? 0;
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>", HtmlText(d.item_no.Trim()), HtmlText(d.item_name.Trim()));
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(qty), 2).ToString().Trim());
                if (send_qty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                }
                sb.Append("</td></tr>");
                total = total + Math.Round(Convert.ToDecimal(qty), 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// Price-and-amount table with no quantity column. total adds each amount after rounding to
        /// 2 places, so it can differ slightly from the unrounded sum.
        /// </summary>
        void renderPosPrintAmt(PosPrintDTO printDto, SSMasterDTO master, List<SSDetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:" + "100%" + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            foreach (var d in details)
            {
                decimal price = d.valid_price ?? 0;
                decimal sub_amt = d.sub_amt ?? 0;
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", HtmlText(d.item_no.Trim()), HtmlText(d.item_name.Trim()));
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(Convert.ToDecimal(price), 2).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                total = total + Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            sb.Append("</table>");
        }

        #endregion

        #endregion

        #endregion
    }
}
