/*
 * Serves purchase order sheets: it pages and projects order lists, and adjusts data around the
 * base class's save operations. GetOrdersByWhere fetches a page of master rows and passes them to
 * GetOrdersDTO. GetOrdersDTO left-joins branch, supplier and operator names onto each row. The two
 * before-save overrides recompute each detail's sub_amt from valid_price and real_qty before
 * handing off to the base implementation. The return-DTO overrides copy saved values back into the
 * caller's DTO. GetMasterUpdateProperties names the master columns offered for an update.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订货单的服务.
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 采购配置接口.
        /// </summary>
        private IPOSetting _poSetSrv;

        /// <summary>
        /// 单据号生成服务.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// 系统参数服务接口.
        /// </summary>
        private ISysSettingService _sysSrv;

        /// <summary>
        /// 操作员权限服务接口.
        /// </summary>
        private IOperGrantService _grantSrv;

        /// <summary>
        /// Cache.
        /// </summary>
        private ICache _cache;

        /// <summary>
        /// 是否为加盟商采购.
        /// </summary>
        private bool isJiaMengPurchase;

        /// <summary>
        /// Initializes a new instance of the <see cref="POAppService" /> class.
        /// </summary>
        public POAppService()
            : base(new POValidator())
        {
            // Each POAppService builds its own concrete services here instead of receiving them.
            // The validator goes to the base constructor, which is where Validator later reads it
            // back.
            this._poSetSrv = new POSetting();
            this._sheetNoSrv = new SheetNoService();
            this._sysSrv = new SysSettingService();
            this._grantSrv = new OperGrantService();
            this._cache = new Cache();
        }

        /// <summary>
        /// Gets 数据校验类.
        /// </summary>
        protected virtual IPOValidator Validator
        {
            get
            {
                // This is a hard cast, so if SheetValidator holds something that is not an
                // IPOValidator, reading this property throws InvalidCastException.
                return (IPOValidator)this.SheetValidator;
            }
        }

        /// <summary>
        /// 根据查询条件获取订单.
        /// </summary>
        /// <param name="wheres">查询条件【Lambda表达式】.</param>
        /// <param name="areaNo">区域编号.</param>
        /// <param name="pageIndex">页索引.</param>
        /// <param name="pageSize">页大小.</param>
        /// <param name="orderBy">排序字段【采用Lambda表达式】</param>
        /// <param name="asc">true:升序;false:降序;</param>
        /// <param name="total">总记录数.</param>
        /// <returns>订单列表.</returns>
        public override List<POOrderDTO> GetOrdersByWhere(List<Expression<Func<t_pm_sheet_master, bool>>> wheres, string areaNo, int? pageIndex, int? pageSize, Expression<Func<POOrderDTO, object>> orderBy, bool asc, out int total)
        {
            // A null pageIndex skips this check and is passed through. Zero is accepted, and only
            // negative values throw.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            // Unlike pageIndex, zero is rejected here, so any pageSize that is given must be at
            // least 1.
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var ret = new List<POOrderDTO>();

            // The paging arguments, the oper_date key and total all belong to this query. The
            // caller's orderBy is applied afterwards, on top of the result this query returns.
            var masQ = this.Repository.Query(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
            // Still an IQueryable, so the joins and any ordering below are composed before
            // anything runs.
            var orderQ = GetOrdersDTO(masQ);
            if (orderBy != null)
            {
                if (asc)
                {
                    orderQ = orderQ.OrderBy(orderBy);
                }
                else
                {
                    orderQ = orderQ.OrderByDescending(orderBy);
                }
            }

            // The query executes here. If it returns no rows, ret stays an empty list, so callers
            // get an empty list rather than null.
            var list = orderQ.ToList();
            if (list != null && list.Count > 0)
            {
                ret.AddRange(list);
            }

            return ret;
        }

        /// <summary>
        /// 订单列表：带出机构、供应商、制单人和审核人的名称
        /// </summary>
        private IQueryable<POOrderDTO> GetOrdersDTO(IQueryable<t_pm_sheet_master> masters)
        {
            // Each from/DefaultIfEmpty pair is a left outer join, so an order with no matching
            // branch, supplier or operator is still listed. t_sys_operator is joined twice: o
            // resolves the creator (oper_id) and c resolves the approver (confirm_man).
            return from m in masters
                   from b in Repository.t_bd_branch_info.Where(e => e.branch_no == m.branch_no).DefaultIfEmpty()
                   from s in Repository.t_bd_supcust_info.Where(e => e.supcust_no == m.supcust_no).DefaultIfEmpty()
                   from o in Repository.t_sys_operator.Where(e => e.oper_id == m.oper_id).DefaultIfEmpty()
                   from c in Repository.t_sys_operator.Where(e => e.oper_id == m.confirm_man).DefaultIfEmpty()
                   select new POOrderDTO
                   {
                       // approved is true only when approve_flag equals ApproveFlag.Approved. Any
                       // other flag value, including an unset one, maps to false.
                       sheet_no = m.sheet_no,
                       approved = m.approve_flag == ApproveFlag.Approved,
                       branch_name = b.branch_name,
                       sup_no = m.supcust_no,
                       sup_name = s.sup_name,
                       sheet_amt = m.sheet_amt,
                       oper_name = o.oper_name,
                       oper_date = m.oper_date,
                       confirm_manName = c.oper_name,
                       order_status = m.order_status,
                       memo = m.memo,
                       audit_status = m.audit_status
                   };
        }

        /// <summary>
        /// 新建单据前操作.
        /// </summary>
        /// <param name="master">t_pm_sheet_master.</param>
        /// <param name="details">t_pm_sheet_detail.</param>
        /// <param name="operId">操作员.</param>
        /// <param name="branchNo">分店号.</param>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            // When AutoCalcPrice is off, sub_amt is forced to price × qty, with nulls counted as
            // 0. Next, if price > 0 and sub_amt is more than qty × 0.00005 away from price × qty,
            // it is reset to price × qty rounded to 4 places plus 0.0001. Example: price 2.5, qty
            // 4, sub_amt 10.2 gives a gap of 0.2 against a tolerance of 0.0002, so sub_amt becomes
            // 10.0001. With qty ≤ 0 the tolerance is ≤ 0, so a positive price always triggers the
            // reset.
            foreach (var detail in details)
            {
                if (!this.AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }

                if (detail.valid_price > 0 && Math.Abs(detail.sub_amt.GetValueOrDefault() - (detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault())) > (detail.real_qty.GetValueOrDefault() * 0.00005M))
                {
                    detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            // The base save logic runs only after every line amount has been adjusted, so it sees
            // the corrected sub_amt values.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 更新单据前操作.
        /// </summary>
        /// <param name="master">t_pm_sheet_master.</param>
        /// <param name="details">t_pm_sheet_detail.</param>
        /// <param name="addedDetails">added details.</param>
        /// <param name="deletedDetails">deleted details.</param>
        /// <param name="updatedDetails">updated details.</param>
        /// <param name="operId">操作员.</param>
        /// <param name="branchNo">分店号.</param>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Replacing a null with an empty list lets the loops below run and gives the base call
            // non-null lists. deletedDetails is passed on exactly as received.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }

            // The same sub_amt rule as in BeforeNewSave is applied to details, addedDetails and
            // updatedDetails in turn. Deleted lines are not recalculated. A line that appears in
            // more than one list is adjusted once per list.
            foreach (var detail in details)
            {
                if (!this.AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }

                if (detail.valid_price > 0 && Math.Abs(detail.sub_amt.GetValueOrDefault() - (detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault())) > (detail.real_qty.GetValueOrDefault() * 0.00005M))
                {
                    detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            // Added lines go through the same price × qty check, so new rows follow the same
            // amount rule as the full detail list.
            foreach (var detail in addedDetails)
            {
                if (!this.AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }

                if (detail.valid_price > 0 && Math.Abs(detail.sub_amt.GetValueOrDefault() - (detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault())) > (detail.real_qty.GetValueOrDefault() * 0.00005M))
                {
                    detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            // Updated lines are recalculated too, so an edited price or quantity cannot leave a
            // stale sub_amt behind.
            foreach (var detail in updatedDetails)
            {
                if (!this.AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }

                if (detail.valid_price > 0 && Math.Abs(detail.sub_amt.GetValueOrDefault() - (detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault())) > (detail.real_qty.GetValueOrDefault() * 0.00005M))
                {
                    detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero) + 0.0001M;
                }
            }

            // The base call receives the possibly replaced added and updated lists, never the
            // original nulls.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 返回新建的MasterDTO.
        /// </summary>
        /// <param name="mstDTO">POMasterDTO的引用对象.</param>
        /// <param name="master">t_pm_sheet_master.</param>
        /// <param name="operId">操作员号码.</param>
        /// <param name="operName">操作员姓名.</param>
        /// <param name="branchNo">分店.</param>
        /// <param name="branchName">分店名称.</param>
        protected override void DealNewReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values produced by saving, such as sheet_no, sheet_amt, print_num and
            // time_stamp, into the caller's DTO. The operator id and name come from the
            // parameters, not from master.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 返回更新的MasterDTO.
        /// </summary>
        /// <param name="mstDTO">POMasterDTO的引用对象.</param>
        /// <param name="master">t_pm_sheet_master.</param>
        /// <param name="operId">操作员号码.</param>
        /// <param name="operName">操作员姓名.</param>
        /// <param name="branchNo">分店.</param>
        /// <param name="branchName">分店名称.</param>
        protected override void DealUpdateReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_id and modify_date are read from the saved master, but modify_name is taken
            // from operName, so the caller must pass the name matching the current operator.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 获取Master更新列.
        /// </summary>
        /// <returns>Master更新列.</returns>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Lists exactly nine master columns for an update. Columns left out, such as oper_id,
            // oper_date, approve_flag, order_status and sheet_no, are not in this list.
            var props = new List<Expression<Func<t_pm_sheet_master, object>>>();
            props.Add(e => e.branch_no);
            props.Add(e => e.memo);
            props.Add(e => e.modified_date);
            props.Add(e => e.modified_id);
            props.Add(e => e.order_man);
            props.Add(e => e.sheet_amt);
            props.Add(e => e.supcust_no);
            props.Add(e => e.valid_date);
            props.Add(e => e.voucher_no);

            return props;
        }
    }
}
