/*
 * Customizes a sheet service whose rows are t_im_sheet_master and t_im_sheet_detail. It lists the
 * columns written on update and approval saves. Before approval it drops detail lines whose
 * real_qty is 0 by saving them as deletions. It filters item queries, builds a message naming
 * rejected items, and maps item query rows to DTOs. It recalculates derived amounts on DTOs from
 * quantity, price, spec and tax, using one formula set repeated in four Refresh methods that must
 * be kept in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Common;
using System.Data;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TOAppService : BaseBusinessAppService<TOMasterDTO, TODetailDTO, TOOrderDTO, TOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// Returns lambdas naming the master columns handed to the base class for update saves; a
        /// property not named here is simply absent from that list.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> props = new List<Expression<Func<t_im_sheet_master, object>>>();
            props.Add(e => e.branch_no);
            props.Add(e => e.memo);
            props.Add(e => e.order_man);
            props.Add(e => e.sheet_amt);
            props.Add(e => e.supcust_no);
            props.Add(e => e.pay_date);
            props.Add(e => e.work_date);
            props.Add(e => e.sheet_amt);
            props.Add(e => e.voucher_no);
            props.Add(e => e.sale_way);
            return props;
        }

        /// <summary>
        /// Detail columns handed to the base class for update saves, including the keys sheet_no
        /// and item_no alongside quantities, prices, dates and barcode.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> props = new List<Expression<Func<t_im_sheet_detail, object>>>();
            props.Add(e => e.item_no);
            props.Add(e => e.large_qty);
            props.Add(e => e.memo);
            props.Add(e => e.order_qty);
            props.Add(e => e.orgi_price);
            props.Add(e => e.produce_date);
            props.Add(e => e.real_qty);
            props.Add(e => e.sale_price);
            props.Add(e => e.sheet_no);
            props.Add(e => e.sub_amt);
            props.Add(e => e.valid_date);
            props.Add(e => e.tax);
            props.Add(e => e.valid_price);
            props.Add(e => e.item_barcode);
            return props;
        }

        #region 保存
        /// <summary>
        /// Adds nothing to the base post-save step; sheet-specific work after a new save would go
        /// before the base call.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);

        }

        /// <summary>
        /// Passes the added, deleted and updated line lists through to the base unchanged.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

        #region 审核相关

        /// <summary>
        /// Only approve_flag, confirm_man and work_date are listed for the approval update, so
        /// other master fields are not named in that write.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> props = new List<Expression<Func<t_im_sheet_master, object>>>();
            props.Add(e => e.approve_flag);
            props.Add(e => e.confirm_man);
            props.Add(e => e.work_date);
            return props;
        }

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // 审核前移除实录数量为0的明细，并作为删除明细保存

                var machines = details.Where(x => x.real_qty == 0).ToList();
                if (machines != null && machines.Count > 0)
                {
                    foreach (var item in machines)
                    {
                        // Removes each collected instance from the list the caller passed in, so
                        // the caller's list is trimmed as well.
                        details.Remove(item);
                    }
                    // Example: three lines with one at 0 leave two lines and continue; if all
                    // three were 0 the list is empty and approval stops with this message.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //做作废处理 
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, machines, ref err, null))
                    {
                        return false;
                    }
                    // The zero lines go in the same argument position that AfterUpdateSave uses
                    // for deleted details, so they are persisted as deletions before approval
                    // proceeds; a failure here stops approval.
                    if (!SaveUpdate(master, details, null, machines, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // The base check runs on the trimmed list, not the original one.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text and a false result, so approval stops
                // without the exception propagating.
                err = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// No extra post-approval step beyond the base.
        /// </summary>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        /// <summary>
        /// Reads every detail row whose sheet_no matches; a sheet with no lines gives an empty
        /// list.
        /// </summary>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        #region 补充TODO的各种关键信息

        /// <summary>
        /// Always returns exactly one row labelled "合计". With lines, it sums five fields, counting
        /// null as 0, e.g. real_qty 5 and null give 5. With null or empty input, the row carries
        /// only the label and leaves the amounts unset.
        /// </summary>
        public override List<TODetailDTO> GetFooterDTO(List<TODetailDTO> details)
        {
            var footers = new List<TODetailDTO>();
            if (details != null && details.Count > 0)
            {
                var footerDTO = new TODetailDTO()
                {
                    item_no = "合计",
                    large_qty = 0,
                    real_qty = 0,
                    sub_amt = 0,
                    sale_total = 0,
                    tax_amt = 0
                };
                foreach (var item in details)
                {
                    footerDTO.large_qty += item.large_qty.GetValueOrDefault();
                    footerDTO.real_qty += item.real_qty.GetValueOrDefault();
                    footerDTO.sub_amt += item.sub_amt.GetValueOrDefault();
                    footerDTO.sale_total += item.sale_total.GetValueOrDefault();
                    footerDTO.tax_amt += item.tax_amt.GetValueOrDefault();
                }
                footers.Add(footerDTO);
            }
            if (footers.Count == 0)
            {
                var footerDTO1 = new TODetailDTO()
                {
                    item_no = "合计"
                };
                footers.Add(footerDTO1);
            }
            return footers;
        }
        #endregion

        #region 商品录入相关

        #endregion

        #region 扫描条码相关

        #endregion

        #region 选择商品相关

        #endregion

        #region 引入数据相关

        #endregion

        #region 公共相关

        /// <summary>
        /// Builds a fixed pair of item filters: try_flag equal to "1" and combine_sta not equal to
        /// "1".
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            whereExprs.Add(e => e.try_flag == "1");
            whereExprs.Add(e => e.combine_sta != "1");
            return whereExprs;
        }

        /// <summary>
        /// Keeps items whose sale_flag is not "2" and whose combine_sta is not "1".
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.sale_flag != "2" && e.combine_sta != "1");
            return items;
        }
        /// <summary>
        /// Returns true on both paths, so only msg shows whether rejected items exist. Each item is
        /// reported once, under the first matching rule in the order sale_flag, combine_sta,
        /// try_flag.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            //验证是否存在非法条件数据。
            var items1 = items.Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1").ToList();
            if (items1.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            var items1_1 = string.Empty;
            var items1_2 = string.Empty;
            var items1_3 = string.Empty;
            var items1_4 = string.Empty;
            msg = string.Empty;
            // The continue after each branch keeps an item that matches several rules out of later
            // groups.
            foreach (var item in items1)
            {
                if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(items1_3))
                    {
                        items1_3 = "<br>已淘汰：";
                    }
                    items1_3 += string.Format("{0},", item.item_no);
                    continue;
                }
                if (item.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(items1_1))
                    {
                        items1_1 = "<br>捆绑商品：";
                    }
                    items1_1 += string.Format("{0},", item.item_no);
                    continue;
                }
                if (item.try_flag != "1")
                {
                    if (string.IsNullOrWhiteSpace(items1_2))
                    {
                        items1_2 = "<br>非试用商品：";
                    }
                    items1_2 += string.Format("{0},", item.item_no);
                    continue;
                }
            }
            // Groups are appended in the order bundled, non-trial, then discontinued, regardless
            // of loop order. Example: A discontinued and B non-trial give
            // "<br>非试用商品：B。<br>已淘汰：A。".
            if (!string.IsNullOrWhiteSpace(items1_1))
            {
                // Strips the trailing comma left by the last item before closing the group with
                // "。".
                items1_1 = items1_1.Substring(0, items1_1.Length - 1);
                msg += items1_1 + "。";
            }
            if (!string.IsNullOrWhiteSpace(items1_2))
            {
                items1_2 = items1_2.Substring(0, items1_2.Length - 1);
                msg += items1_2 + "。";
            }
            if (!string.IsNullOrWhiteSpace(items1_3))
            {
                items1_3 = items1_3.Substring(0, items1_3.Length - 1);
                msg += items1_3 + "。";
            }
            if (!string.IsNullOrWhiteSpace(items1_4))
            {
                items1_4 = items1_4.Substring(0, items1_4.Length - 1);
                msg += items1_4 + "。";
            }
            return true;
        }

        /// <summary>
        /// The projection runs inside the query and ToList executes it. Purchase spec and tax
        /// become spec and tax, scheme_price becomes price, and avg_cost becomes cost_price.
        /// </summary>
        protected override List<TOItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var itemDTOs = items.Select(item => new TOItemDTO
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
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            }).ToList();
            return itemDTOs;
        }

        /// <summary>
        /// Same column mapping as the item DTO, plus item_price and sale_price. All quantities and
        /// amounts start at 0 and memo is empty, ready for the Refresh methods.
        /// </summary>
        protected override List<TODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var detailDTOs = items.Select(item => new TODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                valid_days = item.valid_days,
                spec = item.purchase_spec,   //进项规格
                tax = item.purchase_tax,    //取商品相关的进项税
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
            }).ToList();
            return detailDTOs;
        }

        /// <summary>
        /// Example: real_qty 24 and spec 12 give large_qty 2. Price 5 gives sub_amt 120 and
        /// sale_price 6 gives sale_total 144. Tax 0.13 treats sub_amt as tax-inclusive, giving
        /// tax_amt 120*0.13/1.13 ≈ 13.81, and avg_rate = (144-120)/144 ≈ 0.1667.
        /// </summary>
        protected override void RefreshScanDetailDTO(TODetailDTO d)
        {
            // Spec falls back to 1 only when null; a stored spec of 0 makes this decimal division
            // throw.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal tot = d.sale_total.GetValueOrDefault();
            // When sale_total is 0 the divisor becomes 1, so avg_rate equals minus sub_amt, e.g.
            // -120, instead of throwing.
            d.avg_rate = (tot - d.sub_amt.GetValueOrDefault()) / (tot == 0 ? 1 : tot);
        }

        /// <summary>
        /// Same formulas as the scan refresh, applied to the item DTO; any change to one must be
        /// copied to the others.
        /// </summary>
        protected override void RefreshItemDTO(TOItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal tot = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tot - d.sub_amt.GetValueOrDefault()) / (tot == 0 ? 1 : tot);
        }

        /// <summary>
        /// Recalculates an imported line with the shared formulas, without reading any import
        /// columns.
        /// </summary>
        protected override void RefreshImportDetailDTO(TODetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal tot = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tot - d.sub_amt.GetValueOrDefault()) / (tot == 0 ? 1 : tot);
        }

        protected override void RefreshImportDetailDTO(TODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {

            // Each map entry copies one source column of the row into the named DTO field. Unknown
            // dest names are ignored, and a later entry with the same dest overwrites an earlier
            // one.
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "real_qty": d.real_qty = importData[item.source].TryDec(); break;
                    case "price": d.price = importData[item.source].TryDec(); break;
                    case "item_barcode": d.item_barcode = importData[item.source].TryStr(); break;
                    case "produce_date": d.produce_date = importData[item.source].TryDateTime(); break;
                    case "valid_date": d.valid_date = importData[item.source].TryDateTime(); break;
                }
            }
            // Recomputation runs after the mapped fields are copied, so imported real_qty and
            // price feed the derived amounts.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal tot = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tot - d.sub_amt.GetValueOrDefault()) / (tot == 0 ? 1 : tot);
        }
        #endregion

        #region 获取调配数量相关信息


        #endregion

    }
}
