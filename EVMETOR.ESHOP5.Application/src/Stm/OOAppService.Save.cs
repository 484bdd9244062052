/*
 * Turns the DTOs of an order-style sheet into t_im_sheet_master and t_im_sheet_detail entities,
 * and tells the base service which columns to write on update and on approval. These methods
 * override the base service's hooks. The Create methods map DTOs to entities. The Before hooks
 * recompute each detail's sub_amt from valid_price and real_qty. The property lists name the
 * columns that an update or an approval writes. A new master gets its sheet number from
 * _sheetNoSrv with the fixed "OO" prefix and starts as NotApproved with OrderStatus.Not.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService :
        BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>

    {

        /// <summary>
        /// The OOValidator goes to the base constructor. Both services are created once per
        /// instance, and CreateNewMaster depends on _sheetNoSrv to number new sheets.
        /// </summary>
        public OOAppService() : base(new EVMETOR.ESHOP5.Domain.Stm.Implement.OOValidator())
        {
            _ooSetSrv = new OOSetting();
            _sheetNoSrv = new SheetNoService();
        }


        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            //商品小计=成本价*数量
            foreach (var d in details)
            {
                // GetValueOrDefault turns a missing price or quantity into 0. For example,
                // valid_price 2.5 with real_qty 4 gives 10, and a null price with real_qty 5 gives
                // 0. This overwrites the sub_amt that CreateDetail copied from the DTO.
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }

            // The base hook runs only after every subtotal is set, so it sees the recomputed
            // amounts.
            base.BeforeNewSave(master, details, operId, branchNo);

        }

        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists so the loops below cannot throw, and
            // these replacements are what the base hook receives. deletedDetails is passed on as
            // received and gets no subtotal.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            //商品小计=成本价*数量
            foreach (var d in details)
            {
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }

            // Added and updated rows get the same recomputation as details. A row that appears in
            // more than one list just gets the same value again.
            foreach (var d in addedDetails)
            {
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            foreach (var d in updatedDetails)
            {
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }


            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

        }

        /// <summary>
        /// A null DTO yields a null master instead of an exception.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(OOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_sheet_master m = new t_im_sheet_master();
            m.branch_no = dto.branch_no;
            m.order_man = dto.order_man;
            m.memo = dto.memo;

            m.supcust_no = dto.sup_no;
            // oper_date comes from the server clock at creation, not from the DTO.
            m.oper_date = DateTime.Now;
            // The operator id comes from the operId parameter.
            m.oper_id = operId;
            m.time_stamp = dto.time_stamp;

            // The sheet number uses the caller's branchNo, not dto.branch_no, and branch_flag
            // records that same caller branch.
            m.sheet_no = _sheetNoSrv.GetSheetNo("OO", branchNo);
            m.branch_flag = branchNo;
            m.approve_flag = ApproveFlag.NotApproved;


            m.order_status = OrderStatus.Not;
            m.db_no = dto.db_no;

            m.reason_no = dto.reason_no;

            m.trans_no = "OO";//采购订单
            return m;
        }

        /// <summary>
        /// Builds a master keyed by dto.sheet_no. Here branch_flag takes dto.branch_no, and
        /// oper_id, oper_date and trans_no are left unset.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(OOMasterDTO dto, string operId, string branchNo)
        {

            t_im_sheet_master entity = new t_im_sheet_master();
            entity.sheet_no = dto.sheet_no;
            entity.branch_no = dto.branch_no;

            entity.memo = dto.memo;
            entity.supcust_no = dto.sup_no;
            entity.order_man = dto.order_man;
            entity.time_stamp = dto.time_stamp; ;
            entity.branch_flag = dto.branch_no;
            entity.reason_no = dto.reason_no;
            entity.approve_flag = ApproveFlag.NotApproved;
            entity.order_status = OrderStatus.Not;
            entity.db_no = dto.db_no;

            return entity;
        }

        /// <summary>
        /// dto.price lands in valid_price, which is the price the Before hooks multiply by
        /// real_qty. sheet_no comes from the argument, not from the DTO.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, OODetailDTO dto)
        {
            var d = new t_im_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.sale_price = dto.sale_price;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sheet_no = sheetNo;
            d.produce_date = dto.produce_date;
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            d.valid_date = dto.valid_date;
            d.valid_price = dto.price;
            return d;
        }

        /// <summary>
        /// These are the master columns named for an update. approve_flag, order_status,
        /// branch_flag, time_stamp, oper_id and trans_no are not among them, although
        /// CreateUpdateMaster sets some of them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> ps = new List<Expression<Func<t_im_sheet_master, object>>>();
            ps.Add(e => e.branch_no);
            ps.Add(e => e.memo);
            ps.Add(e => e.db_no);

            ps.Add(e => e.order_man);
            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.supcust_no);
            ps.Add(e => e.pay_date);
            ps.Add(e => e.work_date);

            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.reason_no);

            ps.Add(e => e.sale_way);

            return ps;
        }

        /// <summary>
        /// These are the detail columns named for an update. flow_id and row_id are not listed, so
        /// they serve to identify the row rather than being written.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> ps = new List<Expression<Func<t_im_sheet_detail, object>>>();



            ps.Add(e => e.item_no);
            ps.Add(e => e.large_qty);
            ps.Add(e => e.memo);
            ps.Add(e => e.order_qty);
            ps.Add(e => e.orgi_price);
            ps.Add(e => e.produce_date);
            ps.Add(e => e.real_qty);

            ps.Add(e => e.sale_price);
            ps.Add(e => e.sheet_no);
            ps.Add(e => e.sub_amt);

            ps.Add(e => e.valid_date);
            ps.Add(e => e.tax);
            ps.Add(e => e.item_barcode);
            ps.Add(e => e.valid_price);

            return ps;
        }

        /// <summary>
        /// Adds nothing to the base step and returns its result and err unchanged.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);

        }

        /// <summary>
        /// Passes every list through to the base step, including the null-replaced ones from
        /// BeforeUpdateSave only if the caller shares those same references.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Builds a sparse approval master: identifiers copied from the DTO, plus confirm_man set
        /// to the approving operator, work_date set to the current time and approve_flag set to
        /// Approved.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(OOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master m = new t_im_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.voucher_no = dto.voucher_no;
            m.db_no = dto.db_no;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.confirm_man = operId;
            m.work_date = DateTime.Now;
            m.approve_flag = ApproveFlag.Approved;
            return m;
        }

        /// <summary>
        /// Only these three columns are named for approval, so d_branch_no, voucher_no and the
        /// other fields copied in CreateApproveMaster are not among them.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> ps = new List<Expression<Func<t_im_sheet_master, object>>>();
            ps.Add(e => e.approve_flag);
            ps.Add(e => e.confirm_man);
            ps.Add(e => e.work_date);

            return ps;
        }

    }
}
