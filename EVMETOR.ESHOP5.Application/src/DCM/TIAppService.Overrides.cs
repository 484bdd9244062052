/*
 * Customises a generic sheet service for sheets kept in t_im_sheet_master and t_im_sheet_detail.
 * The base class runs save, approve, item lookup and import, and calls these overrides along the
 * way. They choose which columns are written on update and on approve, and copy saved values back
 * into the DTO the screen receives. They also filter and check the items that may go on a sheet,
 * map item rows to item and detail DTOs, and recompute line quantities and amounts after a scan,
 * edit or import. BeforeApprove also writes data: it drops zero-quantity lines and saves the sheet
 * again through SaveUpdate before the base approval continues.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using System.Data;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直调销售单（DG） AppService定义,提供与界面交互的外观功能接口
    /// </summary>
    public partial class TIAppService : BaseBusinessAppService<TIMasterDTO, TIDetailDTO,TIOrderDTO,TIItemDTO,BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 服务引用定义

        IDOSetting _doSetSrv = new DOSetting();
        ISheetNoService _sheetNoSrv = new SheetNoService();


        #endregion

        #region 调拨出库单主数据

        /// <summary>
        /// 处理新建保存成功后，返回给界面主DTO的信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After a new save, only the values the save produced or that the screen cannot know
            // yet are copied back. These are the sheet number, time stamp, computed amount and
            // print count. The operator is taken from the parameters, not from the master.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理修改保存成功后，返回给界面主DTO的信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update only the modifier name and the new time stamp are refreshed. Every
            // other field on the DTO keeps what the screen sent.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #region 调拨出库单明细
        #endregion


        #region 保存
        /// <summary>
        /// 定义明细更改时需要跟新的字段
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // The base update save gets these selectors as the master columns to write. A master
            // column missing from this list is not among those the update save is given, so
            // approval fields such as approve_flag are not touched here.
            List<Expression<Func<t_im_sheet_master, object>>> updateProperties = new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.branch_no,
                e=>e.memo,
                e=>e.order_man,
                e=>e.sheet_amt,
                e=>e.supcust_no,
                e=>e.pay_date,
                e=>e.work_date,
                e=>e.sheet_amt,
                e=>e.voucher_no,
                e=>e.sale_way,
            };
            return updateProperties;
        }

        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Detail columns written for lines that changed during an update save. The sheet_no
            // selector ties each written line to its master.
            List<Expression<Func<t_im_sheet_detail, object>>> properties = new List<Expression<Func<t_im_sheet_detail, object>>>
            {
                e => e.item_no,
                e => e.large_qty,
                e => e.memo,
                e => e.order_qty,
                e => e.orgi_price,
                e => e.produce_date,
                e => e.real_qty,
                e => e.sale_price,
                e => e.sheet_no,
                e => e.sub_amt,
                e => e.valid_date,
                e => e.tax,
                e => e.valid_price,
                e=>e.item_barcode
            };
            return properties;
        }

        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo,  ref string err)
        {
            // Adds nothing to the base post-save step for new sheets.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base post-save step for updated sheets.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion


        #region 审核

        /// <summary>
        ///  处理审核成功后，返回给界面主DTO的信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The screen learns the approval result from these fields. confirm_man holds the
            // operator id, confirm_manName holds the display name, and isApproved is set directly
            // rather than read from approve_flag.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Approval writes only these three master columns. Amounts and other header fields
            // stay as they were at the last save.
            List<Expression<Func<t_im_sheet_master, object>>> properties = new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date,
            };
            return properties;
        }

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception in the trim, validate or save steps, or in the base check, is turned
            // into err and a false result, so approval stops without throwing.
            try
            {
                //配送审核[DG3.2_配送有配送，无配送]门店的调出  过来的流程
                //重置明细数量，删除实收数量为空的行，然后调用保存方法，通过保存方法会相应的增删改明细
                //审核前删除
                var deleteDetails = details.Where(x =>x.real_qty==0).ToList();
                if (deleteDetails != null && deleteDetails.Count > 0)
                {
                    foreach (var item in deleteDetails)
                    {
                        // Lines are removed from the caller's own list, so base.BeforeApprove and
                        // any later approval step see only the remaining lines.
                        details.Remove(item);
                    }
                    //删除全部 抛出异常
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // Validation sees the trimmed list as the sheet body and the removed lines as
                    // deletions. No lines are passed as added or updated.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deleteDetails, ref err))
                    {
                        return false;
                    }
                    // Argument order matches the update-save signature (added, deleted, updated),
                    // so the removed lines go in the deleted slot. Example: lines with real_qty 5,
                    // 0 and 2 leave two lines, the 0 line is deleted from the stored sheet, and
                    // approval goes on with those two.
                    if (!SaveUpdate(master, details, null, deleteDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // Reached directly when no line has a zero quantity, so an untouched sheet is not
                // saved again before approval.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }


        /// <summary>
        /// 创建【快捷直调入库】的主表数据
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            // Builds a master that only carries the source sheet number in voucher_no. Every other
            // field keeps its default and has to be filled in by the caller.
            return new t_im_sheet_master() { voucher_no = master.sheet_no };
        }
        #endregion
        #region 弹出框代码实现

        #endregion

        #region 公共方法
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Returns every stored line of the sheet in database order. An unknown number gives an
            // empty list, not null.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        #endregion 公共方法

        #region 服务端导出实现
        #endregion



        /// <summary>
        /// 创建基本查询条件
        /// </summary>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Both rules must hold: the item's try_flag must be "1" and it must not be a bundle
            // (combine_sta "1").
            List<Expression<Func<InnerItemInfo, bool>>> whereExpr = new List<Expression<Func<InnerItemInfo, bool>>>()
            {
                t=>t.try_flag=="1"//规则1：只取【试】字段为是的商品
                ,
                t=>t.combine_sta!="1"//规则2：如果是捆绑商品，则不允许发生业务
            };
            return whereExpr;
        }

        /// <summary>
        /// 根据查询条件查询直调单单号列表信息
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="queryExp"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType,
            List<Expression<Func<t_im_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize,out int total)
        {
            #region 根据单据类型确定默认查询条件
            // A null filter list is replaced by a new one. Otherwise the caller's list is extended
            // in place, so reusing the same list for a second call adds the three conditions
            // again.
            if (queryExp == null)
            {
                queryExp = new List<Expression<Func<t_im_sheet_master, bool>>>();
            }

            // Only sheets of the requested type are listed; tradeType does not enter the filter.
            queryExp.Add(s => s.trans_no == sheetType);
            queryExp.Add(s => s.approve_flag == "1");//审核了的才能查询出来
            // Per the inline note, status "0" means not yet ordered and "3" means fully handled.
            // Sheets in any other status are hidden even if approved.
            queryExp.Add(s => s.order_status == "0" || s.order_status == "3");//未订货或者全部已处理才能查询出来

            #endregion
            // Results are sorted on sheet_no and paged with the given index and size. total
            // receives the count the repository reports for the query.
            var r = Repository.Query<t_im_sheet_master, string>(queryExp, s => s.sheet_no, false, pageIndex, pageSize, out total);
            var list = Convert2SheetNoDTO(r);
            return list;
        }

        #region 采购商品项过滤管理

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Only discontinued items (sale_flag "2") and bundles are removed here. try_flag is
            // not checked, although GetInValidQueryableItems does report items whose try_flag is
            // not "1".
            items = items.Where(e=> e.sale_flag != "2");//已淘汰
            items = items.Where(e=> e.combine_sta != "1");//捆绑商品

            return items;
        }
        /// <summary>
        /// 获取非法商品项
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Reassigning the parameter narrows only the local query, not the caller's. An item
            // matches if it is discontinued, a bundle or not flagged try_flag "1".
            items= items.Where(e => e.sale_flag == "2" || e.combine_sta == "1"||e.try_flag!="1");
            var list = items.ToList();
            // The method returns true in both outcomes. Callers learn whether invalid items exist
            // from msg, which is empty when none were found.
            if (list.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            var itemNo = string.Empty;
            var otherItemNo = string.Empty;
            var clearItemNo = string.Empty;
            var tryItemNo = string.Empty;
            msg = string.Empty;

            // Each item lands in one group only, tested in the order discontinued, then bundle,
            // then non-try. A discontinued bundle is therefore listed only as discontinued.
            foreach (var item in list)
            {
                //已淘汰
                if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(clearItemNo)) { clearItemNo = "<br>已淘汰："; }

                    clearItemNo += string.Format("{0},", item.item_no);
                }
                //捆绑商品
                else if (item.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(itemNo)) { itemNo = "<br>捆绑商品："; }

                    itemNo += string.Format("{0},", item.item_no);
                }
                else if(item.try_flag!="1")
                {
                    if (string.IsNullOrWhiteSpace(tryItemNo)) { tryItemNo = "<br>非试用商品："; }

                    tryItemNo += string.Format("{0},", item.item_no);
                }

            }

            if (!string.IsNullOrWhiteSpace(itemNo))
            {
                // Substring drops the trailing comma left by the loop. Example: bundle B2 alone
                // gives "<br>捆绑商品：B2," and then "<br>捆绑商品：B2。".
                itemNo = itemNo.Substring(0, itemNo.Length - 1);
                // Groups are appended in the fixed order bundles, then non-try items, then
                // discontinued. Example: A1 discontinued, B2 bundle and C3 non-try give
                // "<br>捆绑商品：B2。<br>非试用商品：C3。<br>已淘汰：A1。".
                msg = msg + itemNo + "。";
            }
            if (!string.IsNullOrWhiteSpace(otherItemNo))
            {
                otherItemNo = otherItemNo.Substring(0, otherItemNo.Length - 1);
                msg = msg + otherItemNo + "。";
            }
            if (!string.IsNullOrWhiteSpace(tryItemNo))
            {
                tryItemNo = tryItemNo.Substring(0, tryItemNo.Length - 1);
                msg = msg + tryItemNo + "。";
            }
            if (!string.IsNullOrWhiteSpace(clearItemNo))
            {
                clearItemNo = clearItemNo.Substring(0, clearItemNo.Length - 1);
                msg = msg + clearItemNo + "。";
            }

            return true;
        }

        /// <summary>
        /// Returns the number of usable items found for itemNo, with validItems holding them. A
        /// result of 0 means rejection, with the reason in msg and validItems left empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {

            validItems = new List<InnerItemInfo>();
            var innerItems = (items == null ? new List<InnerItemInfo>() : items);
            if (innerItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // With one match the checks run in a fixed order: stock-managed or bundle first, then
            // discontinued. A discontinued item that is neither stock-managed nor a bundle
            // therefore gets the stock message.
            if (innerItems.Count == 1)
            {

                InnerItemInfo itemDto = innerItems.First();
                if (itemDto.item_stock != "1" && itemDto.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                //品牌 已淘汰
                if (itemDto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // The same two rules filter several matches without naming which ones failed. Example:
            // one discontinued row plus one stock-managed row returns 1. Bundles are accepted
            // here, although GetValidQueryableItems leaves them out of queries.
            validItems = innerItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        protected override List<TIItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection stays an IQueryable until ToList, so the mapping runs in the query.
            // Purchase spec and tax become spec and tax, scheme_price becomes price, and avg_cost
            // becomes cost_price. item_price, sale_price and product_area are not set here, unlike
            // in the single-item overload.
            var itemDtoLst = items.Select(item => new TIItemDTO()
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
                cost_price=item.avg_cost,
                stock_qty=item.stock_qty
            });
            return itemDtoLst.ToList();
        }

        protected override TIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Single-item mapping with the same renames as the list overload. It also carries
            // item_price, sale_price and product_area.
            TIItemDTO itemDto = new TIItemDTO()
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
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };
            return itemDto;
        }



        protected override List<TIDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Starts each new sheet line at zero quantity and zero amounts with an empty memo, so
            // the refresh methods can fill them in once a quantity is entered. stock_qty is not
            // carried onto detail lines.
            var list = items.Select(item => new TIDetailDTO()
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
            }
            );
            return list.ToList();
        }

        protected override void RefreshScanDetailDTO(TIDetailDTO d)
        {
            // Null quantity and price count as 0, and a null spec counts as 1. Example: real_qty
            // 12 and spec 6 give large_qty 2.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            // Example: price 3 × real_qty 12 gives sub_amt 36.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//进价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Tax is taken out of a tax-inclusive amount: 36 × 0.13 / 1.13 ≈ 4.14 for a rate of
            // 0.13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal salethk = d.sale_total ?? 0;
            // Margin is measured on selling value. Example: sale_total 60 and sub_amt 36 give (60
            // − 36) / 60 = 0.4. With no selling value the divisor becomes 1, so avg_rate equals
            // −sub_amt, for example −36.
            d.avg_rate =  (salethk - d.sub_amt.GetValueOrDefault(0)) / (salethk == 0 ? 1 : salethk);
        }

        protected override void RefreshItemDTO(TIItemDTO d)
        {
            // Same formulas as for scanned detail lines, applied to the item DTO. A change to
            // either should be made in both, and in the import refreshes.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//进价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal salethk = d.sale_total ?? 0;
            d.avg_rate = (salethk - d.sub_amt.GetValueOrDefault(0)) / (salethk == 0 ? 1 : salethk);
        }
        #endregion



        protected override void RefreshImportDetailDTO(TIDetailDTO d)
        {
            // Same calculation as RefreshScanDetailDTO, for a line built from imported data.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//进价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal salethk = (d.sale_total ?? 0);
            d.avg_rate = (salethk - d.sub_amt.GetValueOrDefault(0)) / (salethk == 0 ? 1 : salethk);
        }

        protected override void RefreshImportDetailDTO(TIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only mapped destinations named real_qty, price, item_barcode, produce_date or
            // valid_date are read. Other mappings are ignored, and fields with no mapping keep
            // their current values.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // The source column is looked up by name in the DataRow, so map.source
                        // must match an import column.
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        break;
                    
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[map.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                }
            }
            // The totals are recomputed after all mapped values are applied, so an imported price
            // and quantity feed sub_amt together. sale_total uses the line's existing sale_price,
            // which is never imported.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1); //大单位数量
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1); //税额
            {
                decimal salethk = d.sale_total ?? 0;
                // Same margin rule as the other refreshes: an empty selling total divides by 1
                // instead of 0.
                d.avg_rate = (salethk - d.sub_amt.GetValueOrDefault(0)) / (salethk == 0 ? 1 : salethk);
            }
        }

    }
}
