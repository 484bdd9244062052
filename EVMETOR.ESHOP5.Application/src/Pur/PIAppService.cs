/*
 * Handles purchase receipt sheets of type PI by overriding the hooks of
 * PurchaseBusinessAppService. It builds sheet master and detail entities from DTOs for create,
 * update and approve, and copies saved values back into the returned DTOs. It records the last
 * receipt sheet for each item and branch, fills item prices from several price lookups, checks
 * items and operator data rights, and builds the totals footer. It also produces Bluetooth print
 * text, paged and sorted detail lists, and search parameters. The helper services are created once
 * in the constructor and shared by every call on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.Common;
using System.Data;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Cache;

using System.Data.Entity;
using BaseBarcodeQtyDTO = EVMETOR.ESHOP5.Application.Core.BaseBarcodeQtyDTO;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// The purchase-setting, sheet-number, system-setting and grant services are created in the
        /// constructor and shared by all calls on this instance. Purchase flags, new sheet numbers,
        /// the print stock switch and operator data rights are all read through them.
        /// </summary>
        private IPOSetting _poSetSrv;
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSrv;
        private IOperGrantService _grantSrv;
        private ICache _cache;
        private bool isJiaMengPurchase;

        /// <summary>
        /// Passes a PIValidator to the base class, so the cast in the Validator property succeeds
        /// for this class. The services are built directly here and are not supplied from outside.
        /// </summary>
        public PIAppService()
            : base(new PIValidator())
        {
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSrv = new SysSettingService();
            _grantSrv = new OperGrantService();

            _cache = new Cache();
        }

        /// <summary>
        /// Casts the validator held by the base class to IPIValidator. The constructor supplies a
        /// PIValidator, and a validator of any other type would make this cast throw
        /// InvalidCastException.
        /// </summary>
        protected virtual IPIValidator Validator
        {
            get
            {
                return (IPIValidator)SheetValidator;
            }
        }

        #region "单据生成"

        /// <summary>
        /// 创建一个普通状态的采购单Master实体对象
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(PIMasterDTO dto, string operId, string branchNo)
        {
            // A null dto returns null instead of throwing, so the caller gets no entity to save.
            if (dto == null)
            {
                return null;
            }
            // oper_date is stamped with the server's current time and not taken from the client
            // DTO; time_stamp comes from dto.
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;

            //自己获取单号
            master.sheet_no = _sheetNoSrv.GetSheetNo("PI", branchNo);
            // The sheet number is generated here from the "PI" prefix and the login branch, so any
            // sheet number in dto is ignored. branch_flag stores the login branch, while branch_no
            // keeps the receiving branch from dto, and the two may differ.
            master.branch_flag = branchNo;

            //单据状态：制单
            master.approve_flag = ApproveFlag.NotApproved;
            // Every new sheet starts not approved with order status Not. db_no, trans_no and
            // audit_status are fixed to "+", "PI" and "0" whatever the dto holds.
            master.order_status = OrderStatus.Not;

            master.db_no = "+";
            master.trans_no = "PI";

            master.audit_status = "0";

            return master;
        }

        /// <summary>
        /// 创建一个已存在的采购单Master实体对象
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(PIMasterDTO dto, string operId, string branchNo)
        {
            //不确定传入的branchNo与dto.branch_no是否相等,故只能使用dto.branch_no
            t_pm_sheet_master master = new t_pm_sheet_master();
            //加载单据编号
            master.sheet_no = dto.sheet_no;
            //收货仓库
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;
            //销售方式
            master.sale_way = dto.sale_way;

            //加载单据备注
            master.memo = dto.memo;
            //加载供应商编号
            master.supcust_no = dto.sup_no;
            //加载应付日期
            master.pay_date = dto.pay_date;
            //加载经办人员
            master.order_man = dto.order_man;
            //加载时间戳
            master.time_stamp = dto.time_stamp;
            //加载最后修改人
            master.modified_id = operId;
            //加载最后修改日期
            master.modified_date = DateTime.Now;
            //加载单据状态
            master.approve_flag = ApproveFlag.NotApproved;

            // Unlike CreateNewMaster, this method has no null check, so dto must not be null. The
            // existing sheet_no is reused and approval is reset to NotApproved. The modifier id
            // and date are set, and the creator fields stay unset on this entity.
            master.branch_flag = branchNo;
            return master;
        }

        /// <summary>
        /// 创建采购单Master对应的DTO对象
        /// </summary>
        protected override void DealNewReturnMasterDTO(PIMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the generated sheet number and the master's time stamp, amount and print
            // count back to the DTO. The operator id and name come from the caller's arguments.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 创建采购单Master对应的DTO对象
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(PIMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The update result carries the modifier id and date set in CreateUpdateMaster, the
            // operator name from the caller, and the refreshed time stamp.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建一个采购单Detail实体对象
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, PIDetailDTO dto)
        {
            // Null quantities, prices, amounts, tax and box ratio from dto become 0. valid_price
            // is taken from dto.price. order_qty and come_num always start at 0, whatever the DTO
            // holds.
            t_pm_sheet_detail detailObj = new t_pm_sheet_detail();

            //流水和行号
            detailObj.flow_id = dto.flow_id;
            detailObj.row_id = dto.row_id;
            //商品编号
            detailObj.item_no = dto.item_no;
            //销售件数
            detailObj.large_qty = dto.large_qty == null ? 0 : dto.large_qty;
            //备注
            detailObj.memo = dto.memo;
            //实收数量
            detailObj.real_qty = dto.real_qty == null ? 0 : dto.real_qty;
            //零售价
            detailObj.sale_price = dto.sale_price == null ? 0 : dto.sale_price;
            //实发数量
            detailObj.send_qty = dto.send_qty == null ? 0 : dto.send_qty;
            //单据编号
            detailObj.sheet_no = sheetNo;
            //小计金额
            detailObj.sub_amt = dto.sub_amt == null ? 0 : dto.sub_amt;
            //税额
            detailObj.tax = dto.tax == null ? 0 : dto.tax;
            //单价
            detailObj.valid_price = dto.price == null ? 0 : dto.price;
            //生产日期
            detailObj.produce_date = dto.produce_date;
            //本次订货数量
            detailObj.order_qty = 0;
            //本次到货数量
            detailObj.come_num = 0;
            //箱规 add 2017-09-27 首次录入箱规
            detailObj.package_ratio = dto.package_ratio == null ? 0 : dto.package_ratio;
            return detailObj;
        }

        /// <summary>
        /// A null dto returns null. Otherwise it builds an entity for approval with the sheet
        /// identity, branches, supplier, dates and time stamp from dto. The approver is the current
        /// operator, work_date is the server time, and the flag is Approved. Memo, sale way and
        /// amounts are not set here.
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(PIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master master = new t_pm_sheet_master();

            //单据编号
            master.sheet_no = dto.sheet_no;
            //收货仓库
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;

            master.supcust_no = dto.sup_no;

            //加载应付日期
            master.pay_date = dto.pay_date;
            //加载经办人员
            master.order_man = dto.order_man;

            //add for 解决单号同步问题 0919
            master.time_stamp = dto.time_stamp;

            //审核人
            master.confirm_man = operId;
            //审核日期
            master.work_date = DateTime.Now;
            //单据状态
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// 创建采购单Master对应的DTO对象
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PIMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The approval result copies work_date and the time stamp from the entity, sets the
            // approver from the operator id and name, and sets isApproved to true.
            mstDTO.work_date = master.work_date;
            //add for 解决单号同步问题 0919
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// For each detail line, keeps one row per item and branch with trans_no PI in
        /// t_im_last_record. If such a row exists, it gets the sheet number and the current time;
        /// if not, a row is inserted. Null item or branch values are sent as empty strings. Each
        /// line costs one select plus one update or insert.
        /// </summary>
        protected override void SaveLastReocrd(t_pm_sheet_master master, List<t_pm_sheet_detail> details)
        {
            // Any exception inside the loop is caught and discarded. A failing query stops the
            // remaining lines without any signal, and the caller sees no error from this step.
            try
            {
                foreach (t_pm_sheet_detail l in details)
                {
                    // The existence check runs again for each line. If an item appears twice on
                    // one sheet, the first line inserts the row and the later line updates that
                    // same row.
                    string logSql = "select 1 from t_im_last_record where item_no=@item_no and branch_no=@branch_no and trans_no='PI'";
                    DataTable dt = Repository.Database.SqlQueryForDatatable(logSql, CommandType.Text, new SqlParameter[] {
                        new SqlParameter("@item_no", l.item_no ?? ""),
                        new SqlParameter("@branch_no", master.branch_no ?? "") });
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        logSql = "update t_im_last_record set sheet_no=@sheet_no,oper_date=@oper_date where item_no=@item_no and branch_no=@branch_no and trans_no='PI'";
                        Repository.Database.ExecuteSqlCommand(logSql,
                            new SqlParameter("@sheet_no", l.sheet_no ?? ""),
                            new SqlParameter("@oper_date", DateTime.Now),
                            new SqlParameter("@item_no", l.item_no ?? ""),
                            new SqlParameter("@branch_no", master.branch_no ?? ""));
                    }
                    else
                    {
                        // The insert gives its values by position without column names, so it
                        // depends on the table's column order matching this value order.
                        logSql = "insert into  t_im_last_record values ('PI',@item_no,@sheet_no,@branch_no,@oper_date)";
                        Repository.Database.ExecuteSqlCommand(logSql,
                            new SqlParameter("@item_no", l.item_no ?? ""),
                            new SqlParameter("@sheet_no", master.sheet_no ?? ""),
                            new SqlParameter("@branch_no", master.branch_no ?? ""),
                            new SqlParameter("@oper_date", DateTime.Now));
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns a new, empty DTO; nothing from master is copied into it.
        /// </summary>
        protected override PIMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new PIMasterDTO();
        }

        #endregion

        /// <summary>
        /// Prefixes the file name built by the base class with the purchase receipt label.
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemBarcodeExportFileName(sheetNo);
            //增加模块前导字符
            fileName = "采购收货" + fileName;
            return fileName;
        }
        /// <summary>
        /// Builds one totals row labelled as the total, counting each missing nullable field as 0.
        /// difference_price is worked out once from the summed totals and is not summed per line.
        /// For example, sale totals of 70 and 50 with sub amounts of 60 and 40 give 120 − 100 = 20.
        /// </summary>
        public override List<PIDetailDTO> GetFooterDTO(List<PIDetailDTO> details)
        {
            List<PIDetailDTO> footerDTOs = new List<PIDetailDTO>();
            if (details != null && details.Count > 0)
            {
                //采购数量,实收数量,调整数量,采购金额,销售金额,税额,实收金额,差价金额,未税收入
                decimal large_qty = 0, real_qty = 0, send_qty = 0, sub_amt = 0, sale_total = 0, tax_amt = 0, send_amt = 0, difference_price = 0, untax_amt = 0;
                foreach (var item in details)
                {
                    large_qty += item.large_qty.GetValueOrDefault(0);
                    real_qty += item.real_qty.GetValueOrDefault(0);
                    send_qty += item.send_qty.GetValueOrDefault(0);
                    sub_amt += item.sub_amt.GetValueOrDefault(0);
                    sale_total += item.sale_total.GetValueOrDefault(0);
                    tax_amt += item.tax_amt.GetValueOrDefault(0);
                    send_amt += item.send_amt.GetValueOrDefault(0);
                    untax_amt += item.untaxed_income.GetValueOrDefault(0);
                }
                difference_price = sale_total - sub_amt;
                footerDTOs.Add(new PIDetailDTO
                {
                    item_no = "合计",
                    large_qty = large_qty,
                    real_qty = real_qty,
                    send_qty = send_qty,
                    sub_amt = sub_amt,
                    sale_total = sale_total,
                    tax_amt = tax_amt,
                    send_amt = send_amt,
                    difference_price = difference_price,
                    untaxed_income = untax_amt
                });
            }
            // A null or empty details list still yields one row carrying only the label, so
            // callers always receive exactly one footer row.
            if (footerDTOs.Count == 0)
                footerDTOs.Add(new PIDetailDTO { item_no = "合计" });

            return footerDTOs;
        }

        /// <summary>
        /// The item-enter, scan, select-item and import queries all use the same
        /// CreateBaseWhereExpr filter, with no extra conditions in this module.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Runs the list overload on a one-element DTO list, then copies back only the values it
        /// found: purchase price, sale price, and cost price into avg_cost. The wholesale price is
        /// not copied. If the list overload returns early, for example because the operator id is
        /// empty, all three values stay null and item is left unchanged.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemLst = new List<PIDetailDTO>();
            itemLst.Add(new PIDetailDTO { item_no = item.item_no });
            CompletePriceInfo(itemLst, stockNo, queryParams, curOperId, curBranchNo);
            if (itemLst == null || 1 != itemLst.Count)
                return;
            var he = itemLst[0];

            if (he.price != null)
            {
                item.price = he.price;
            }

            if (he.sale_price != null)
            {
                item.sale_price = he.sale_price;
            }

            if (he.cost_price != null)
            {
                item.avg_cost = he.cost_price;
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

        /// <summary>
        /// Fills each DTO with the purchase price, retail price, moving average cost and wholesale
        /// price for stockNo. Nothing happens for a null or empty list or an empty operator id.
        /// queryParams must not be null, because ContainsKey is called on it; a missing supplyNo
        /// means an empty supplier.
        /// </summary>
        public override void CompletePriceInfo(List<PIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            // The item numbers are collected once, so each price source is queried a single time
            // for the whole list rather than once per item.
            var itemNos = items.Select(p => p.item_no).ToList();
            //添加批发价
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();

            //进价
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);

            // A failure in the wholesale lookup is swallowed. The list stays empty, so pf_price is
            // left as it was on every item.
            try
            {
                //批发价
                pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }

            //零售价格 销售单价 基础档案-》商品档案-》商品阶价
            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            //移动加权 平均成本
            costPriceList = GetAvgCost(itemNos, stockNo);

            // A lookup result is applied only when it is non-empty. Each item then takes the first
            // entry with its item number. First throws InvalidOperationException if a non-empty
            // result lacks an entry for some item, so each lookup has to return a row for every
            // requested number.
            items.ForEach(p =>
            {
                if ((priceLst != null && priceLst.Count > 0))
                {
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                }
                if ((salePriceLst != null && salePriceLst.Count > 0))
                {
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                }
                if ((costPriceList != null && costPriceList.Count > 0))
                {
                    p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                }
                if ((pfPriceLst != null && pfPriceLst.Count > 0))
                {
                    var pfPrice = pfPriceLst.First(s => s.item_no == p.item_no).price;
                    // pf_price is overwritten only when the matching wholesale price is non-null;
                    // otherwise the item keeps its existing value.
                    if (pfPrice != null)
                    {
                        p.pf_price = pfPrice;
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same lookups, early returns and matching rules as the PIDetailDTO overload,
        /// applied to InnerItemInfo rows.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
            {
                return;
            }
            var itemNos = items.Select(p => p.item_no).ToList();
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();

            //进价
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);

            try
            {
                //批发价
                pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }

            //零售价
            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            //移动加权 平均成本
            costPriceList = GetAvgCost(itemNos, stockNo);

            items.ForEach(p =>
            {
                if ((priceLst != null && priceLst.Count > 0))
                {
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                }
                if ((salePriceLst != null && salePriceLst.Count > 0))
                {
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                }
                if ((costPriceList != null && costPriceList.Count > 0))
                {
                    p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                }
                if ((pfPriceLst != null && pfPriceLst.Count > 0))
                {
                    var pfPrice = pfPriceLst.First(s => s.item_no == p.item_no).price;
                    if (pfPrice != null)
                    {
                        p.pf_price = pfPrice;
                    }
                }
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #region 权限
        /// <summary>
        /// 判断当前操作员是否有数据权限
        /// </summary>
        /// <param name="operId">操作员ID</param>
        /// <param name="type">数据权限方式</param>
        /// <param name="grantData">数据权限内容,多个以逗号分隔开来</param>
        /// <returns>是否有数据权限</returns>
        protected override bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            // The result is false only when the operator has no data rights at all. Any right of
            // type None means full access, giving true with type None and empty grantData.
            // Otherwise the result is true even when no entry qualifies, in which case type stays
            // None.
            type = DataRightType.None;
            grantData = string.Empty;

            List<DataRight> dataGrants = _grantSrv.GetDataRights(operId);
            if (!dataGrants.Any())
                return false;
            if (dataGrants.Any(e => e.dataRightType == DataRightType.None))    //全部权限
                return true;

            //查询有权限的商品
            foreach (var item in dataGrants)
            {
                // Only Supply or SupClass entries with a non-empty code list set the output. When
                // several entries qualify, the last one processed overwrites the type and data of
                // the earlier ones.
                if (item.dataRightType == DataRightType.Supply && item.typeList.Count > 0)    //供应商权限
                {
                    type = DataRightType.Supply;
                    // Each code is wrapped in single quotes and the codes are joined with commas.
                    // For example, codes S01 and S02 give 'S01','S02'.
                    var strLst = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                    grantData = string.Join(",", strLst);
                }
                if (item.dataRightType == DataRightType.SupClass && item.typeList.Count > 0)    //商品分类权限
                {
                    type = DataRightType.SupClass;
                    var strLst = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                    grantData = string.Join(",", strLst);
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Maps joined item rows to item DTOs. Both spec and purchase_spec take purchase_spec, tax
        /// takes purchase_tax, and cost_price takes avg_cost. A null items list makes Select throw.
        /// </summary>
        protected List<PIItemDTO> Convert2ItemDTO2New(List<DistinctInnerItemInfo> items)
        {
            var list = items.Select(item => new PIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_brand = item.item_brand,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                item_clsno = item.item_clsno,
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
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                purchase_spec = item.purchase_spec,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                item_picture = item.item_picture,
                size_name = item.size_name,
                fabric_no = item.fabric_no, //面料号 add 2017-12-25
                lining_no = item.lining_no, //里料号 add 2017-12-25
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                package_ratio = item.package_ratio
            }).ToList();
            return list;
        }

        #region 业务参数
        /// <summary>
        /// Each flag in this region calls the purchase-setting service on every read. Nothing is
        /// cached in this class, so the values follow the current settings.
        /// </summary>
        public bool UseMainSupply
        {
            get { return _poSetSrv.UseMainSupply(); }
        }
        public bool PromptInPriceLargerCost
        {
            get { return _poSetSrv.PromptInPriceLargerCost(); }
        }
        public bool PromptInPriceLargerInfoIn
        {
            get { return _poSetSrv.PromptInPriceLargerInfoIn(); }
        }
        public bool MustOrder
        {
            get { return _poSetSrv.MustOrder(); }
        }
        public bool PromptPayAfterApprove
        {
            get { return _poSetSrv.PromptPayAfterApprove(); }
        }
        public bool AutoCalcPrice
        {
            get { return _poSetSrv.AutoCalcPrice(); }
        }
        public bool PiZero
        {
            get { return _poSetSrv.PiZero(); }
        }
        public bool PiUpdateInPrice
        {
            get { return _poSetSrv.PiUpdateInPrice(); }
        }
        public bool PiUpdateSupply
        {
            get { return _poSetSrv.PiUpdateSupply(); }
        }
        public bool InOnlyOne
        {
            get { return _poSetSrv.InOnlyOne(); }
        }
        public bool PiQtyLimitByOrder
        {
            get { return _poSetSrv.PiQtyLimitByOrder(); }
        }

        public bool BranchInOutByCenter
        {
            get { return _poSetSrv.BranchInOutByCenter(); }
        }

        public string PosPrintLeftPad
        {
            get { return _poSetSrv.PosPrintLeftPad(); }
        }

        //超订是否允许入库
        public bool OverNotIn
        {
            get { return _poSetSrv.OverNotIn(); }
        }

        //忽略商品批次 add 2017-11-29
        public bool IgnoreItemBatch
        {
            get { return _poSetSrv.IgnoreItemBatch(); }
        }
        #endregion

        /// <summary>
        /// Returns the number of usable items and fills validItems, or returns 0 with msg set. With
        /// exactly one candidate, the checks below run in order and the first failure produces a
        /// message naming itemNo. With several candidates, only the final filter applies, so status
        /// is not checked and no per-item message is produced.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            var tmpItems = items ?? new List<InnerItemInfo>();
            if (tmpItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (tmpItems.Count == 1)
            {
                var item = tmpItems.First();
                // The order of the checks decides which message appears. For example, an item with
                // status "1" and item_stock "0" gets the stock-or-bundle message even when its
                // sale_flag is "3".
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else if (item.item_stock != "1" || item.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                else if (string.Equals(item.combine_sta, "1"))
                {
                    msg = string.Format("商品【{0}】为捆绑商品，不允许采购！", itemNo);
                    return 0;
                }
                //sale_flag 商品销售时是否可以发生任何业务------0：可以 1：禁止  2：淘汰  3：停购
                //item_stock 是否管理库存------------------------0：不管理，1：管理
                //combine_sta 0：非捆绑，1：捆绑（Bundling商品）
            }
            // This filter also drops combine_sta "P", which the single-item checks do not test. A
            // single item with status "1", item_stock "1", sale_flag "0" and combine_sta "P"
            // passes those checks and ends here with the generic no-match message. With two items,
            // one of them with sale_flag "3", the result is 1.
            validItems = tmpItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }


        #region
        /// <summary>
        /// This filter is looser than ValidateItems: it ignores status and item_stock, and drops
        /// only sale_flag "2" or "3" and combine_sta "1" or "P". items must not be null.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var tmpItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            return tmpItems;
        }
        #endregion

        /// <summary>
        /// Runs the same ordered checks as the single-item branch of ValidateItems and returns
        /// false with the first matching message. combine_sta "P" is not rejected here.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            //sale_flag 商品销售时是否可以发生任何业务------0：可以 1：禁止  2：淘汰  3：停购
            //item_stock 是否管理库存------------------------0：不管理，1：管理
            //combine_sta 0：非捆绑，1：捆绑（Bundling商品）
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" || item.combine_sta == "1")
            {
                msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            else if (string.Equals(item.combine_sta, "1"))
            {
                msg = string.Format("商品【{0}】为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        ///获取流水记录附带属性,如库存数量,账面可用等
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo">当前登录仓</param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Stock is read for the branch given in queryParams, not for loginBranchNo. With no
            // branchNo entry, an empty branch number is passed to the stock lookup.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }
        /// <summary>
        /// 创建蓝牙打印内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(PIMasterDTO master, List<PIDetailDTO> details)
        {
            // 打印时是否显示库存数量的开关
            var item_value = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0");
            // The stock quantity column is printed only when the purchase_kcsl system value is
            // "1". The default given for the lookup is "0".
            bool isOpenTagPrint = item_value == "1";

            var commonSrv = new EVMETOR.ESHOP5.Application.Common.CommonAppService();

            //判断是否有供应商权限(add 2018.5.7)
            bool isSupVisible = commonSrv.branchIsSupVisible(master.branch_no.Substring(0, 4));
            // Visibility is checked with the first four characters of branch_no, so branch_no must
            // be at least four characters long or Substring throws. When the supplier is not
            // visible, the supplier name on the caller's master object is itself replaced with
            // asterisks.
            if (!isSupVisible)
            {
                master.sup_name = "****";
            }

            // The slip is collected as bytes from the helper's text and two-column pieces, then
            // decoded as UTF-8 at the end. The helper's byte output therefore has to be UTF-8 for
            // the returned string to read correctly.
            List<byte> bytes = new List<byte>();
            var cutLine = new BluetoothPrintHelper();
            //标题
            bytes.AddRange(cutLine.GetText("采购收货单" + "\n"));
            StringBuilder sb = new StringBuilder();
            //单号：
            sb.Append(cutLine.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            // A null voucher number and an unset work_date print as empty values, not as
            // placeholders.
            sb.Append("订单号:" + (master.voucher_no == null ? "" : master.voucher_no) + "\n");
            sb.Append("供应商:" + master.sup_name + "\n");
            sb.Append("收货仓库:" + master.branch_name + "\n");
            sb.Append("审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append(cutLine.DashLine);
            bytes.AddRange(cutLine.GetText(sb.ToString()));

            decimal rQty = 0;
            decimal amt = 0;
            //数量金额
            if (!isOpenTagPrint)
            {
                bytes.AddRange(cutLine.GetTwoColumn("款号/品名", "数量\n"));
            }
            else
            {
                // With the stock switch on, the header and every line gain a stock quantity
                // column. Each line's quantity and stock values are left-padded to eight
                // characters.
                bytes.AddRange(cutLine.GetTwoColumn("款号/品名", "数量".PadLeft(4, ' ') + "库存数量".PadLeft(6, ' ') + "\n"));
            }

            // details must not be null. Each item prints its number and name on one line, then its
            // values in the right column on the next.
            foreach (var item in details)
            {
                //商品款号 + 商品名称 数量
                bytes.AddRange(cutLine.GetText(item.item_no + "/" + item.item_name + "\n"));

                if (!isOpenTagPrint)
                    bytes.AddRange(cutLine.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00") + "\n"));
                else
                    bytes.AddRange(cutLine.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00").PadLeft(8, ' ') + Convert.ToDecimal(item.stock_qty).ToString("0.00").PadLeft(8, ' ') + "\n"));

                // Each line is rounded to two decimals before it is added, so the totals are sums
                // of rounded values. For example, quantities 2.346 and 1.004 become 2.35 and 1.00,
                // giving a total of 3.35. A null quantity or amount counts as 0 through
                // Convert.ToDecimal.
                rQty += Math.Round(Convert.ToDecimal(item.real_qty), 2);
                amt += Math.Round(Convert.ToDecimal(item.sub_amt), 2);
            }

            bytes.AddRange(cutLine.GetText(cutLine.DashLine));
            bytes.AddRange(cutLine.GetTwoColumn("合计:", rQty.ToString() + "\n"));
            bytes.AddRange(cutLine.GetTwoColumn("金额合计:", amt.ToString() + "\n"));
            bytes.AddRange(cutLine.GetText("备注:" + master.memo + "\n"));
            bytes.AddRange(cutLine.GetText("取货人签名:" + "\n" + "\n" + "\n" + "\n"));
            bytes.AddRange(cutLine.GetText("收货人签名:" + "\n" + "\n" + "\n" + "\n"));

            string content = System.Text.Encoding.UTF8.GetString(bytes.ToArray());
            return content;
        }

        /// <summary>
        /// Builds a blank entry line for an item. Descriptive fields are copied, every quantity and
        /// amount starts at 0, and the memo is empty. Sale and purchase prices fall back to 0 when
        /// the item has none, and the cost comes from avg_cost.
        /// </summary>
        protected override PIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var detailObj = new PIDetailDTO();
            //商品编号
            detailObj.item_no = item.item_no;
            //商品名称
            detailObj.item_name = item.item_name;
            //辅助码
            detailObj.item_subno = item.item_subno;
            //供应商ID
            detailObj.item_supcust = item.item_supcust;
            //商品备注
            detailObj.item_rem = item.item_rem;
            //商品规格
            detailObj.item_size = item.item_size;
            //购货规格
            detailObj.spec = item.purchase_spec;
            //税率
            detailObj.tax = item.purchase_tax;
            //计量单位
            detailObj.unit_no = item.unit_no;
            //商品价格
            detailObj.item_price = item.item_price;
            //属性
            detailObj.pro_code1 = item.pro_code1;
            detailObj.pro_code2 = item.pro_code2;
            detailObj.pro_code3 = item.pro_code3;
            detailObj.pro_code4 = item.pro_code4;
            detailObj.pro_code5 = item.pro_code5;
            detailObj.pro_code6 = item.pro_code6;
            detailObj.stock_type = item.stock_type;

            //ishop独有字段
            //请购数量
            detailObj.large_qty = (decimal)0;
            //实收数量
            detailObj.real_qty = (decimal)0;
            //实发数量
            detailObj.send_qty = (decimal)0;

            detailObj.sale_price = item.sale_price ?? (decimal)0;
            detailObj.price = item.price ?? (decimal)0;

            detailObj.cost_price = item.avg_cost ?? (decimal)0;

            //小计金额
            detailObj.sub_amt = (decimal)0;
            //销售金额
            detailObj.sale_total = (decimal)0;
            //税额
            detailObj.tax_amt = (decimal)0;
            //备注
            detailObj.memo = "";
            detailObj.place_no = item.place_no;
            detailObj.place_name = item.place_name;

            //箱规 add 2017-08-15
            detailObj.package_ratio = item.package_ratio ?? 0;
            //未税收入add 2017-09-07
            detailObj.untaxed_income = (decimal)0;
            //品牌名称 modify 180511
            detailObj.item_brandname = item.item_brandname;
            //分类名称 modify 180511
            detailObj.item_clsname = item.item_clsname;

            detailObj.lining_name = item.lining_name;
            detailObj.fabric_name = item.fabric_name;

            detailObj.item_picture = item.item_picture;

            return detailObj;
        }

        /// <summary>
        /// Same rules as the overload above. It also copies the barcode, color, size, fabric and
        /// lining fields from item, and package_ratio falls back to 0.
        /// </summary>
        protected override PIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string item_barcode)
        {
            var detailObj = new PIDetailDTO();
            //商品编号
            detailObj.item_no = item.item_no;
            //商品名称
            detailObj.item_name = item.item_name;
            //辅助码
            detailObj.item_subno = item.item_subno;
            //供应商ID
            detailObj.item_supcust = item.item_supcust;
            //商品备注
            detailObj.item_rem = item.item_rem;
            //商品规格
            detailObj.item_size = item.item_size;
            //购货规格
            detailObj.spec = item.purchase_spec;
            //税率
            detailObj.tax = item.purchase_tax;
            //计量单位
            detailObj.unit_no = item.unit_no;
            //商品价格
            detailObj.item_price = item.item_price;
            //属性
            detailObj.pro_code1 = item.pro_code1;
            detailObj.pro_code2 = item.pro_code2;
            detailObj.pro_code3 = item.pro_code3;
            detailObj.pro_code4 = item.pro_code4;
            detailObj.pro_code5 = item.pro_code5;
            detailObj.pro_code6 = item.pro_code6;
            detailObj.stock_type = item.stock_type;

            //ishop独有字段
            //请购数量
            detailObj.large_qty = (decimal)0;
            //实收数量
            detailObj.real_qty = (decimal)0;
            //实发数量
            detailObj.send_qty = (decimal)0;

            detailObj.sale_price = item.sale_price ?? (decimal)0;
            detailObj.price = item.price ?? (decimal)0;

            detailObj.cost_price = item.avg_cost ?? (decimal)0;

            //小计金额
            detailObj.sub_amt = (decimal)0;
            //销售金额
            detailObj.sale_total = (decimal)0;
            //税额
            detailObj.tax_amt = (decimal)0;
            //备注
            detailObj.memo = "";
            detailObj.place_no = item.place_no;
            detailObj.place_name = item.place_name;
            detailObj.package_ratio = item.package_ratio ?? 0;
            //未税收入add 2017-09-07
            detailObj.untaxed_income = 0;
            //条码
            detailObj.item_barcode = item.item_barcode;
            detailObj.color_id = item.color_id;
            detailObj.color_name = item.color_name;
            detailObj.size_id = item.size_id;
            detailObj.size_name = item.size_name;
            detailObj.fabric_no = item.fabric_no;
            detailObj.lining_no = item.lining_no;
            detailObj.item_picture = item.item_picture;

            //得到款式相关名称品牌等等
            detailObj.item_brandname = item.item_brandname;
            //分类名称 modify 180511
            detailObj.item_clsname = item.item_clsname;
            detailObj.lining_name = item.lining_name;
            detailObj.fabric_name = item.fabric_name;

            return detailObj;
        }


        //判断供应商是否允许使用，供应商扫描枪需使用add 2017-07-19
        public SupOutCheckDTO GetSupOutCheckFlag(string id)
        {
            // Reads the supplier row by supplier number. If no row is found, the DTO is returned
            // with its default values. The three columns are read from the first row, and the two
            // numeric ones are converted through SIString.TryInt.
            SupOutCheckDTO supDTO = new SupOutCheckDTO();
            try
            {
                string sql = @"SELECT * FROM t_bd_supcust_info WHERE supcust_no = @supcust_no";
                var dt = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, new SqlParameter[] { new SqlParameter("@supcust_no", id ?? "") });
                if (dt != null && dt.Rows.Count > 0)
                {
                    //是否允许通过出库报表管控
                    supDTO.check_out_flag = dt.Rows[0]["check_out_flag"].ToString();
                    //最多可出数量
                    supDTO.check_out_date = SIString.TryInt(dt.Rows[0]["check_out_date"]);
                    //可出数量天数
                    supDTO.check_out_day = SIString.TryInt(dt.Rows[0]["check_out_day"]);
                }
            }
            catch (Exception ex)
            {
                // On any exception, the exception message is placed in check_out_flag. A caller
                // therefore receives the error text in the flag field, not an exception.
                supDTO.check_out_flag = ex.Message;
            }
            return supDTO;
        }

        /// <summary>
        /// 获取明细信息，手机端需求add 2017-08-25
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<PIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // A negative page index or a non-positive page size throws before any query runs; null
            // values pass on unchanged. total comes from the inner query. The rows are mapped for
            // branchNo, and an empty list is returned when nothing maps.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var dtls = new List<PIDetailDTO>();
            var detailInfo = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var list = GetDetailDTO(detailInfo, branchNo);
            if (list != null && list.Any())
                dtls.AddRange(list);


            return dtls;
        }

        /// <summary>
        /// 获取明细信息，手机端需求add 2017-08-25
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<PIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Validates its arguments the same way as the overload above, and also passes the sort
            // name and direction to the inner query.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var dtls = new List<PIDetailDTO>();
            var detailInfo = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            var list = GetDetailDTO(detailInfo, branchNo);
            if (list != null && list.Any())
                dtls.AddRange(list);
            // The mapped rows are sorted again in memory through a curried sorter that takes the
            // sort name first and then the direction. This reorders only the rows the inner query
            // returned for the requested page.
            dtls = this.OrderByDetailDTOList(dtls)(sort)(asc);
            return dtls;
        }

        #region 条码导入
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // For every row, real_qty is replaced by qty, and sub_amt is recalculated as qty times
            // valid_price. An unreadable qty or price counts as 0; for example, qty 3 and
            // valid_price 12.5 give 37.5. The table must contain each named column, or the row
            // indexer throws.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                //获取数据
                DataRow dr = bdTable.Rows[i];
                decimal real_qty = SIConverter.TryDec(dr["real_qty"], 1);
                decimal qty = SIConverter.TryDec(dr["qty"], 0);
                decimal sub_amt = SIConverter.TryDec(dr["sub_amt"], 0);
                decimal tax = SIConverter.TryDec(dr["tax"], 0);
                decimal valid_price = SIConverter.TryDec(dr["valid_price"], 0);
                //设置数据
                dr["real_qty"] = qty;
                dr["sub_amt"] = qty * valid_price;
            }
        }

        #endregion

        /// <summary>
        /// A line counts as changed when its item, valid price, received quantity or memo differs.
        /// A difference only in sub_amt or any other field is not detected here.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            if (!string.Equals(originModel.item_no, model.item_no))
            {
                return true;
            }
            if (!(decimal.Equals(originModel.valid_price, model.valid_price) && object.Equals(originModel.valid_price, model.valid_price)))
            {
                return true;
            }
            if (!(decimal.Equals(originModel.real_qty, model.real_qty) && object.Equals(originModel.real_qty, model.real_qty)))
            {
                return true;
            }
            if (!string.Equals(originModel.memo, model.memo))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the edited fields onto the original entity and returns that same object, so the
        /// entity already loaded is the one that gets updated. sub_amt is copied along with the
        /// fields that are compared.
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
        /// Without a sort key, the items are ordered ascending by item number. With a sort key, a
        /// null value or an unknown name falls back to item_no, while an empty name leaves the list
        /// unsorted. When sort is present, an order entry must also exist, because it is read
        /// through the indexer.
        /// </summary>
        protected override List<PIItemDTO> SortList(List<PIItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            if (dicQueryParams.ContainsKey("sort"))
            {
                var sortName = dicQueryParams["sort"] == null ? "item_no" : Convert.ToString(dicQueryParams["sort"]);
                var order = dicQueryParams["order"] == null ? "" : Convert.ToString(dicQueryParams["order"]);
                // Only the exact lower-case string "asc" sorts ascending. Any other value,
                // including "ASC" or an empty value, sorts descending; for example, sort price
                // with order desc orders by price from high to low.
                var isAsc = string.Equals(order, "asc");
                Func<PIItemDTO, object> sortFunc = null;
                if (!string.IsNullOrEmpty(sortName))
                {
                    switch (sortName)
                    {
                        case "item_no":
                            sortFunc = e => e.item_no;
                            break;
                        case "item_subno":
                            sortFunc = e => e.item_subno;
                            break;
                        case "item_name":
                            sortFunc = e => e.item_name;
                            break;
                        case "unit_no":
                            sortFunc = e => e.unit_no;
                            break;
                        case "item_size":
                            sortFunc = e => e.item_size;
                            break;
                        case "item_rem":
                            sortFunc = e => e.item_rem;
                            break;
                        case "price":
                            sortFunc = e => e.price;
                            break;
                        case "sale_price":
                            sortFunc = e => e.sale_price;
                            break;
                        case "stock_qty":
                            sortFunc = e => e.stock_qty;
                            break;
                        default:
                            sortFunc = e => e.item_no;
                            break;
                    }
                    if (isAsc)
                    {
                        items = items.OrderBy(sortFunc).ToList();
                    }
                    else
                    {
                        items = items.OrderByDescending(sortFunc).ToList();
                    }
                }
            }
            else
            {
                Func<PIItemDTO, object> sortFunc = e => e.item_no;
                items = items.OrderBy(sortFunc).ToList();
            }
            return items;
        }

        /// <summary>
        /// Convert2ItemDTO
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private List<PIItemDTO> Convert2ItemDTO_New(List<PIItemDTO> items)
        {
            // Copies item DTOs into new instances. spec is filled from purchase_spec, but
            // purchase_spec itself is not carried over to the copy, and neither are the brand and
            // class numbers.
            var list = items.Select(item => new PIItemDTO()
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
                fabric_no = item.fabric_no, //面料号 add 2017-12-25
                lining_no = item.lining_no, //里料号 add 2017-12-25
                combine_sta = item.combine_sta,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                sort_no = item.sort_no
            }).ToList();
            return list;
        }

        public override List<SqlParameter> GetParameter(string stockNo, Dictionary<string, object> queryParams)
        {

            // Unless an exact match is requested, the item number is wrapped in percent signs for
            // a substring LIKE match; for example, A12 becomes %A12%. A missing itemNo then
            // becomes %%. The returned parameters are @branchno, set from stockNo, and @itemno.
            bool isExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            if (!isExactMatch)
            {
                itemNo = "%" + itemNo + "%";
            }

            return new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo) };
        }


        #region old

        #endregion
    }
}
