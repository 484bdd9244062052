/*
 * Builds the purchase-return sheet entities and prepares them for the shared save logic in its
 * base class. The constructor passes an RTValidator to the base and creates the sheet-number,
 * settings and cache services. CreateNewMaster and CreateUpdateMaster map a master DTO to a
 * t_pm_sheet_master, and CreateDetail maps each detail DTO. GetMasterUpdateProperties names the
 * master columns used for an update. Before new or edited lines reach the base save hooks, each
 * non-deleted line's sub_amt is recomputed from valid_price times real_qty, so any client-supplied
 * amount is replaced.
 */
using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using DomainImpl = EVMETOR.ESHOP5.Domain.Pur.Implement;
using DomainCore = EVMETOR.ESHOP5.Domain.Core;
using EntityBus = EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购退货服务
    /// </summary>
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, Application.Core.BaseBarcodeQtyDTO,
        EntityBus.t_pm_sheet_master, EntityBus.t_pm_sheet_detail>
    {

        /// <summary>
        /// The validator goes to the base constructor. _sheetNoSrv has to be set here because
        /// CreateNewMaster draws each new sheet number from it.
        /// </summary>
        public RTAppService() : base(new DomainImpl.RTValidator())
        {
            _poSetSrv = new DomainImpl.POSetting();
            _sheetNoSrv = new SheetNoService();
            _cache = new Cache();
        }

        #region 虚方法-需要在具体子类中重写

        /// <summary>
        /// 新增保存前
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(EntityBus.t_pm_sheet_master master, List<EntityBus.t_pm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var detailInfo in details)
            {
                // The line amount is derived from price and quantity, not taken from the client,
                // and nulls count as zero. For example, price 2.5 and quantity 4 give 10, while a
                // missing price gives 0.
                detailInfo.sub_amt = detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault();

                if (detailInfo.valid_price > 0 &&
                    Math.Abs(detailInfo.sub_amt.GetValueOrDefault() - detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault()) >
                    detailInfo.real_qty.GetValueOrDefault() * 0.00005M)
                {
                    detailInfo.sub_amt = Math.Round(detailInfo.valid_price.GetValueOrDefault() *
                        detailInfo.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }
            // The base hook runs only after every line's sub_amt has been recomputed, so it sees
            // the derived amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 修改保存前
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(EntityBus.t_pm_sheet_master master, List<EntityBus.t_pm_sheet_detail> details, List<EntityBus.t_pm_sheet_detail> addedDetails, List<EntityBus.t_pm_sheet_detail> deletedDetails, List<EntityBus.t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists so the loops below do not throw, and
            // the base hook receives these non-null lists. deletedDetails is passed on unchanged
            // and may still be null.
            if (addedDetails == null)
                addedDetails = new List<EntityBus.t_pm_sheet_detail>();
            if (updatedDetails == null)
                updatedDetails = new List<EntityBus.t_pm_sheet_detail>();

            foreach (var detailInfo in details)
            {
                // All lines get the same price-times-quantity recompute. A line that appears in
                // more than one list is simply computed again to the same value, and deleted lines
                // are left untouched.
                detailInfo.sub_amt = detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault();

                if (detailInfo.valid_price > 0 &&
                    Math.Abs(detailInfo.sub_amt.GetValueOrDefault() - detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault()) >
                    detailInfo.real_qty.GetValueOrDefault() * 0.00005M)
                {
                    detailInfo.sub_amt = Math.Round(detailInfo.valid_price.GetValueOrDefault() *
                        detailInfo.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            foreach (var detailInfo in addedDetails)
            {
                detailInfo.sub_amt = detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault();

                if (detailInfo.valid_price > 0 &&
                    Math.Abs(detailInfo.sub_amt.GetValueOrDefault() - detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault()) >
                    detailInfo.real_qty.GetValueOrDefault() * 0.00005M)
                {
                    detailInfo.sub_amt = Math.Round(detailInfo.valid_price.GetValueOrDefault() *
                        detailInfo.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            foreach (var detailInfo in updatedDetails)
            {
                detailInfo.sub_amt = detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault();

                if (detailInfo.valid_price > 0 &&
                    Math.Abs(detailInfo.sub_amt.GetValueOrDefault() - detailInfo.valid_price.GetValueOrDefault() * detailInfo.real_qty.GetValueOrDefault()) >
                    detailInfo.real_qty.GetValueOrDefault() * 0.00005M)
                {
                    detailInfo.sub_amt = Math.Round(detailInfo.valid_price.GetValueOrDefault() *
                        detailInfo.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            // The base hook runs last, after all three lists have their recomputed amounts.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 创建新的master
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override EntityBus.t_pm_sheet_master CreateNewMaster(RTMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception, so callers must handle a
            // null result.
            if (dto == null)
                return null;
            EntityBus.t_pm_sheet_master master = new EntityBus.t_pm_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            // oper_date is the server's local time at creation, not a value from the DTO.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            // The sheet number is drawn with "RT" for the branchNo argument rather than
            // dto.branch_no. branch_flag records that same branchNo, while branch_no keeps the
            // DTO's value.
            master.sheet_no = _sheetNoSrv.GetSheetNo("RT", branchNo);
            master.branch_flag = branchNo;
            // A new sheet always starts not approved, with order status Not and audit_status "0".
            // db_no and trans_no are fixed literals.
            master.approve_flag = DomainCore.ApproveFlag.NotApproved;
            master.order_status = DomainCore.OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "RT";
            master.audit_status = "0";

            return master;
        }

        /// <summary>
        /// 创建更新的master
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override EntityBus.t_pm_sheet_master CreateUpdateMaster(RTMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster, this method has no null check, so dto must not be null.
            // sheet_no comes from the DTO and identifies the existing sheet instead of drawing a
            // new number.
            EntityBus.t_pm_sheet_master master = new EntityBus.t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.trans_no = "RT";
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;

            ///-----------------根据需要重新设置需要保存的信息
            master.modified_id = operId;
            // Only the modified fields are stamped here. oper_id and oper_date are left unset on
            // this fresh entity.
            master.modified_date = DateTime.Now;

            // Approval is reset on every edit. approve_flag, like trans_no, sheet_no and
            // time_stamp, is not among the properties that GetMasterUpdateProperties lists.
            master.approve_flag = DomainCore.ApproveFlag.NotApproved;
            return master;
        }

        /// <summary>
        /// 创建Detail
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override EntityBus.t_pm_sheet_detail CreateDetail(string sheetNo, RTDetailDTO dto)
        {
            EntityBus.t_pm_sheet_detail detail = new EntityBus.t_pm_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            // Trim normalises the item number, so dto.item_no must be non-null or this line
            // throws.
            detail.item_no = dto.item_no.Trim();
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sale_price = dto.sale_price;
            detail.sheet_no = sheetNo;
            // For lines handed to BeforeNewSave or BeforeUpdateSave, this client amount is
            // overwritten by the price-times-quantity recompute there.
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            // The DTO's price field feeds valid_price, which the sub_amt recompute multiplies by
            // real_qty.
            detail.valid_price = dto.price;
            // The ordered and received counts start at zero for a return line.
            detail.order_qty = 0;
            detail.come_num = 0;
            detail.package_ratio = dto.package_ratio;
            detail.memo = dto.memo;
            return detail;
        }


        /// <summary>
        /// 获取master需要更新的属性
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<EntityBus.t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Each expression names one master column for the update. modified_id and
            // modified_date come from CreateUpdateMaster, while sheet_amt and work_date are set by
            // neither master builder here.
            List<System.Linq.Expressions.Expression<Func<EntityBus.t_pm_sheet_master, object>>> properties = new List<System.Linq.Expressions.Expression<Func<EntityBus.t_pm_sheet_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.modified_date);
            properties.Add(e => e.modified_id);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.work_date);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.voucher_no);
            properties.Add(e => e.sale_way);
            return properties;
        }
        #endregion
    }
}
