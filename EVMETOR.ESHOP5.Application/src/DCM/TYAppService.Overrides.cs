/*
 * Supplies the sheet-specific hooks that a generic business service base calls to create, update,
 * approve and stop sheets stored as t_im_sheet_master and t_im_sheet_detail rows, and to filter,
 * convert and total item data for the sheet's screens. The Create*Master and CreateDetail methods
 * build entity objects from DTOs, and each has a matching Get*Properties method that lists master
 * or detail columns for that operation. BeforeApprove removes zero-quantity lines and saves the
 * trimmed sheet before handing approval to the base class. The Refresh* methods share one formula
 * that derives package count, amounts, tax and margin rate from quantity and prices. The branch
 * lookups at the end query branches through CommonAppService and filter them against
 * t_bd_branch_info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TYAppService : BaseBusinessAppService<TYMasterDTO, TYDetailDTO, TYOrderDTO,
        TYItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Settings service behind TransApprHQ and DcmInOut; both properties call it on every read,
        /// so nothing is cached here.
        /// </summary>
        private IDOSetting _doSetSrv = new DOSetting();
        /// <summary>
        /// Issues the sheet number that CreateNewMaster assigns to each new master.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        /// <summary>
        /// Casts the base SheetValidator; if the configured validator does not implement
        /// ITYValidator the cast throws InvalidCastException.
        /// </summary>
        protected virtual ITYValidator Validator
        {
            get { return (ITYValidator)SheetValidator; }
        }

        /// <summary>
        /// Returns null for a null dto. The sheet number comes from the service using the fixed
        /// prefix "TY" and the login branchNo rather than dto.branch_no, so each call takes a new
        /// number. branch_flag records the login branch, oper_date is the server time, and the
        /// sheet always starts not approved with order status Not.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_master CreateNewMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sheet_no = _sheetNoSrv.GetSheetNo("TY", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "TY";

            return master;
        }

        /// <summary>
        /// Unlike CreateNewMaster there is no null check, so a null dto throws
        /// NullReferenceException. The sheet is identified by dto.sheet_no and carries the client's
        /// time_stamp; sheet_amt, pay_date, work_date and sale_way from the update column list are
        /// not set here and keep their defaults.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            var master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();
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
        /// order_qty is always written as 0, and the DTO's price is stored in valid_price;
        /// orgi_price, although in the detail update list, is left unset.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_detail CreateDetail(string sheetNo, TYDetailDTO dto)
        {
            var detail = new EVMETOR.ESHOP5.Entity.t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.order_qty = 0;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;
            return detail;
        }

        /// <summary>
        /// Master columns written on update, given as property selectors so column names are
        /// checked at compile time.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();

            list.Add(e => e.branch_no);
            list.Add(e => e.memo);
            list.Add(e => e.order_man);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.supcust_no);
            list.Add(e => e.pay_date);
            list.Add(e => e.work_date);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.voucher_no);
            list.Add(e => e.sale_way);

            return list;
        }

        /// <summary>
        /// Detail columns written on update; sheet_no is included so each row keeps the sheet
        /// number assigned in CreateDetail.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_detail, object>>>();

            list.Add(e => e.item_no);
            list.Add(e => e.large_qty);
            list.Add(e => e.memo);
            list.Add(e => e.order_qty);
            list.Add(e => e.orgi_price);
            list.Add(e => e.produce_date);
            list.Add(e => e.real_qty);
            list.Add(e => e.sale_price);
            list.Add(e => e.sheet_no);
            list.Add(e => e.sub_amt);
            list.Add(e => e.valid_date);
            list.Add(e => e.tax);
            list.Add(e => e.valid_price);

            return list;
        }

        /// <summary>
        /// Passes straight to the base; kept as an override point for post-insert work.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Passes straight to the base with the added, deleted and updated detail sets unchanged.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Returns null for a null dto. The approving operator goes into confirm_man and the
        /// approval time into work_date; of the fields set here, approve_flag, confirm_man and
        /// work_date are the ones in the approve column list.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();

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

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();

            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);

            return list;
        }

        /// <summary>
        /// Example: three lines with real_qty 5, 0 and 2; the zero line is taken out of details,
        /// the remaining two are validated, the sheet is saved with the zero line as the deleted
        /// set, and approval then continues in the base. The caller's details list is changed in
        /// place.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Detects lines whose real_qty equals 0; when none match, the method goes straight
                // to the base approval without saving.
                var toDel = details.Where(x => x.real_qty == 0).ToList();
                if (toDel != null && toDel.Count > 0)
                {
                    foreach (var d in toDel)
                    {
                        details.Remove(d);
                    }

                    // All lines had zero quantity, so approval stops with a message asking for
                    // quantities to be entered.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The removed lines are passed to validation before the save so a failing
                    // check stops approval before anything is written.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, toDel, ref err, null))
                    {
                        return false;
                    }

                    // The removed lines are passed in the deleted position, so the stored sheet
                    // matches the trimmed list before the base approves it.
                    if (!SaveUpdate(master, details, null, toDel, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text and a false result instead of propagating
                // to the caller.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Passes straight to the base; kept as an override point for post-approval work.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Builds a bare master whose voucher_no references the given sheet's number; no other
        /// field is set.
        /// </summary>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            var dimaster = new t_im_sheet_master();
            dimaster.voucher_no = master.sheet_no;

            return dimaster;
        }

        /// <summary>
        /// Returns null for a null dto. Stopping sets order_status to "5", and
        /// GetMasterStopProperties lists only order_status, so that is the one column in the stop
        /// column list.
        /// </summary>
        protected override t_im_sheet_master CreateStopMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.order_status = "5";

            return master;
        }

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();

            list.Add(e => e.order_status);

            return list;
        }

        /// <summary>
        /// Matches sheet_no exactly and runs the query immediately through ToList, returning every
        /// detail row of the sheet.
        /// </summary>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws KeyNotFoundException when loginBranchNo is missing from queryParams and
            // InvalidCastException when it is not a string.
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            // The base overload takes the item numbers first, then the target and source branches,
            // then the login branch.
            var prices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return prices;
        }

        /// <summary>
        /// Always returns exactly one row. Null quantities and amounts count as 0: lines with
        /// real_qty 3 and null give a real_qty total of 3.
        /// </summary>
        public override List<TYDetailDTO> GetFooterDTO(List<TYDetailDTO> details)
        {
            List<TYDetailDTO> footerDto = new List<TYDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal large_qty_total = 0;
                decimal real_qty_total = 0;
                decimal sub_amt_total = 0;
                decimal sale_total_total = 0;
                decimal tax_amt_total = 0;

                foreach (var d in details)
                {
                    large_qty_total += d.large_qty.GetValueOrDefault(0);
                    real_qty_total += d.real_qty.GetValueOrDefault(0);
                    sub_amt_total += d.sub_amt.GetValueOrDefault(0);
                    sale_total_total += d.sale_total.GetValueOrDefault(0);
                    tax_amt_total += d.tax_amt.GetValueOrDefault(0);
                }

                // The footer row carries a fixed label in item_no so it can be shown as the last
                // grid line.
                TYDetailDTO foot = new TYDetailDTO
                {
                    item_no = "合计",
                    large_qty = large_qty_total,
                    real_qty = real_qty_total,
                    sub_amt = sub_amt_total,
                    sale_total = sale_total_total,
                    tax_amt = tax_amt_total
                };
                footerDto.Add(foot);
            }

            // Reached only for a null or empty details list; the footer then has the label and
            // null totals.
            if (footerDto.Count == 0)
            {
                TYDetailDTO foot = new TYDetailDTO
                {
                    item_no = "合计",
                };
                footerDto.Add(foot);
            }

            return footerDto;
        }

        /// <summary>
        /// Returns two conditions: try_flag must be "1" and combine_sta must not be "1".
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            whereExpr.Add(t => t.try_flag == "1");//试用商品
            whereExpr.Add(t => t.combine_sta != "1");//捆绑商品不允许
            return whereExpr;
        }

        #region 自定义属性

        /// <summary>
        /// 是否启用配送中心的Flag
        /// </summary>
        public bool TransApprHQ { get { return _doSetSrv.TransApprHQ(); } }

        /// <summary>
        /// Reads the setting from the service on each access.
        /// </summary>
        public bool DcmInOut { get { return _doSetSrv.DcmInOut(); } }
        #endregion

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
          // Excludes items with sale_flag "2" and items with combine_sta "1"; built on IQueryable,
          // so the filter becomes part of the database query.
          return items.Where(e=>e.sale_flag != "2").Where(e=>e.combine_sta != "1");
        }

        /// <summary>
        /// The outcome is reported only through msg; both branches return true, and an empty msg
        /// means no invalid items were found.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            // Loads every item that is discontinued, bundled or not a trial item, each checked in
            // that order.
            var te = items.Where(e=>e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1").ToList();
            if(te.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string te1 = string.Empty;
                string te2 = string.Empty;
                string te3 = string.Empty;
                msg = string.Empty;
                // Each item is listed under the first category it matches: sale_flag "2" first,
                // then combine_sta "1", then try_flag not "1". An item that is both discontinued
                // and bundled appears only in the discontinued list.
                foreach(var e in te)
                {
                    if(e.sale_flag == "2")
                    {
                        if(string.IsNullOrWhiteSpace(te2))
                        {
                            // Each group starts with an HTML line break and a heading, and item
                            // numbers follow separated by commas.
                            te2 = "<br>已淘汰：";
                        }
                        te2 += string.Format("{0},",e.item_no);
                    }
                    else if(e.combine_sta == "1")
                    {
                        if(string.IsNullOrWhiteSpace(te1))
                        {
                            te1 = "<br>捆绑商品：";
                        }
                        te1 += string.Format("{0},",e.item_no);
                    }
                    else if(e.try_flag != "1")
                    {
                        if(string.IsNullOrWhiteSpace(te3))
                        {
                            te3 = "<br>非试用商品：";
                        }
                        te3 += string.Format("{0},",e.item_no);
                    }
                }

                // Groups are added in the order bundled, non-trial, discontinued, which differs
                // from the matching order above.
                if(!string.IsNullOrWhiteSpace(te1))
                {
                    // Drops the trailing comma left by the last item number before the closing
                    // mark is added.
                    te1 = te1.Substring(0,te1.Length -1);
                    msg += te1 + "。";
                }

                if(!string.IsNullOrWhiteSpace(te3))
                {
                    te3 = te3.Substring(0,te3.Length -1);
                    msg += te3 + "。";
                }

                if(!string.IsNullOrWhiteSpace(te2))
                {
                    te2 = te2.Substring(0,te2.Length -1);
                    msg += te2 + "。";
                }
            }
            
            return true;
        }

        protected override List<TYItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Runs as a query projection; purchase_spec becomes spec, purchase_tax becomes tax,
            // scheme_price becomes price and avg_cost becomes cost_price.
            var qry = items.Select(item => new TYItemDTO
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
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty
            });

            return qry.ToList();
        }

        protected override List<TYDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Same mapping as Convert2ItemDTO plus item_price and sale_price; new lines start with
            // zero quantities and amounts and an empty memo.
            var qry = items.Select(item => new TYDetailDTO()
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

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            });

            return qry.ToList();
        }

        /// <summary>
        /// Example: real_qty 24, spec 12, price 10, sale_price 15, tax 0.13 gives large_qty 2,
        /// sub_amt 240, sale_total 360, tax_amt 240*0.13/1.13 ≈ 27.61, and avg_rate (360-240)/360 ≈
        /// 0.333. A null spec counts as 1.
        /// </summary>
        protected override void RefreshScanDetailDTO(TYDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // The tax is extracted from sub_amt as a tax-inclusive amount, not added on top of it.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var avg_rate = d.sale_total.GetValueOrDefault(0);
            // When sale_total is 0 the divisor becomes 1, so avg_rate equals the negated sub_amt
            // instead of dividing by zero.
            d.avg_rate = (avg_rate - d.sub_amt.GetValueOrDefault(0)) / (avg_rate == 0 ? 1 : avg_rate);
        }

        /// <summary>
        /// Same derivation as RefreshScanDetailDTO, applied to an item-selection row.
        /// </summary>
        protected override void RefreshItemDTO(TYItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var avg_rate = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (avg_rate - d.sub_amt.GetValueOrDefault(0)) / (avg_rate == 0 ? 1 : avg_rate);
        }

        /// <summary>
        /// Same derivation as RefreshScanDetailDTO, applied to an imported line whose fields are
        /// already set.
        /// </summary>
        protected override void RefreshImportDetailDTO(TYDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var avg_rate = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (avg_rate - d.sub_amt.GetValueOrDefault(0)) / (avg_rate == 0 ? 1 : avg_rate);
        }

        /// <summary>
        /// Each column map copies one source column into the field named by dest; dest names other
        /// than the five handled are ignored, and fields without a map keep their current values.
        /// </summary>
        protected override void RefreshImportDetailDTO(TYDetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "real_qty":
                        // SIConverter converts the cell; its result is stored whatever it returns
                        // for blank or unparsable input.
                        d.real_qty = SIConverter.TryDec(importData[item.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[item.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[item.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[item.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[item.source]);
                        break;
                    default:
                        break;
                }

            }
            // Recomputes the derived amounts from the imported values with the same formula as the
            // other Refresh methods.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var avg_rate = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (avg_rate - d.sub_amt.GetValueOrDefault(0)) / (avg_rate == 0 ? 1 : avg_rate);
        }

        #region 补充代码：

        /// <summary>
        /// Queries branches with the fixed branch number "0000". A null or empty paramType keeps
        /// only branches whose id begins with the number of a t_bd_branch_info row with trade_type
        /// "2" or "0"; "TOOrder" returns the query result unfiltered; any other paramType returns
        /// an empty list.
        /// </summary>
        public List<EVMETOR.ESHOP5.Application.Core.BranchDTO> GetFromBranches(string clsNo, string tradeType, string filterTradeType, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, bool isArea = false, string curAreaNo = null, string paramType = null)
        {
            const string branchNo = "0000";
            // A null area number is passed on as an empty string.
            curAreaNo = string.IsNullOrEmpty(curAreaNo) ? string.Empty : curAreaNo;
            CommonAppService service = new CommonAppService();
            var tempBranches = service.QueryBranches(branchNo, "0", isArea, curAreaNo, clsNo, tradeType, filterTradeType, query, pageIndex, pageSize, out total, currentOperId, "0", "0", "");

            List<BranchDTO> branches = new List<BranchDTO>();
            if (string.IsNullOrEmpty(paramType))
            {
                var rep = new EvmetorRepository();
                // The first four characters of each returned id are compared with branch_no.
                branches = tempBranches.Where(t => rep.t_bd_branch_info.Where(t1 => t1.trade_type=="2"||t1.trade_type=="0").Select(t1 => t1.branch_no).Contains(t.id.Substring(0,4))).ToList();
            }
            else if (paramType == "TOOrder")
            {
                branches = tempBranches;
            }

            return branches;
        }

        /// <summary>
        /// Looks up branches by id with the fixed branch number "0000" and always applies the same
        /// trade_type "2" or "0" prefix filter as GetFromBranches.
        /// </summary>
        public List<BranchDTO> GetFromBranchById(string id, string tradeType, string filterTradeType, string clsNo, string currentOperId, bool IsAreaLogin = false, string CurrentAreaNo = null)
        {
            CommonAppService service = new CommonAppService();
            string curBranchNo = "0000";
            CurrentAreaNo = string.IsNullOrEmpty(CurrentAreaNo) ? string.Empty : CurrentAreaNo;
            var tempBrances = service.QueryBranchById(id, "0", tradeType, filterTradeType, clsNo, curBranchNo, IsAreaLogin, CurrentAreaNo, currentOperId, "0", "0", "");
            var rep = new EvmetorRepository();
            List<BranchDTO> branches = tempBrances.Where(t => rep.t_bd_branch_info.Where(t1 => t1.trade_type == "2" || t1.trade_type == "0").Select(t1 => t1.branch_no).Contains(t.id.Substring(0, 4))).ToList();

            return branches;
        }

        /// <summary>
        /// Queries branches with trade type arguments "6" and "8" and no paging. Returns the first
        /// match, or an empty BranchDTO rather than null when none is found.
        /// </summary>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            CommonAppService service = new CommonAppService();

            int total;
            var branches = service.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out total, currentOperId, "0", "0", "");
            if (branches.Count > 0)
            {
                return branches[0];
            }
            return new BranchDTO();
        }
        #endregion
    }
}
