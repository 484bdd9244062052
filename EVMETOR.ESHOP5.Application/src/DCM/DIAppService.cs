using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Setting and number services are created in the constructor and shared by every method;
        /// the flag properties delegate to them on each read.
        /// </summary>
        private IDISetting _diSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IDOSetting _doSetSrv;
        private ISysSettingService _sysSetSrv;
        private bool isZBInOut;
        public bool IsZBInOut { get { return isZBInOut; } }

        public DIAppService()
            : base(new DIValidator())
        {
            _diSetSrv = new DISetting();
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            // The value is read once per instance, so a change to the system setting takes effect
            // only for newly constructed services. It is true only for the exact string "1", and
            // the default "0" applies when the setting is absent.
            isZBInOut = _sysSetSrv.GetSystemValByVarId("dcm_in_out", "0").Equals("1");//直调入库单允许修改

        }
        //验证器
        protected virtual IDIValidator Validator
        {
            // The base constructor receives a DIValidator, so this cast holds as long as
            // SheetValidator is that instance.
            get { return (IDIValidator)base.SheetValidator; }
        }

        #region 基类属性和方法的重写
        protected override t_im_sheet_master CreateNewMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, which the caller must treat as nothing to save.
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // The sheet number is drawn with the "DI" prefix for the login branch (branchNo), not
            // for dto.branch_no. branch_flag records that same login branch.
            master.sheet_no = this._sheetNoSrv.GetSheetNo("DI", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            // A "+" sign keeps branch_no and d_branch_no in the DTO's direction;
            // CreateNewMasterByDiffer uses the same convention to decide whether to swap them.
            master.db_no = "+";
            master.trans_no = "DI";
            return master;
        }

        protected override t_im_sheet_master CreateUpdateMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster this has no null check, and it leaves oper_id, oper_date and
            // sheet number generation to the stored row. Editing always drops the sheet back to
            // not-approved.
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
            return master;
        }

        protected override t_im_sheet_detail CreateDetail(string sheetNo, DIDetailDTO dto)
        {
            // Only these columns are copied; the DTO's price maps to valid_price, which the detail
            // SQL later multiplies by the barcode quantity to produce sub_amt.
            t_im_sheet_detail detail = new t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.sale_price = dto.sale_price;
            detail.valid_price = dto.price;
            detail.produce_date = dto.produce_date;
            detail.valid_date = dto.valid_date;
            return detail;
        }


        protected override t_im_sheet_master CreateApproveMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            // The approver is the current operator and work_date is stamped now; memo is not
            // copied, so approval leaves it untouched.
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;


            return master;
        }

        protected override DIMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns an empty DTO, so nothing from the master entity is carried over through this
            // path.
            return new DIMasterDTO();
        }
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string rather than an exception, and that empty code
            // is passed on to the price lookups.
            string priceCode = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string bigSmall = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // Only the first price returned by each lookup is used; when a lookup returns nothing,
            // the existing price or sale_price on obj is left unchanged.
            List<PriceDTO> priceLst = GetSchemePrice(new List<string>() { obj.item_no }, bigSmall, priceCode, loginBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // stock_qty comes from the dBranchNo branch and other_stock from the branchNo branch;
            // a missing key means an empty branch code is queried.
            string priceCode = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, dBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, priceCode);
            // isOtherStore is cast directly, so it must hold a value here.
            if (string.IsNullOrWhiteSpace(dBranchNo) == false && (bool)obj.isOtherStore)
            {
                // The filter is a prefix match, so with dBranchNo "01" the rows for branches "01",
                // "0101" and "012" are all removed from StoreStock.
                obj.StoreStock = obj.StoreStock.Where(p => !p.branch_no.StartsWith(dBranchNo)).ToList();
            }
        }
        public override List<DIDetailDTO> GetFooterDTO(List<DIDetailDTO> details)
        {
            // The result always holds exactly one row. For two details with real_qty 2 and 3 and
            // sub_amt 20 and 30, the row carries real_qty 5 and sub_amt 50, and null values count
            // as 0.
            List<DIDetailDTO> dtoLst = new List<DIDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal A = 0;
                decimal B = 0;
                decimal C = 0;
                decimal D = 0;
                decimal E = 0;//税额合计
                foreach (var detail in details)
                {
                    A += (detail.large_qty ?? 0);
                    B += (detail.real_qty ?? 0);
                    C += (detail.sub_amt ?? 0);
                    D += (detail.sale_total ?? 0);
                    E += (detail.tax_amt ?? 0);
                }

                DIDetailDTO dto = new DIDetailDTO();
                dto.item_no = "合计";
                dto.large_qty = A;
                dto.real_qty = B;
                dto.sub_amt = C;
                dto.sale_total = D;
                dto.tax_amt = E;
                dtoLst.Add(dto);

            }
            // A null or empty input still yields a single caption row with no amounts set, so the
            // grid footer always has a row to bind.
            if (dtoLst.Count == 0)
            {
                DIDetailDTO dto = new DIDetailDTO();
                dto.item_no = "合计";
                dtoLst.Add(dto);
            }
            return dtoLst;
        }
        #region 调用统一参数
        /// <summary>
        /// 参照数据查询条件,默认查询全部
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // All four lookup entry points share one filter builder, so a change there affects
            // item entry, scanning, selection and import alike.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 扫描查询条件,默认查询全部
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 选择商品查询条件,默认查询全部
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 导入查询条件,默认查询全部
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// The list is always empty, so the base query applies no extra conditions from
        /// dicQueryParams.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExprLst = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExprLst;
        }

        /// <summary>
        /// 创建小票打印需要的数据,蓝牙打印机使用
        /// </summary>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(DIMasterDTO master, List<DIDetailDTO> details)
        {
            // Each printHelper call returns raw bytes. They are appended in print order and
            // decoded as UTF-8 only at the end, so any non-text command bytes the helper emits
            // pass through that decode.
            List<byte> retPrintContent = new List<byte>();
            BluetoothPrintHelper printHelper = new BluetoothPrintHelper();
            retPrintContent.AddRange(printHelper.GetText("直调入库单\n"));

            StringBuilder sbTitle = new StringBuilder();
            sbTitle.Append(printHelper.DashLine);
            sbTitle.Append("No:" + master.sheet_no + "\n");
            // branch_name and d_branch_name are trimmed, so both must be non-null or a
            // NullReferenceException is thrown.
            sbTitle.Append("调出:" + master.branch_name.Trim() + "\n");
            sbTitle.Append("调入:" + master.d_branch_name.Trim() + "\n");
            sbTitle.Append("审核时间:" + ((master.work_date == null) ? "" : master.work_date.ToString()) + "\n");
            sbTitle.Append("审核人:" + master.confirm_manName + "\n");
            sbTitle.Append("制单人:" + master.oper_name + "\n");
            sbTitle.Append(printHelper.DashLine);
            retPrintContent.AddRange(printHelper.GetText(sbTitle.ToString()));
            decimal totalReal = 0;
            retPrintContent.AddRange(printHelper.GetTwoColumn("款号/品名", "数量\n"));
            // Each item prints as a name line followed by a quantity line in the right column.
            foreach (DIDetailDTO detail in details)
            {
                retPrintContent.AddRange(printHelper.GetText(detail.item_no.Trim() + "/" + detail.item_name + "\n"));
                // A null real_qty converts to 0, so it prints as 0.00 and adds nothing to the
                // total.
                retPrintContent.AddRange(printHelper.GetTwoColumn("", Convert.ToDecimal(detail.real_qty).ToString("0.00") + "\n"));
                // Each line is rounded to two decimals before it is added, so the printed total is
                // the sum of the rounded values.
                totalReal = totalReal + Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            retPrintContent.AddRange(printHelper.GetText(printHelper.DashLine));
            retPrintContent.AddRange(printHelper.GetTwoColumn("合计:", totalReal.ToString() + "\n"));
            retPrintContent.AddRange(printHelper.GetText("备注:" + master.memo + "\n"));
            retPrintContent.AddRange(printHelper.GetText("取货人签名:\n\n\n\n"));
            retPrintContent.AddRange(printHelper.GetText("收货人签名:\n\n\n\n"));

            return Encoding.UTF8.GetString(retPrintContent.ToArray());
        }

        /// <summary>
        /// 区域配送单审核生成
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                // Each of these flag properties calls its setting service on every read, without
                // caching, unlike IsZBInOut.
                return _diSetSrv.TransApprArea();
            }
        }
        /// <summary>
        /// 总部配送单审核生成
        /// </summary>
        public bool TransApprHQ
        {
            get
            {
                return _diSetSrv.TransApprHQ();
            }
        }

        /// <summary>
        /// 采购单生成
        /// </summary>
        public bool TransInBySheet { get { return _diSetSrv.TransInBySheet(); } }

        /// <summary>
        /// 物流发货生成
        /// </summary>
        public bool TransInBySend { get { return _diSetSrv.TransInBySend(); } }

        /// <summary>
        /// 单据审核生成
        /// </summary>
        public bool TransSheetApp { get { return _diSetSrv.TransSheetApp(); } }

        /// <summary>
        /// 是否双向允许修改
        /// </summary>
        public bool DcmInOut
        {
            get
            {
                // DcmInOut, InOnlyOne, AreaDcmInOut and IgnoreItemBatch read the DO setting
                // service rather than the DI one.
                return _doSetSrv.DcmInOut();
            }
        }

        /// <summary>
        /// 单明细数限制（1：限制）
        /// </summary>
        public bool InOnlyOne { get { return _doSetSrv.InOnlyOne(); } }

        /// <summary>
        /// 双向允许修改生成相反数（区域加盟）
        /// </summary>
        public bool AreaDcmInOut
        {
            get
            {
                return _doSetSrv.AreaDcmInOut();
            }
        }

        /// <summary>
        /// 忽略批次差异
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return _doSetSrv.IgnoreItemBatch();
            }
        }

        /// <summary>
        /// 是否有生成率差异
        /// </summary>
        public bool TransInProduceDifferenceForOther
        {
            get
            {
                return _diSetSrv.TransInProduceDifferenceForOther();
            }
        }
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Items are kept only when they are not marked sale_flag "2" and have item_stock "1".
            List<InnerItemInfo> retList = items.Where(e => e.sale_flag != "2"
            && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return retList;
        }
        /// <summary>
        /// The checks run in order and the first failure sets msg and returns false. An item with
        /// status "1", item_stock "1" and a sale_flag other than "2" passes.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            // An item with item_stock other than "1" passes this check only when combine_sta is
            // "P".
            if (item.item_stock != "1" && item.combine_sta != "P")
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

        protected override List<DIItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            List<DIItemDTO> retList = new List<DIItemDTO>();
            // With no measure rows, or no rows for this item_no, the single-argument overload
            // decides the result.
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            var tempItemMeasures = items.Where(m => m.item_no == item.item_no);

            if (tempItemMeasures == null || tempItemMeasures.Count() <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            // One DTO is built for each matching row. Barcode, colour and size come from that row,
            // while every other field comes from the distinct item, so an item with three barcodes
            // yields three DTOs.
            tempItemMeasures.ToList().ForEach(p =>
            {
                retList.Add(new DIItemDTO()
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
                    price = item.price,
                    cost_price = item.avg_cost,
                    sale_price = item.sale_price,
                    product_area = item.product_area,
                    valid_days = item.valid_days,
                    stock_qty = item.stock_qty,
                    place_no = item.place_no,
                    place_name = item.place_name,
                    item_barcode = p.item_barcode,
                    color_id = p.color_id,
                    color_name = p.color_name,
                    size_id = p.size_id,
                    size_name = p.size_name,
                    item_picture = item.item_picture,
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

        protected override DIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            // A new detail starts with zero quantity, amounts and tax amount and an empty memo,
            // using the scanned or chosen barcode passed in.
            return new DIDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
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
                item_clsname = item.item_clsname,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost, //采购成本价
                sub_amt = 0, //含税成本价金额
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                item_brandname = item.item_brandname,
                item_barcode = itemBarcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name

            };
        }

        public List<DIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // A null pageIndex or pageSize is allowed and passed on to GetInnerDetails. Only
            // negative indexes and non-positive sizes are rejected.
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
            List<DIDetailDTO> retLst = new List<DIDetailDTO>();
            IQueryable<t_im_sheet_detail> innerLst = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            // total comes from the paged entity query, and the rows are mapped to DTOs for
            // branchNo.
            List<DIDetailDTO> detailLst = GetDetailDTO(innerLst, branchNo);
            if (detailLst != null && detailLst.Any())
            {
                retLst.AddRange(detailLst);
            }
            return retLst;
        }

        public List<DIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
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
            List<DIDetailDTO> retLst = new List<DIDetailDTO>();
            // The sort is applied twice, once in the entity query and once to the mapped DTOs, so
            // the returned order follows the DTO sort.
            IQueryable<t_im_sheet_detail> innerLst = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<DIDetailDTO> detailLst = GetDetailDTO(innerLst, branchNo);
            if (detailLst != null && detailLst.Any())
            {
                retLst.AddRange(detailLst);
            }
            // OrderByDetailDTOList is curried: it takes the list, then the sort key, then the
            // direction.
            retLst = this.OrderByDetailDTOList(retLst)(sort)(asc);
            return retLst;
        }

      
        /// <summary>
        /// 得到明细的sql字符串
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder sbSql = new StringBuilder();

            // A detail yields one row for each barcode quantity row, and real_qty is that
            // barcode's quantity, not detail.real_qty. Example: valid_price 10, qty 3, tax 0.13
            // gives sub_amt 30 and tax_amt round(30*0.13/1.13,4)=3.4513. With sale_price 15,
            // sale_total is 45 and avg_rate is (45-30)/45=0.3333. When sale_total is 0 the divisor
            // becomes 1. my_stock and other_stock sum barcode stock over every branch whose code
            // starts with the master's branch_no or d_branch_no. The target subquery takes
            // max(place_no) per branch, item and barcode so each row joins at most one place. The
            // query expects a @sheetNo parameter.
            sbSql.Append(@"
                SELECT detail.flow_id,
		                detail.row_id,
		                RTRIM(detail.item_no) AS item_no,
		                detail.item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                0.00 AS avg_cost,
		                bd.package_ratio,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                isnull(barcodeQty.qty,0.00) AS real_qty,
		                sup.sup_name,
		                bd.item_clsno,
		                cls.item_clsname,
		                detail.sheet_no,
		                detail.memo,
		                detail.sale_price,
		                master.branch_no,
		                master.d_branch_no,
		                bd.stock_type,
		                (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,	
		                detail.tax,
		                detail.valid_price AS price,
		                bd.valid_days,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS my_stock,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.d_branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS other_stock,
		                bd.product_area,
		                isnull(target.place_no,'') as place_no,
		                isnull(place.place_name,'') as place_name,
		                barcode.item_barcode,
		                bd.item_brand,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
		                color.color_id,
		                color.color_name,
		                size.size_id,
		                size.size_name,
		                bd.lining_no,
		                isnull(lining.lining_name,'') lining_name,
		                bd.fabric_no,
		                isnull(fabric.fabric_name,'') fabric_name,
		                bd.item_picture,
		                round(detail.sale_price * isnull(barcodeQty.qty,0.00),4) AS sale_total,
		                round((ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) * detail.tax / (1+ detail.tax),4) AS tax_amt,
		                round((detail.sale_price * isnull(barcodeQty.qty,0.00) - ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) / (CASE WHEN ISNULL(detail.sale_price * isnull(barcodeQty.qty,0.00),0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * isnull(barcodeQty.qty,0.00),0.00) end ),4) AS avg_rate,
                        isnull(size.sort_no,0) as sort_no
                FROM t_im_sheet_detail detail
                INNER JOIN dbo.t_im_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN t_bd_supcust_info sup ON bd.main_supcust = sup.supcust_no
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as target on master.d_branch_no = target.branch_no and detail.item_no = target.item_no and barcodeQty.item_barcode = target.item_barcode --只取其中一条
                left join t_bd_item_place place on target.place_no=place.place_no
			");

            // The SQL has no ORDER BY keyword, so orderBy is appended as written and must carry
            // the whole clause.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sbSql.Append(orderBy);
            }
            return sbSql.ToString();
        }
        /// <summary>
        /// dbNo "+" keeps the source direction, and any other non-empty value swaps branch_no and
        /// d_branch_no. A null or empty dbNo leaves both branch fields unset. The new sheet is
        /// created already approved by operId, and supcust_no is not copied.
        /// </summary>
        protected t_im_sheet_master CreateNewMasterByDiffer(t_im_sheet_master dto, string operId, string branchNo, string tranNo, string dbNo)
        {
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
            if (!string.IsNullOrEmpty(dbNo))
            {
                if (dbNo == "+")
                {
                    master.branch_no = dto.branch_no;
                    master.d_branch_no = dto.d_branch_no;
                }
                else
                {
                    master.branch_no = dto.d_branch_no;
                    master.d_branch_no = dto.branch_no;
                }
            }
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sheet_no = this._sheetNoSrv.GetSheetNo(tranNo, branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.Approved;
            master.work_date = DateTime.Now;
            master.confirm_man = operId;
            master.order_status = OrderStatus.Not;
            master.db_no = dbNo;
            master.trans_no = tranNo;
            master.md_flag = "0";
            return master;
        }
        protected t_im_sheet_barcode_qty CreateNewBarcodeQtyDetail(string sheetNo, t_im_sheet_barcode_qty dto)
        {
            // trans_no is the first two characters of the sheet number, so a number shorter than
            // two characters throws ArgumentOutOfRangeException. line_no is always 0 and a null
            // qty2 becomes 0.
            string tran_no = sheetNo.Substring(0, 2);
            return new t_im_sheet_barcode_qty()
            {
                item_no = dto.item_no,
                trans_no = tran_no,
                sheet_no = sheetNo,
                line_no = 0,
                item_barcode = dto.item_barcode,
                qty = dto.qty,
                qty2 = dto.qty2 == null ? 0 : dto.qty2,
            };
        }
        protected void BeforeNewSaveByDiffer(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            // Amounts use nullable arithmetic. Details 2×5 and 3×4 give sheet_amt 22, but any null
            // real_qty or valid_price makes that sub_amt null, and from then on sheetAmt stays
            // null.
            decimal? sheetAmt = 0;
            foreach (var m in details)
            {
                m.sub_amt = m.real_qty * m.valid_price;
                sheetAmt = sheetAmt + m.sub_amt;
            }
            master.sheet_amt = sheetAmt;
        }
        protected bool SaveNewByDiffer(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // When details is empty, sheet_amt is not computed and only the master is saved.
                if (details != null && details.Count > 0)
                {
                    BeforeNewSaveByDiffer(master, details, operId, branchNo);
                    // Details and master are written in two separate Save calls. Any exception
                    // becomes false with its message in err, and nothing is rethrown.
                    this.Repository.Add(details);
                    this.Repository.Save();
                }
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        protected bool SaveNewByDiffer(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_barcode_qty> barcodeDetails, string operId, string branchNo, ref string err)
        {
            try
            {
                // Details and barcode rows are saved only when both lists are non-empty; otherwise
                // only the master is saved.
                if (details != null && details.Count > 0 && barcodeDetails != null && barcodeDetails.Count > 0)
                {
                    BeforeNewSaveByDiffer(master, details, operId, branchNo);
                    this.Repository.Add(details);
                    this.Repository.Add(barcodeDetails);
                    this.Repository.Save();
                }
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion
        protected List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveFiledProperties()
        {
            // Only md_flag is listed, so an update driven by this list touches that single column.
            return new List<Expression<Func<t_im_sheet_master, object>>>()
            {
                e=>e.md_flag
            };
        }
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // Each barcode row's real_qty is replaced by its own qty, and sub_amt is recomputed as
            // qty times valid_price. For qty 4 and valid_price 2.5, sub_amt becomes 10. A missing
            // or unconvertible valid_price counts as 0.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow row = bdTable.Rows[i];
                decimal real_qty = SIConverter.TryDec(row["real_qty"], 1);
                decimal qty = SIConverter.TryDec(row["qty"], 0);
                decimal sub_amt = SIConverter.TryDec(row["sub_amt"], 0);
                decimal tax = SIConverter.TryDec(row["tax"], 0);
                decimal valid_price = SIConverter.TryDec(row["valid_price"], 0);
                row["real_qty"] = qty;
                row["sub_amt"] = qty * valid_price;
            }
        }


        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            // Any difference returns true at once, and only item_no, valid_price, real_qty and
            // memo are compared.
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            // The HasValue comparison makes null and 0 count as different. For example, an
            // original null price and a new price of 0 pass the first test but still return true.
            if ((originModel.valid_price ?? 0) != (model.valid_price ?? 0) || originModel.valid_price.HasValue != model.valid_price.HasValue)
            {
                return true;
            }
            if ((originModel.real_qty ?? 0) != (model.real_qty ?? 0) || originModel.real_qty.HasValue != model.real_qty.HasValue)
            {
                return true;
            }
            // memo uses ordinary string inequality, so null and an empty string count as a change.
            if ((originModel.memo!=model.memo))
            {
                return true;
            }
            return false;
        }
        protected override t_im_sheet_detail CreateUpdateDetail(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            // The tracked original row is updated in place and returned, so columns not copied
            // here, such as tax and sale_price, keep their stored values.
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }
        #endregion
    }
}
