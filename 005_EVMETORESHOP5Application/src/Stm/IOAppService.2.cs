using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        private IIOSetting _ioSetSrv;
        private ISheetNoService _sheetNoSrv;

        public IOAppService()
            : base(new IOValidator())
        {
            this._ioSetSrv = new IOSetting();
            this._sheetNoSrv = new SheetNoService();
        }

        protected virtual IIOValidator Validator
        {
            get
            {
                return (IIOValidator)this.SheetValidator;
            }
        }

        #region TEMPLE METHOD

        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            // The line amount is always recomputed as valid_price × real_qty, with null counted as
            // 0. For example, 2.5 × 4 gives 10, and a null price gives 0. This replaces the
            // sub_amt copied from the DTO.
            foreach (t_im_sheet_detail detail in details)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave
            (t_im_sheet_master master, List<t_im_sheet_detail> details,
            List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails,
            string operId, string branchNo)
        {
            // Null lists are replaced so the loops below do not throw, and base receives the
            // non-null lists.
            if (addedDetails == null)
                addedDetails = new List<t_im_sheet_detail>();
            if (updatedDetails == null)
                updatedDetails = new List<t_im_sheet_detail>();
            // Every line set is recomputed, so a stored amount never depends on the value sent by
            // the client.
            foreach (t_im_sheet_detail detail in details)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            foreach (t_im_sheet_detail detail in addedDetails)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            foreach (t_im_sheet_detail detail in updatedDetails)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override t_im_sheet_master CreateNewMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master.
            if (dto == null)
                return null;
            t_im_sheet_master master = new t_im_sheet_master();

            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;

            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // The number is drawn for the "IO" sheet type and the operator's branch, not
            // dto.branch_no.
            master.sheet_no = this._sheetNoSrv.GetSheetNo("IO", branchNo);
            master.branch_flag = branchNo;
            // New sheets always start unapproved with no order status.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            // Fixed values for every sheet created here.
            master.db_no = "+";
            master.trans_no = "IO";
            return master;
        }

        protected override t_im_sheet_master CreateUpdateMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            // Only fields the client may change are carried. oper_date, oper_id and the numbering
            // fields stay unset.
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // Every update resets the sheet to unapproved.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }

        protected override void DealNewReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Returns the generated sheet number and the saved stamp and amounts to the caller.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_im_sheet_detail CreateDetail(string sheetNo, IODetailDTO dto)
        {
            t_im_sheet_detail detail = new t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            // Trimmed so padded input does not become a different item number.
            detail.item_no = dto.item_no.Trim();
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            // Overwritten by the recomputation before saving.
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            // The DTO price becomes valid_price, which drives sub_amt.
            detail.valid_price = dto.price;
            return detail;
        }

        /// <summary>
        /// Master columns that an update writes.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> properties
                = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt); ;
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date); 
            properties.Add(e => e.work_date); 
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.voucher_no);
            properties.Add(e => e.sale_way);
            properties.Add(e => e.d_branch_no);
            return properties;
        }

        /// <summary>
        /// Detail columns that an update writes.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> properties
                = new List<Expression<Func<t_im_sheet_detail, object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.tax);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.valid_price);

            return properties;
        }
        #endregion TEMPLE METHOD

        #region 扩展虚方法
        protected override bool AfterNewSave(t_im_sheet_master master,
             List<t_im_sheet_detail> details,
             string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 条码捆绑商品转成商品成份
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string err)
        {
            // Only bundled items on this sheet are looked up. An empty sheet finds none and
            // returns true without calling the procedure.
            var itemNos = details.Select(e => e.item_no).ToList();
            var query = from i in this.Repository.t_bd_item_info
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i;
            var combinedItems = query.ToList();
            // The procedure runs only when the sheet holds at least one bundled item.
            if (combinedItems != null && combinedItems.Count > 0)
            {
                string combineItemNos = "";
                foreach (var combinedItem in combinedItems)
                {
                    combineItemNos += combinedItem.item_no + ",";
                }
                if (!string.IsNullOrEmpty(combineItemNos))
                {
                    // Set even when the conversion succeeds, so a true result can still carry this
                    // notice. "A,B," is trimmed to "A,B".
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", combineItemNos.Trim(','));

                }

                // The procedure's changes are committed or rolled back as one unit.
                var trans = this.Repository.Database.BeginTransaction();
                try
                {
                    SqlParameter[] paras = new SqlParameter[]{
                       new SqlParameter( "@sheet_no", SqlDbType.VarChar,20){Value =master.sheet_no.Trim()}
                    };
                    this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", paras);

                    trans.Commit();
                    return true;
                }
                catch (SqlException se)
                {
                    // An error raised by pr_pm_combitem with state 1 is shown with a request to
                    // set it up and save again. The transaction is rolled back and false is
                    // returned.
                    if (se.Procedure.Equals("pr_pm_combitem") && se.State == 1)
                    {
                        err = se.Message +"请设置后重新保存!" ;
                        trans.Rollback();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any other failure returns its message after rolling back.
                    err = e.Message;
                    trans.Rollback();
                    return false;
                }
                finally
                {
                    // The transaction is disposed on every path.
                    trans.Dispose();
                }
                
            }
            return true;
        }

        #endregion
    }
}
