/*
 * Customizes the shared sheet service for t_im_sheet_master and t_im_sheet_detail sheets through
 * protected overrides of BaseBusinessAppService, plus a few public helpers. The overrides decide
 * which columns are written on update, approve and stop, and remove zero-quantity lines before
 * approval. They also filter scanned items and report rejected ones, map item records into item
 * and detail DTOs, and recompute each line's derived amounts and the footer totals.
 * AgreeOrDisagreeSheet adds a later sign-off step that only a login branch of "0000" can perform,
 * and only on a sheet whose stored approve_flag is "1". Every database step goes through the
 * shared Repository context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TAAppService : BaseBusinessAppService<TAMasterDTO, TADetailDTO, TAOrderDTO, TAItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {


        /// <summary>
        /// Hands a TAValidator to the base class and creates the DO setting, TA setting and
        /// sheet-number helpers once per instance, held in fields.
        /// </summary>
        public TAAppService()
            : base(new TAValidator())
        {
            _doSetSrv = new DOSetting();
            _taSetSrv = new TASetting();
            _sheetNoSrv = new SheetNoService();
        }

        #region NEW


        #endregion

        #region UPDATE

        /// <summary>
        /// Names the master columns written on an ordinary update save; approve_flag, the agree
        /// flags, order_status and d_branch_no are not in this list.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pArrays = new List<Expression<Func<t_im_sheet_master, object>>>();
            pArrays.Add(e => e.branch_no);
            pArrays.Add(e => e.memo);
            pArrays.Add(e => e.order_man);
            pArrays.Add(e => e.sheet_amt);
            pArrays.Add(e => e.supcust_no);
            pArrays.Add(e => e.pay_date);
            pArrays.Add(e => e.work_date);
            pArrays.Add(e => e.sheet_amt);
            pArrays.Add(e => e.voucher_no);
            pArrays.Add(e => e.sale_way);

            return pArrays;
        }

        /// <summary>
        /// Names the detail columns written on an update save, including the stored amounts sub_amt
        /// and tax alongside the quantities and prices.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> pArrays = new List<Expression<Func<t_im_sheet_detail, object>>>();
            pArrays.Add(e => e.item_no);
            pArrays.Add(e => e.large_qty);
            pArrays.Add(e => e.memo);
            pArrays.Add(e => e.order_qty);
            pArrays.Add(e => e.orgi_price);
            pArrays.Add(e => e.produce_date);
            pArrays.Add(e => e.real_qty);
            pArrays.Add(e => e.sale_price);
            pArrays.Add(e => e.sheet_no);
            pArrays.Add(e => e.sub_amt);
            pArrays.Add(e => e.valid_date);
            pArrays.Add(e => e.tax);
            pArrays.Add(e => e.valid_price);

            return pArrays;
        }

        /// <summary>
        /// Adds nothing beyond the base hook after a new sheet is saved.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Adds nothing beyond the base hook after an update save; the added, deleted and updated
        /// lists are passed through unchanged.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

        #region APPROVE

        /// <summary>
        /// Approval writes only the approval flag, the confirming operator and the work date on the
        /// master.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pArrays = new List<Expression<Func<t_im_sheet_master, object>>>();
            pArrays.Add(e => e.approve_flag);
            pArrays.Add(e => e.confirm_man);
            pArrays.Add(e => e.work_date);

            return pArrays;
        }

        /// <summary>
        /// Removes lines with real_qty of zero before approval and persists their removal as an
        /// update, so only non-zero lines reach the base approval. For example, lines with
        /// quantities 5, 0 and 2 leave two lines in details and one line in deleteDetail. If every
        /// line is zero, approval stops with an error and nothing is saved.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // 将0数量明细删除
                List<t_im_sheet_detail> deleteDetail = details.Where(x => x.real_qty == 0).ToList();
                if (deleteDetail != null && deleteDetail.Count > 0)
                {
                    // Removes lines from the caller's own list, so the caller also sees the pruned
                    // details afterwards. The loop iterates the separate deleteDetail list, so
                    // removing from details inside it is allowed.
                    foreach (t_im_sheet_detail d in deleteDetail)
                    {
                        details.Remove(d);
                    }
                    // Runs after removal, so an all-zero sheet is rejected before any validation
                    // or save is attempted.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // 将数量为0的明细视为更新
                    if (
                        !SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deleteDetail, ref err,
                            null))
                    {
                        return false;
                    }
                    // The zero lines go to the validation and the save in the deleted-detail
                    // position, so their database rows are removed before approval goes on.
                    if (!SaveUpdate(master, details, null, deleteDetail, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // The base approval checks run only once pruning and its save have succeeded; a
                // sheet with no zero lines goes straight here.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the save, becomes a false result with its
                // message in err rather than propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #endregion

        #region STOP

        /// <summary>
        /// Stopping a sheet writes only order_status.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pArrays = new List<Expression<Func<t_im_sheet_master, object>>>();
            pArrays.Add(e => e.order_status);

            return pArrays;
        }

        /// <summary>
        /// Builds a light master DTO carrying the sheet's identity, branches and approval-related
        /// flags; isApproved is true only when approve_flag is exactly "1".
        /// </summary>
        protected override TAMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            var mstDTO = new TAMasterDTO()
            {
                sheet_no = master.sheet_no,
                d_branch_no = master.d_branch_no,
                branch_no = master.branch_no,
                branch_flag = master.branch_flag,
                isApproved = master.approve_flag == "1",
                other_appr_flag = master.other_appr_flag,
                area_appr_flag = master.area_appr_flag,
            };

            return mstDTO;
        }

        #endregion

        /// <summary>
        /// Executes the query right away and returns every detail row stored for the sheet number,
        /// or an empty list if there are none.
        /// </summary>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        #region 零售模块根据条码时用到

        #endregion



        /// <summary>
        /// Always returns exactly one totals row labelled "合计". Null fields count as zero, so
        /// real_qty values of 3 and null add up to 3.
        /// </summary>
        public override List<TADetailDTO> GetFooterDTO(List<TADetailDTO> details)
        {
            List<TADetailDTO> totalDetails = new List<TADetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal? large_qty = 0;
                decimal? real_qty = 0;
                decimal? sub_amt = 0;
                decimal? sale_total = 0;
                decimal? tax_amt = 0;

                foreach (TADetailDTO tmp in details)
                {
                    large_qty = large_qty + tmp.large_qty.GetValueOrDefault();
                    real_qty = real_qty + tmp.real_qty.GetValueOrDefault();
                    sub_amt = sub_amt + tmp.sub_amt.GetValueOrDefault();
                    sale_total = sale_total + tmp.sale_total.GetValueOrDefault();
                    tax_amt = tax_amt + tmp.tax_amt.GetValueOrDefault();
                }
                TADetailDTO total = new TADetailDTO();
                total.item_no = "合计";
                total.large_qty = large_qty;
                total.real_qty = real_qty;
                total.sub_amt = sub_amt;
                total.sale_total = sale_total;
                total.tax_amt = tax_amt;
                totalDetails.Add(total);
            }

            // Reached only when details is null or empty; the label row then has no amounts set.
            if (totalDetails.Count == 0)
            {
                TADetailDTO total = new TADetailDTO();
                total.item_no = "合计";
                totalDetails.Add(total);
            }
            return totalDetails;
        }

        #region 明细条码扫描


        /// <summary>
        /// Builds two filters: items with try_flag "1" and items whose combine_sta is not "1".
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lst = new List<Expression<Func<InnerItemInfo, bool>>>();
            //试销商品
            lst.Add(t => t.try_flag == "1");
            //禁止捆绑
            lst.Add(t => t.combine_sta != "1");
            return lst;
        }

        /// <summary>
        /// Adds the filters to the query without running it: obsolete items (sale_flag "2") and
        /// bundled items (combine_sta "1") are excluded.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> vItems = items
                .Where(e => e.sale_flag != "2")
                .Where(e => e.combine_sta != "1");
            return vItems;
        }

        /// <summary>
        /// Runs the query and groups the item numbers of rejected items into message sections,
        /// starting each section with "&lt;br&gt;". It always returns true, so callers learn about
        /// rejects only through msg, which stays empty when none are found.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            IQueryable<InnerItemInfo> nvItems = items
                .Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1");
            var nvs = nvItems.ToList();
            if (nvs.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            var uBindMsg = string.Empty;
            var nSaleMsg = string.Empty;
            var nTrySaleMsg = string.Empty;

            msg = string.Empty;

            // Each item is counted under the first test it fails, in this order: sale_flag, then
            // combine_sta, then try_flag. An item that is both obsolete and bundled is listed only
            // as obsolete.
            foreach (var t in nvs)
            {
                if (t.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(nSaleMsg))
                    {
                        nSaleMsg = "<br>已淘汰：";
                    }
                    nSaleMsg += string.Format("{0},", t.item_no);
                }
                else if (t.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(uBindMsg))
                    {
                        uBindMsg = "<br>捆绑商品：";
                    }
                    uBindMsg += string.Format("{0},", t.item_no);
                }
                else if (t.try_flag != "1")
                {
                    if (string.IsNullOrWhiteSpace(nTrySaleMsg))
                    {
                        nTrySaleMsg = "<br>非试用商品：";
                    }
                    nTrySaleMsg += string.Format("{0},", t.item_no);
                }
            }

            // Sections are joined in the order bundled, non-trial, obsolete, which differs from
            // the order used to classify items. The last character removed is the comma added
            // after the final item number.
            if (!string.IsNullOrWhiteSpace(uBindMsg))
            {
                // 结尾去掉逗号
                uBindMsg = uBindMsg.Substring(0, uBindMsg.Length - 1);
                msg += uBindMsg + "。";
            }

            if (!string.IsNullOrWhiteSpace(nTrySaleMsg))
            {
                // 结尾去掉逗号
                nTrySaleMsg = nTrySaleMsg.Substring(0, nTrySaleMsg.Length - 1);
                msg += nTrySaleMsg + "。";
            }

            if (!string.IsNullOrWhiteSpace(nSaleMsg))
            {
                // 结尾去掉逗号
                nSaleMsg = nSaleMsg.Substring(0, nSaleMsg.Length - 1);
                msg += nSaleMsg + "。";
            }

            // True here does not mean every item was valid; msg carries the rejected ones.
            return true;
        }

        /// <summary>
        /// Filters the list in memory: an item passes only when sale_flag is not "2" and item_stock
        /// is "1".
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> items1 = items
                .Where(e => e.sale_flag != "2")
                //管理库存可以使用
                .Where(e => e.item_stock == "1")
                .Where(e => e.item_stock == "1" || e.combine_sta == "1")
                .ToList();
            return items1;
        }

        #endregion 明细条码扫描

        #region Convert2ItemDTO

        /// <summary>
        /// The projection runs inside the query provider and executes at ToList. Purchase spec and
        /// tax become spec and tax, scheme_price becomes price, and avg_cost becomes cost_price. No
        /// quantities are set.
        /// </summary>
        protected override List<TAItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var retItems = items.Select(item => new TAItemDTO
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
                sale_price = item.sale_price,
                stock_qty = item.stock_qty
            }).ToList();
            return retItems;
        }

        #endregion Convert2ItemDTO

        #region Convert2TDetailDTO

        /// <summary>
        /// Creates editable detail rows with every quantity and amount set to zero and an empty
        /// memo. Unlike the single-item overload below, it does not copy stock_type or
        /// product_area.
        /// </summary>
        protected override List<TADetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var retItems = items.Select(item => new TADetailDTO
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
                memo = "",
            }).ToList();
            return retItems;
        }

        /// <summary>
        /// Converts one item that is already in memory, using the same mapping as the list version
        /// plus stock_type and product_area.
        /// </summary>
        protected override TADetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var retItem = new TADetailDTO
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
            return retItem;
        }

        /// <summary>
        /// Recomputes a scanned line's derived fields from real_qty, spec, price, sale_price and
        /// tax, with null treated as zero and a null spec as 1. Example: real_qty 12, spec 6, price
        /// 10, sale_price 15, tax 0.13 gives large_qty 2, sub_amt 120, sale_total 180, tax_amt
        /// 120×0.13/1.13 ≈ 13.81 and avg_rate (180−120)/180 ≈ 0.333.
        /// </summary>
        protected override void RefreshScanDetailDTO(TADetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            // Tax is taken out of the amount as an inclusive rate, not added on top of it. tax_amt
            // must follow sub_amt, because it reads the value just computed.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal tmpSaleTotal = d.sale_total.GetValueOrDefault();
            // When sale_total is zero the divisor becomes 1, so the division cannot fail; the
            // result is then the negated sub_amt.
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// Uses the same derivation as the scanned detail line, applied to an item DTO. A spec of
        /// exactly zero (not null) would make the first division throw.
        /// </summary>
        protected override void RefreshItemDTO(TAItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 +
                        d.tax.GetValueOrDefault());
            var tmpSaleTotal = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) /
                         (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// Uses the same derivation for an imported line whose fields are already filled in.
        /// </summary>
        protected override void RefreshImportDetailDTO(TADetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 +
                        d.tax.GetValueOrDefault());
            var tmpSaleTotal = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) /
                         (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// Copies mapped columns from the import row into the line, then derives amounts as the
        /// other refresh methods do. Only the five destinations named here are applied; other
        /// mappings are ignored, and a later mapping to the same destination overwrites an earlier
        /// one.
        /// </summary>
        protected override void RefreshImportDetailDTO(TADetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;

                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        break;

                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[columnMap.source]);
                        break;

                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;

                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                }
            }

            // Computed after the mapping loop, so the imported quantity and price are used for the
            // derived amounts.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 +
                        d.tax.GetValueOrDefault());
            decimal tmpSaleTotal = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) /
                         (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }
        #endregion Convert2TDetailDTO

        #region 公共方法
        /// <summary>
        /// 获取当前配送中心
        /// </summary>
        /// <param name="logingBranch"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Queries branches through a new CommonAppService, passing the fixed filter arguments
            // as they stand; the total count is received but not used.
            var comSrv = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            int totalCount;
            var brachs = comSrv.QueryBranches(logingBranch, loginTradeType,
                isArea, areaNo,
                String.Empty, "6", String.Empty, string.Empty, null, null,
                out totalCount, currentOperId, "0", "0");

            // Returns the first matching branch, or an empty BranchDTO instead of null when
            // nothing matches.
            return brachs.Count > 0 ? brachs[0] : new BranchDTO();
        }
      #endregion
        #region 同意操作

        /// <summary>
        /// 同意和分销同意操作
        /// </summary>
        public TAMasterDTO AgreeOrDisagreeSheet(string loginBranchNo, string operId, string operName, TAMasterDTO mstDTO,
            bool isAreaOper, ref string error)
        {
            // Throws on a missing DTO, operator or login branch before any database access.
            if (mstDTO == null) throw new System.ArgumentNullException("mstDTO");
            if (string.IsNullOrEmpty(operId)) throw new System.ArgumentNullException("operId");
            if (string.IsNullOrEmpty(loginBranchNo)) throw new System.ArgumentNullException("loginBranchNo");
            // Only login branch "0000" can agree or disagree; any other branch gets null back with
            // error left unchanged.
            if ("0000".Equals(loginBranchNo))
            {
                // Loaded before validation; a missing sheet also fails the validation below, so
                // master is not used when it is null.
                t_im_sheet_master master = Repository.t_im_sheet_master.SingleOrDefault(t => t.sheet_no == mstDTO.sheet_no);
                //审核检查
                if (!ValidateBeforeAgree(mstDTO, ref error)) return null;


                // These fixed values decide the branches below. With them, the area precondition
                // never triggers, an area operator changes no master field, and every other
                // operator writes the other_appr fields.
                bool isTryTransfer = true;
                bool isSaleToTry = false;

                //零售转试销和库存试销都需要审核  
                //区域审核开启时, 需要优先进行区域审核
                if (isTryTransfer || isSaleToTry)
                {
                    // Requires area approval first only for the sale-to-try case, and only when
                    // the caller is not itself the area operator.
                    if (isSaleToTry && (!isAreaOper && (master.area_appr_flag != "1")))
                    {
                        error = "请先进行区域经理审批，总部才可以审批！";
                        return null;
                    }
                }


                if (isAreaOper)
                {
                    // 区域同意
                    if (isSaleToTry)
                    {
                        master.area_appr_flag = mstDTO.area_appr_flag;
                        master.area_appr_date = DateTime.Now;
                        master.area_appr_man = operId;
                    }
                }
                else
                {
                    //其他审批  库存试销  和 零售试销 都需要审批
                    //只有库存试销存在分配标识
                    if (isTryTransfer || isSaleToTry)
                    {
                        // The flag comes from the caller's DTO, while the date is the server's
                        // current time and the approver is operId.
                        master.other_appr_flag = mstDTO.other_appr_flag;
                        master.other_appr_date = DateTime.Now;
                        master.other_appr_man = operId;
                    }
                    
                }
                // SaveChanges commits everything tracked in the shared Repository context, not
                // just this master. A concurrency conflict gets a specific reopen message, and any
                // other failure returns its exception text.
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        Repository.SaveChanges();
                        trans.Commit();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        trans.Rollback();
                        error = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        error = ex.Message;
                        return null;
                    }
                }
                // Runs after the commit, so a false result here returns null while the saved flags
                // remain committed.
                if (!AfterAgree(master, operId, mstDTO, ref error))
                {
                    return null;
                }
                // Passes the caller's DTO along with the saved master and operator details, then
                // returns that same DTO instance.
                DealAgreeReturnMasterDTO(mstDTO, master, operId, operName);
                return mstDTO;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Approval is judged from the stored approve_flag, not from the caller's DTO flag.
        /// </summary>
        private bool ValidateBeforeAgree(TAMasterDTO mstDTO, ref string error)
        {
            // A sheet that does not exist also fails this check, because Any finds no row.
            var isApproved = Repository.t_im_sheet_master.Any(t => t.sheet_no == mstDTO.sheet_no && t.approve_flag == "1");

            if (!isApproved)
            {
                error = "请先审核单据，才可以进行同意和不同意操作！";
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// 是否加盟店
        /// </summary>
        /// <param name="branchNo">门店编号</param>
        /// <returns></returns>
        public bool IsJiaMengStore(string branchNo)
        {
            // Only the first four characters after trimming are compared, so "00120101 " is looked
            // up as "0012". A value shorter than four characters throws, and a null value throws
            // before the lookup.
            branchNo = branchNo.Trim().Substring(0, 4);
            using (var repo = new EvmetorRepository())
            {
                // Uses its own repository, disposed on return, and checks for a branch row with
                // trade_type "8".
                var branch = repo.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branchNo && t.trade_type == "8");
                return branch != null;
            }
        }
    }
}
