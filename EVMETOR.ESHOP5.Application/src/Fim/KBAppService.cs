/*
 * Maintains price-difference sheets with the "KB" transaction code, where each detail line's
 * kb_amt is kb_qty times the gap between old_price and new_price. The class overrides hooks of
 * BaseBusinessAppService: it builds master entities for create, update and approve, and copies
 * generated values back onto the caller's master DTO. Other hooks normalise detail and item DTOs
 * after scanning, selection and import, and fill in prices when an item is entered. It also
 * converts voucher lines into KB details and shapes a sheet's details into an export table. The
 * three service fields are built once in the constructor and shared by every call on the instance.
 */
#region using

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

#endregion

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class KBAppService : BaseBusinessAppService<KBMasterDTO, KBDetailDTO, KBOrderDTO, KBItemDTO, BaseBarcodeQtyDTO, t_kb_sheet_master, t_kb_sheet_detail>
    {
        /// <summary>
        /// Created once per service instance; _sheetNoSrv issues the sheet number for each new
        /// master, and _poSetSrv and _grantSrv are not read in the methods here.
        /// </summary>
        IOperGrantService _grantSrv;
        IPOSetting _poSetSrv;
        ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Hands a KBValidator to the base class.
        /// </summary>
        public KBAppService()
            : base(new KBValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _poSetSrv = new POSetting();
        }

        /// <summary>
        /// 杂单登录查询设置表格列名
        /// </summary>
        /// <param name="dt"></param>
        public override void ResetTableColName(DataTable dt)
        {
            // Renames known columns in place to display headers; each rename is guarded, so a
            // table lacking a column is left unchanged for it.
            if (dt.Columns.Contains("old_price"))
            {
                dt.Columns["old_price"].ColumnName = "原进价";
            }
            if (dt.Columns.Contains("new_price"))
            {
                dt.Columns["new_price"].ColumnName = "现金价";
            }
            if (dt.Columns.Contains("price_balance"))
            {
                dt.Columns["price_balance"].ColumnName = "差  额";
            }
            if (dt.Columns.Contains("kb_qty"))
            {
                dt.Columns["kb_qty"].ColumnName = "数  量";
            }
            if (dt.Columns.Contains("kb_amt"))
            {
                dt.Columns["kb_amt"].ColumnName = "金  额";
            }
            if (dt.Columns.Contains("sheet_no"))
            {
                dt.Columns["sheet_no"].ColumnName = "单  号";
            }
            if (dt.Columns.Contains("item_no"))
            {
                dt.Columns["item_no"].ColumnName = "款  号";
            }
        }

        #region create

        /// <summary>
        /// Builds a fresh unapproved master for a new sheet and returns null for a null DTO. The
        /// sheet number and branch_flag come from the caller's branchNo, not from dto.branch_no,
        /// which is copied separately as branch_no.
        /// </summary>
        protected override t_kb_sheet_master CreateNewMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_kb_sheet_master rtn = new t_kb_sheet_master();

            rtn.voucher_no = dto.voucher_no;
            rtn.branch_no = dto.branch_no;
            rtn.memo = dto.memo;
            rtn.supcust_no = dto.supcust_no;
            rtn.approve_flag = ApproveFlag.NotApproved;
            rtn.oper_date = DateTime.Now;
            rtn.oper_id = operId;
            rtn.time_stamp = dto.time_stamp;
            // A new number is requested on every create, using the "KB" prefix and the operator's
            // branch.
            rtn.sheet_no = _sheetNoSrv.GetSheetNo("KB", branchNo);
            rtn.trans_no = "KB";
            rtn.audit_status = "0";
            rtn.branch_flag = branchNo;
            return rtn;
        }

        /// <summary>
        /// Copies values decided on the server back to the DTO returned to the caller; the operator
        /// id and name come from the parameters, not from the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.voucher_no = master.voucher_no;
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        #endregion

        #region update
        /// <summary>
        /// Performs the same copy-back as the create path, so the caller sees the stored sheet_no,
        /// time_stamp and sheet_amt after a save.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.voucher_no = master.voucher_no;
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Carries over the existing sheet number, operator and oper_date from the DTO, so an edit
        /// keeps its identity and no new number is issued. The sheet returns to not approved, and
        /// sheet_amt is left for BeforeUpdateSave to set.
        /// </summary>
        protected override t_kb_sheet_master CreateUpdateMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            t_kb_sheet_master rtn = new t_kb_sheet_master();
            rtn.voucher_no = dto.voucher_no;
            rtn.sheet_no = dto.sheet_no;
            rtn.branch_no = dto.branch_no;
            rtn.branch_flag = branchNo;
            rtn.memo = dto.memo;
            rtn.supcust_no = dto.supcust_no;
            rtn.oper_date = dto.oper_date;
            rtn.oper_id = dto.oper_id;
            rtn.time_stamp = dto.time_stamp;
            rtn.approve_flag = ApproveFlag.NotApproved;
            return rtn;
        }

        /// <summary>
        /// Runs the base step first, then totals kb_amt over the full detail list, not just the
        /// changed lines, with null amounts counted as 0. For example, lines of 30, null and 12.5
        /// give a sheet_amt of 42.5.
        /// </summary>
        protected override void BeforeUpdateSave(t_kb_sheet_master master, List<t_kb_sheet_detail> details, List<t_kb_sheet_detail> addedDetails, List<t_kb_sheet_detail> deletedDetails, List<t_kb_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? sumKBAmt = 0;

            foreach (var d in details)
            {
                sumKBAmt += (d.kb_amt ?? 0);
            }
            master.sheet_amt = sumKBAmt;
        }
        #endregion

        #region approve

        /// <summary>
        /// Builds the approval master, recording the approving operator as confirm_man and the
        /// current time as work_date. Unlike create, branch_flag is taken from the DTO here.
        /// </summary>
        protected override t_kb_sheet_master CreateApproveMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_kb_sheet_master rtn = new t_kb_sheet_master();
            rtn.sheet_no = dto.sheet_no;
            rtn.trans_no = "KB";
            rtn.supcust_no = dto.supcust_no;
            rtn.voucher_no = dto.voucher_no;
            rtn.branch_no = dto.branch_no;
            rtn.branch_flag = dto.branch_flag;
            rtn.supcust_no = dto.supcust_no;
            rtn.time_stamp = dto.time_stamp;
            rtn.confirm_man = operId;
            rtn.work_date = DateTime.Now;
            rtn.approve_flag = ApproveFlag.Approved;
            return rtn;
        }

        /// <summary>
        /// Marks the DTO approved and echoes the approver and time so the client can refresh
        /// without reloading.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {

            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        #region 扫码
        /// <summary>
        /// Nulls become 0 and a negative kb_qty is clamped to 0 before the amount is derived. For
        /// example, old 10, new 8 and qty 5 give a balance of 2 and a kb_amt of 10, while qty -3
        /// gives an amount of 0. The balance goes negative when the new price exceeds the old one.
        /// </summary>
        protected override void RefreshScanDetailDTO(KBDetailDTO d)
        {
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.old_price = (d.old_price ?? 0);
            d.new_price = (d.new_price ?? 0);
            d.kb_qty = (d.kb_qty ?? 0) > 0 ? (d.kb_qty ?? 0) : 0;
            d.price_balance = d.old_price - d.new_price;
            d.kb_amt = d.kb_qty * d.price_balance;
        }
        #endregion

        #region select
        /// <summary>
        /// Only defaults nulls to 0 for display; items carry no kb_qty, so no kb_amt is derived
        /// here.
        /// </summary>
        protected override void RefreshItemDTO(KBItemDTO d)
        {
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.old_price = (d.old_price ?? 0);
            d.new_price = (d.new_price ?? 0);
            d.price_balance = (d.price_balance ?? 0);
        }
        #endregion

        #region import

        /// <summary>
        /// Defaults nulls only; unlike the scan path, it neither clamps kb_qty nor recomputes
        /// price_balance or kb_amt from the prices.
        /// </summary>
        protected override void RefreshImportDetailDTO(KBDetailDTO detDTO)
        {
            detDTO.sub_amt = (detDTO.price ?? 0) * (detDTO.real_qty ?? 0);
            detDTO.old_price = (detDTO.old_price ?? 0);
            detDTO.new_price = (detDTO.new_price ?? 0);
            detDTO.kb_qty = (detDTO.kb_qty ?? 0);
            detDTO.price_balance = (detDTO.price_balance ?? 0);
            detDTO.kb_amt = (detDTO.kb_amt ?? 0);
        }

        /// <summary>
        /// Applies only mappings whose dest is kb_qty, real_qty or price, reading each from the
        /// f.source column and ignoring any other dest.
        /// </summary>
        protected override void RefreshImportDetailDTO(KBDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var f in columnMaps)
            {
                switch (f.dest)
                {
                    case "kb_qty":
                        d.kb_qty = SIConverter.TryDec(importData[(f.source)]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[(f.source)]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[(f.source)]);
                        break;
                    default:
                        break;
                }
            }
            // A null spec is treated as 1, so real_qty 24 with spec 6 gives large_qty 4, and with
            // no spec it gives 24.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.price_balance = (d.price_balance ?? 0);
            d.kb_amt = (d.kb_amt ?? 0);
        }
        #endregion

        #region ToDTO

        #endregion
        #region query

        /// <summary>
        /// This filter, like the scan, select and import filters below, passes the shared base
        /// filter through unchanged.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var rtn = CreateBaseWhereExpr(dicQueryParams);
            return rtn;
        }

        /// <summary>
        /// Requires a "supplyNo" entry in queryParams, since the dictionary indexer throws when the
        /// key is absent. The valid price becomes item.price, preferring the price after PF where
        /// one exists. The price fetched with code "2" becomes sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string supplyNo = Convert.ToString(queryParams["supplyNo"]);
            var priceLst = GetValidPrice(stockNo, supplyNo, new List<string> { item.item_no });
            // Any failure while overlaying prices is swallowed, leaving the valid prices that were
            // not yet overwritten in place.
            try
            {
                var pfPrice = GetValidPriceAfterPF(stockNo, supplyNo, new List<string> { item.item_no });
                priceLst.ForEach(t =>
                {
                    // When no row after PF exists for the item, FirstOrDefault yields null and
                    // reading price throws into the catch; a row with a null price keeps the valid
                    // price.
                    t.price = (pfPrice.FirstOrDefault(p => p.item_no == t.item_no).price) ?? t.price;
                });


            }
            catch (Exception ex)
            {

            }
            var oldPrice = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (priceLst.Any())
            {
                item.price = (priceLst.First()).price;
            }

            if (oldPrice.Any())
            {
                item.sale_price = oldPrice.First().price;
            }
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var rtn = CreateBaseWhereExpr(dicQueryParams);
            return rtn;
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var rtn = CreateBaseWhereExpr(dicQueryParams);
            return rtn;
        }

        /// <summary>
        /// Fills a detail line for a KB sheet: old_price comes from the valid price, kb_qty from
        /// stock, and new_price from the price after PF. This is a separate virtual overload, not
        /// an override of the item-entry version above.
        /// </summary>
        protected virtual void CompletePriceInfo(KBDetailDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string supplyNo = Convert.ToString(queryParams["supplyNo"]);
            var priceLst = GetValidPrice(stockNo, supplyNo, new List<string> { item.item_no });
            var pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, new List<string> { item.item_no });
            getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            // Takes kb_qty from the item's stock quantity in stockNo without clamping;
            // RefreshkbQty and the scan refresh clamp it to 0 later.
            item.kb_qty = getBranchStockQty(item.item_no, stockNo);
            if (priceLst.Any())
            {
                item.old_price = (priceLst.First()).price;
            }
            // With no price after PF, or a row whose price is null, the new price falls back to
            // the valid price, then to 0.
            var p = pfPriceLst.Any() ? (pfPriceLst.First()).price : null;
            if (!p.HasValue)
            {
                if (priceLst.Any())
                {
                    p = (priceLst.First()).price;
                }
                else
                {
                    p = 0;
                }
            }
            item.new_price = p;
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var rtn = CreateBaseWhereExpr(dicQueryParams);
            return rtn;
        }
        #endregion

        #region 冻结单导入明细

        /// <summary>
        /// Validates paging first: pageIndex must be 0 or more and pageSize above 0 when given,
        /// with null values passed through to GetInnerDetails. The voucher's PF detail rows and
        /// total count are then converted into KB details for branchNo.
        /// </summary>
        public override List<KBDetailDTO> ImportVoucherOrderDetails(string voucherNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (pageIndex.HasValue && (pageIndex.Value) < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && (pageSize.Value) <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<KBDetailDTO> ret = new List<KBDetailDTO>();

            IQueryable<t_pf_sheet_detail> pf = GetInnerDetails(voucherNo, pageIndex, pageSize, out total);

            List<KBDetailDTO> pfList = ConvertVoucher2DetailDTO(pf, branchNo);

            // The result is never null; it is empty when the conversion returns null or no rows.
            if (pfList != null && pfList.Count > 0)
            {
                ret.AddRange(pfList);
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Exports a sheet's details with item_no first, the price, quantity and amount columns
        /// next, and internal columns removed. Failures return false with a message in error.
        /// </summary>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (String.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            List<t_kb_sheet_detail> queryData = GetDetailBySheetNo(sheetNo.Trim());

            if (queryData.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Rows are merged into the caller's table, so any columns or rows already present in
            // dt remain in the export.
            dt.Merge(queryData.ToDataTable());

            // Each SetOrdinal moves a column to a fixed index, so the calls must run in this order
            // to produce the intended sequence.
            dt.Columns["item_no"].SetOrdinal(0);

            if (dt.Columns.Contains("item_name")) { dt.Columns["item_name"].SetOrdinal(1); }
            if (dt.Columns.Contains("old_price")) { dt.Columns["old_price"].SetOrdinal(2); }
            if (dt.Columns.Contains("new_price")) { dt.Columns["new_price"].SetOrdinal(3); }
            if (dt.Columns.Contains("price_balance")) { dt.Columns["price_balance"].SetOrdinal(4); }
            if (dt.Columns.Contains("kb_qty")) { dt.Columns["kb_qty"].SetOrdinal(5); }
            if (dt.Columns.Contains("kb_amt")) { dt.Columns["kb_amt"].SetOrdinal(6); }
            if (dt.Columns.Contains("real_qty")) { dt.Columns.Remove("real_qty"); }
            if (dt.Columns.Contains("sub_amt")) { dt.Columns.Remove("sub_amt"); }
            if (dt.Columns.Contains("row_id")) { dt.Columns.Remove("row_id"); }
            if (dt.Columns.Contains("flow_id")) { dt.Columns.Remove("flow_id"); }
            if (dt.Columns.Contains("sheet_no")) { dt.Columns.Remove("sheet_no"); }

            // Checked again after reshaping, since the merged table is the one returned to the
            // caller.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        #region private method

        /// <summary>
        /// 刷新库存数量
        /// </summary>
        /// <param name="item"></param>
        private static void RefreshkbQty(KBDetailDTO item)
        {
            item.kb_qty = (item.kb_qty ?? 0) <= 0 ? 0 : item.kb_qty;
            item.kb_amt = item.kb_qty * item.price_balance;
        }

        #endregion
    }
}
