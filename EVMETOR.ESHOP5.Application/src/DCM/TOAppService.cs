/*
 * Builds and validates the records for a head-office purchase sheet, the "TO" sheet type, as hooks
 * that the generic BaseBusinessAppService calls during save, update, approve and item lookup. The
 * create, update and approve hooks each turn an incoming TOMasterDTO into a t_im_sheet_master
 * entity, and a matching Deal…ReturnMasterDTO hook copies the entity's values back onto the DTO
 * that is returned. The item hooks all reuse the base where-expression, then pass candidates
 * through ValidateItems, GetValidItems or CheckItemIsValid before Convert2ItemDTO or
 * Convert2TDetailDTO map them. Prices come from the base scheme-price lookup and from
 * getItemPriceBase, using branch numbers read from the request's queryParams dictionary.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Common;

#endregion
namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 总部采购单接口定义
    /// </summary>
    public partial class TOAppService : BaseBusinessAppService<TOMasterDTO, TODetailDTO, TOOrderDTO, TOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Reads delivery-order settings; the three feature-flag properties below query it on every
        /// get.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Issues new sheet numbers; only CreateNewMaster uses it.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

		#region 构造函数
        /// <summary>
        /// Hands a TOValidator to the base class, which is why the Validator property below can
        /// cast SheetValidator to ITOValidator.
        /// </summary>
        public TOAppService() : base(new TOValidator())
        {
            this._doSetSrv = new DOSetting();
            this._sheetNoSrv = new SheetNoService();
        }
        #endregion
        #region 属性
        /// <summary>
        /// 总部采购单验证器
        /// </summary>
        protected virtual ITOValidator Validator
        {
            get
            {
                // The cast succeeds only while the validator held by the base implements
                // ITOValidator; otherwise it throws InvalidCastException.
                return (ITOValidator)this.SheetValidator;
            }
        }
        #endregion

        #region 业务单据基类方法的实现
        #region 保存（新增）单据
        /// <summary>
        /// 创建采购单单据主单实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateNewMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null entity before the sheet-number service is called.
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master master = new t_im_sheet_master();

            // The header fields come from the DTO, but sheet numbering and branch_flag use the
            // branchNo argument, which may differ from dto.branch_no.
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            // The operation time is the server clock, not a value sent by the client.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // The sheet number is requested with the "TO" prefix and the branchNo argument.
            master.sheet_no = _sheetNoSrv.GetSheetNo("TO", branchNo); ;
            master.branch_flag = branchNo;
            // Every new sheet starts unapproved and with order status Not, whatever the DTO
            // carries.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "-";
            master.trans_no = "TO";
            return master;
        }
        /// <summary>
        /// 创建新的主单DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="mstInfo"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <returns></returns>
        protected override void DealNewReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies server-assigned values onto the returned DTO so the caller sees the generated
            // sheet number and the entity's time stamp, amount and print count.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        #endregion
        #region 修改单据
        /// <summary>
        /// 创建采购单据主单修改实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateUpdateMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // This method has no null check, so a null dto throws NullReferenceException here
            // rather than returning null like the create and approve builders.
            t_im_sheet_master updateMaster = new t_im_sheet_master();
            // Only the editable header fields and the time stamp are copied; operator and dates
            // are left at their defaults in this entity.
            updateMaster.sheet_no = dto.sheet_no;
            updateMaster.branch_no = dto.branch_no;
            updateMaster.d_branch_no = dto.d_branch_no;
            updateMaster.voucher_no = dto.voucher_no;
            updateMaster.memo = dto.memo;
            updateMaster.supcust_no = dto.sup_no;
            updateMaster.order_man = dto.order_man;
            updateMaster.time_stamp = dto.time_stamp;
            // Saving an edit resets the sheet to unapproved with order status Not.
            updateMaster.approve_flag = ApproveFlag.NotApproved;
            updateMaster.order_status = OrderStatus.Not;
            return updateMaster;
        }
        /// <summary>
        /// 处理保存（修改）之后需要返回的主单DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only the modifier name and the time stamp from the saved entity are refreshed on the
            // returned DTO.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;              
        }
        #endregion

        /// <summary>
        /// 创建新的单据详情info
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TODetailDTO dto)
        {
            // Builds one detail row tied to sheetNo.
            t_im_sheet_detail detail = new t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            // order_qty is always set to 0 for this sheet type, whatever the DTO holds.
            detail.order_qty = 0;
            detail.sheet_no = sheetNo;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            // The DTO's price is stored as valid_price.
            detail.valid_price = dto.price;
            return detail;
        }
        #region 审核单据
        /// <summary>
        /// 审核时需创建的采购单据主单实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateApproveMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // Returns null for a null DTO, the same as CreateNewMaster.
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // The approving operator and the server time are recorded on the entity, and
            // approve_flag is set to Approved.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }
        /// <summary>
        /// 处理审核之后需要返回的主单DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is taken from the entity rather than the clock, so the DTO shows the same
            // approval time that CreateApproveMaster stored.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            // Marks the returned DTO as approved without re-reading the sheet.
            mstDTO.isApproved = true;
        }


        #endregion

        #region 便捷型入库单据
        /// <summary>
        /// Builds an entity whose voucher_no is the given master's sheet_no; no other field is set.
        /// </summary>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            t_im_sheet_master diInfo = new t_im_sheet_master();
            diInfo.voucher_no = master.sheet_no;
            return diInfo;
        }
        #endregion
        #endregion

        /// <summary>
        /// Ignores master and returns an empty TOMasterDTO.
        /// </summary>
        protected override TOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TOMasterDTO();
        }

        #region 输入商品编码回车
        /// <summary>
        /// 更新折扣信息至明细
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty branch number; the receiving branch is read from
            // branchNo and the supplying branch from dBranchNo.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // Wraps the one item number in a list because both price lookups take lists.
            List<PriceDTO> prices = this.GetSchemePrice(new List<string>() { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            List<PriceDTO> todaySprices = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Only the first returned entry is used; when a lookup returns nothing, the field
            // keeps its current value.
            if (prices.Any())
            {
                obj.price = prices.First().price;
            }
            if (todaySprices.Any())
            {
                obj.sale_price = todaySprices.First().price;
            }
        }
        /// <summary>
        /// 更新库存信息至明细
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Here the second branch comes from the fromBranchNo key, not dBranchNo, and a missing
            // key gives an empty string.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            // stock_qty holds stock at the receiving branch and other_stock holds stock at the
            // supplying branch.
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }
        /// <summary>
        /// 根据营销方案获取商品价格
        /// </summary>
        /// <param name="toBranchNo">接收单位</param>
        /// <param name="fromBranchNo">配货单位</param>
        /// <param name="queryParams">请求参数，建议使用前需要验证</param>
        /// <param name="itemNos">商品编码</param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws KeyNotFoundException if loginBranchNo is absent and InvalidCastException if
            // its value is not a string.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            // Calls the base overload explicitly, which takes the item numbers first and the login
            // branch last.
            List<PriceDTO> prices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return prices;
        }
        #endregion

        #region 通过enter方式获取商品
        /// <summary>
        /// 创建按商品编码查询商品，查询条件Lamb表达式
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Enter-key lookup adds no conditions of its own beyond the base expression.
            return CreateBaseWhereExpr(dicQueryParams);
        }

		/// <summary>
		/// 完善价格信息（InnerItemInfo类型无法进行匿名方法转换，输入enter方式，供继承使用）
		/// </summary>
		/// <param name="item"></param>
		/// <param name="stockNo"></param>
		/// <param name="queryParams"></param>
		/// <param name="curOperId"></param>
		/// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
     
            // Unlike UpdatePriceInfoForReferenceInfo, this reads the receiving branch from
            // dBranchNo and the supplying branch from branchNo.
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> prices = this.GetSchemePrice(new List<string>() { item.item_no }, toBranchNo, fromBranchNo, curBranchNo);
            // The sale price is looked up by stockNo, not by the login branch.
            List<PriceDTO> todaySprices = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (prices.Any())
            {
                // The scheme price goes to scheme_price; Convert2ItemDTO and Convert2TDetailDTO
                // later copy it into price.
                item.scheme_price = prices.First().price;
            }
            if (todaySprices.Any())
            {
                item.sale_price = todaySprices.First().price;
            }
        }
        #endregion

        #region 扫描条码按钮
        /// <summary>
        /// 创建按条码查询商品，查询条件Lamb表达式
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Barcode scanning uses the same base conditions as the enter-key lookup.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 商品查询按钮
        /// <summary>
        /// 创建商品查询模糊条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The item search dialog also reuses the base conditions unchanged.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 批量获取商品详情
        /// <summary>
        /// 完善价格信息
        /// 采购特供
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public override void CompletePriceInfo(List<TODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Collects all item numbers so that each price source is queried once for the whole
            // batch, not once per row.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
             // Uses the same branch-key mapping as the single-item CompletePriceInfo, with the
             // receiving branch from dBranchNo.
             var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
             var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> prices = this.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);
            List<PriceDTO> todaySprices = this.getItemPriceBase(itemNos,stockNo, "2");
            items.ForEach(p =>
            {
                // An item with no matching entry keeps its old value, as in the single-item
                // paths. The lookup is linear per
                // item, so with n items and n prices it makes about n×n comparisons.
                var schemePrice = prices.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null)
                {
                    // Matching is by item_no, so rows that share an item number all get the first
                    // matching price.
                    p.price = schemePrice.price;
                }
                var salePrice = todaySprices.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }
        #endregion

     
        #region 导入获取商品
        /// <summary>
        /// 创建导入获取商品筛选条件
        /// </summary>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemNoLst"></param>
        /// <param name="dicQueryParam"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Imported items are filtered with the same base conditions as the other lookups.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #region 功能校验
        /// <summary>
        /// 调拨发配货单
        /// </summary>
        public bool TransApprArea
        {
            // Each property calls the settings service on every read and caches nothing.
            get { return _doSetSrv.TransApprArea(); }
        }
        /// <summary>
        /// 调拨审核是否总部配货
        /// </summary>
        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }
        /// <summary>
        /// 是否启用总倉进出
        /// </summary>
        public bool DcmInOut
        {
            get { return _doSetSrv.DcmInOut(); }
        }

        #endregion
        /// <summary>
        /// 验证商品，如果某单业务有特殊限制条件，重写此方法
        /// </summary>
        /// <param name="items"></param>
        /// <param name="validItems"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is always assigned, so callers get an empty list rather than null when
            // validation fails.
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> newItems = items ?? new List<InnerItemInfo>();
            // Returns 0 on failure with msg set, and otherwise the count of valid items; a null
            // list counts as empty.
            if (newItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // Only a single match gets a specific message. For example, one item with item_stock
            // "0" and combine_sta "0" is rejected with the stock message, while the same item
            // among several is silently dropped by the filter below.
            if (newItems.Count == 1)
            {
                var item = newItems.First();
                // The stock check runs before the sale_flag check, so an item failing both gets
                // the stock message.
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
            // An item passes if it is not flagged "2" and either manages stock or is a bundle. For
            // example, item_stock "0", combine_sta "1" and sale_flag "1" is kept, and the method
            // returns 1.
            validItems = newItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // When several matches exist but none survives the filter, msg gets a generic message
            // instead of one naming itemNo.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// 加载商品时，进行过滤
        /// 采购特供需要管理库存，且可采购
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Because item_stock == "1" is also required outright, a bundle item without
            // item_stock "1" is excluded here, although ValidateItems accepts it.
            return items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
        }
        #endregion
        /// <summary>
        /// 验证商品是否可以发生业务
        /// 采购特供需要管理库存
        /// </summary>
        /// <param name="item">商品</param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Checks run in a fixed order, status, then stock or bundle, then sale_flag, and the
            // first failure sets msg and returns false.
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
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 将内部商品信息类转化为业务单备用商品类
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override TOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Maps purchase_spec and purchase_tax to spec and tax, scheme_price to price, and
            // avg_cost to cost_price, so CompletePriceInfo must run first for price to be filled.
            TOItemDTO cur = new TOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem=item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price=item.item_price,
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
                product_area=item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return cur;
        }
        /// <summary>
        /// 将内部商品信息类转化为业务单明细
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override TODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new detail row starts with zero quantities and amounts and an empty memo; prices
            // come from the item as already completed.
            TODetailDTO cur = new TODetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                valid_days = item.valid_days,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price=item.item_price,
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
            return cur;
        }

        #region 根据登录机构获取buying单位
        /// <summary>
        /// 根据登录机构获取buying单位
        /// 配送中心/区域中心发起，自配送以当前机构返回
        /// 分店发起，需要上层机构默认单位
        /// </summary>
        /// <param name="logingBranch"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // total is required by the out parameter of QueryBranches but is not used afterwards.
            int total;
            CommonAppService commonSrv = new CommonAppService();
            // The query is run with the login branch, trade type and area; the literal filter
            // arguments are passed through as they stand.
            var parents = commonSrv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out total, currentOperId,"0","0", "");
            // Returns the first branch found, or an empty BranchDTO when none is found, so the
            // result is never null.
            if (parents.Count>0)
            {
                return parents[0];
            }
            return new BranchDTO();
        }
        #endregion

    }
}
