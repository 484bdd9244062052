/*
 * Supplies the save and approve hooks for a combine/split sheet: it builds master entities from
 * DTOs for new, updated and approved sheets, builds detail rows, and lists the master and detail
 * columns named for the update and approve paths. New masters get their sheet number from the
 * sheet number service under the "CS" prefix and start as not approved. After an insert, the DTO
 * is refilled from the saved master and from the item's stock type. A private helper runs a stored
 * procedure on the sheet when any detail item is flagged as a bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO,
        t_im_comb_split_master, t_im_comb_split_detail>
    {
        #region 状态

        /// <summary>
        /// Returns null for a null DTO. Otherwise it copies the editable fields and stamps
        /// server-side values: operator, current time, a sheet number, the operator's branch,
        /// not-approved status and transaction type "CS".
        /// </summary>
        protected override t_im_comb_split_master CreateNewMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_comb_split_master master = new t_im_comb_split_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.valid_date = dto.valid_date;
            master.item_no = dto.item_no;
            master.qty = dto.qty;
            master.price = dto.price;

           

            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            // The sheet number comes from the sheet number service for "CS" and the operator's
            // branch, not from the DTO.
            master.sheet_no = this._sheetNoSrv.GetSheetNo("CS", branchNo);
            // branch_flag records the operator's branch, while branch_no keeps the branch chosen
            // on the DTO.
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.db_no = dto.db_no;
            master.trans_no = "CS";
           
            master.confirmFlag = dto.confirmFlag;


            return master;

        }

        /// <summary>
        /// Unlike CreateNewMaster there is no null check, so dto must not be null. sheet_no comes
        /// from the DTO here, and approve_flag goes back to not approved; operator and date are not
        /// set.
        /// </summary>
        protected override t_im_comb_split_master CreateUpdateMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            t_im_comb_split_master master = new t_im_comb_split_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.db_no = dto.db_no;
            master.item_no = dto.item_no;
            master.valid_date = dto.valid_date;
            master.qty = dto.qty;
            master.price = dto.price;

            master.memo = dto.memo;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;

            master.confirmFlag = dto.confirmFlag;
            master.trans_no = "CS";
            return master;
        }

        /// <summary>
        /// Copies the generated sheet number, time stamp, amount and print count back into the DTO
        /// along with the operator. If the item lookup finds nothing, stock_type is left unchanged.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

            var item = base.Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == master.item_no);
            if (item != null)
            {
                mstDTO.stock_type = item.stock_type;
            }

        }


        

        /// <summary>
        /// The DTO's real_qty becomes the row quantity and its qty goes to hide_qty. For example,
        /// real_qty 5 and qty 6 give qty 5 and hide_qty 6.
        /// </summary>
        protected override t_im_comb_split_detail CreateDetail(string sheetNo, CSDetailDTO dto)
        {
            t_im_comb_split_detail det = new t_im_comb_split_detail();
            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;
            det.item_no = dto.item_no;
            det.memo = dto.memo;
            det.sheet_no = sheetNo;
            det.qty = dto.real_qty;
            det.hide_qty = dto.qty;
            det.price = dto.price;

            return det;
        }

        /// <summary>
        /// sheet_no, oper_id, oper_date, approve_flag and confirmFlag are not in this list,
        /// although CreateUpdateMaster sets some of them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_comb_split_master, object>>> GetMasterUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_comb_split_master, object>>> properties = new List<System.Linq.Expressions.Expression<Func<t_im_comb_split_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.db_no);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.work_date);
            properties.Add(e => e.item_no);
            properties.Add(e => e.qty);
            properties.Add(e => e.price);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.item_barcode);
           
           
            return properties;
        }

        /// <summary>
        /// row_id and hide_qty, which CreateDetail fills, are not named here.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_comb_split_detail, object>>> GetDetailUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_comb_split_detail, object>>> properties = new List<System.Linq.Expressions.Expression<Func<t_im_comb_split_detail, object>>>();
            properties.Add(e => e.flow_id);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.item_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.qty);
            properties.Add(e => e.price);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.produce_date);
            return properties;
        }

        #endregion


        /// <summary>
        /// Finds detail items whose combine_sta is true. If there are any, it writes a message
        /// naming them into err and runs pr_pm_combitem for the sheet. It returns true in both
        /// branches, so a non-empty err is the only sign that the procedure ran.
        /// </summary>
        private bool CombineStaToComponent(t_im_comb_split_master master, List<t_im_comb_split_detail> details,ref string err)
        {
            var itemList = details.Select(e => e.item_no).ToList();
            IQueryable<t_bd_item_info> itemInfoQuery = base.Repository.t_bd_item_info.Where(d => itemList.Contains(d.item_no) && d.combine_sta == BoolStatus.True);
            List<t_bd_item_info> itemInfo = itemInfoQuery.ToList();
            if (itemInfo != null && itemInfo.Count > 0)
            {
                string str = "";
                foreach (var m in itemInfo)
                {
                    // Builds a comma-terminated list; for example, items A and B give "A,B,".
                    str = str + m.item_no + ",";
                }
                if (!string.IsNullOrEmpty(str))
                {
                    // Trim(',') drops the trailing comma, so "A,B," becomes "A,B" in the message.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", str.Trim(','));
                }
               
                SqlParameter[] paraList ={
                                       new SqlParameter("@sheet_no",SqlDbType.VarChar,20)										
							 };
                // The sheet number is trimmed before it is bound to the VarChar(20) parameter; a
                // null sheet_no would throw here.
                paraList[0].Value = master.sheet_no.Trim();
                base.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", paraList);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it marks the master approved, records the
        /// operator as confirm_man and sets work_date to the current time.
        /// </summary>
        protected override t_im_comb_split_master CreateApproveMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_comb_split_master master = new t_im_comb_split_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.time_stamp = dto.time_stamp;
            master.qty = dto.qty;
            master.item_barcode = dto.item_barcode;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.item_no = dto.item_no;
            master.valid_date = dto.valid_date;
            master.produce_date = dto.produce_date;
            master.confirmFlag = dto.confirmFlag;


            return master;
        }

       

        /// <summary>
        /// Only approve_flag, confirm_man and work_date are listed. qty, valid_date and the other
        /// fields copied in CreateApproveMaster are not among them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_comb_split_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_im_comb_split_master, object>>>() {
                e => e.approve_flag,
                e=>e.confirm_man,

                e => e.work_date,
            };
        }
      
    }
}
