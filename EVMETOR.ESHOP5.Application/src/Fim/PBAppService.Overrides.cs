/*
 * Implements the charge-sheet service hooks of the generic sheet base class for the
 * t_fm_charge_master header and t_fm_charge_detail lines. The Create* methods map DTOs to
 * entities. The Before*Save hooks set the header's sheet_amt from the detail lines they receive.
 * The Get*Properties lists name the columns that an update or approval writes. GetDetailDTO and
 * GetFooterDTO turn stored lines back into DTOs plus a totals row. DeleteSheet and SetPrintNumber
 * work on the repository directly and commit at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// 应付抵消付款单 服务实现
	/// </summary>
	public partial class PBAppService : BaseSheetAppService<PBMasterDTO, PBDetailDTO, PBOrderDTO, t_fm_charge_master, t_fm_charge_detail>
	{

        /// <summary>
        /// Increments the stored print counter of one sheet. If no header matches, SaveChanges
        /// still runs with nothing changed.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var masterModel = this.Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (masterModel != null)
            {
                // A null counter counts as 0, so the first print stores 1 and a stored 3 becomes
                // 4.
                masterModel.print_num = masterModel.print_num.GetValueOrDefault() + 1;
            }
            this.Repository.SaveChanges();
        }

		#region 对象转换处理
		protected override List<PBDetailDTO> GetDetailDTO(IQueryable<t_fm_charge_detail> details)
		{
			// charge_name is always the fixed text 预付款, whatever charge_no holds.
			return details.Select(p => new PBDetailDTO
			{
				flow_id = p.flow_id,
				row_id = p.row_id,
				sheet_no = p.sheet_no,
				sub_amt = p.sub_amt,
				charge_no = p.charge_no,
				charge_name = "预付款",
				remark = p.remark
			}).ToList();
		}
        #endregion


        #region 单据处理
        /// <summary>
        /// These are the approval columns. They match exactly the three fields that
        /// CreateApproveMaster fills.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
		{
			var updateProperties = new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>();
			updateProperties.Add(e => e.approve_flag);
			updateProperties.Add(e => e.confirm_man);
			updateProperties.Add(e => e.work_date);

			return updateProperties;
		}

        /// <summary>
        /// 获取单据的合计行
        /// </summary>
        /// <param name="details">详情列表</param>
        /// <returns></returns>
        public override List<PBDetailDTO> GetFooterDTO(List<PBDetailDTO> details)
        {
            var footerDto = new List<PBDetailDTO>();
            // A null or empty list skips the sum and falls through to the empty-footer branch
            // below.
            if (details != null && details.Count > 0)
            {
                decimal subAmtSum = 0;
                foreach (PBDetailDTO dto in details)
                {

                    // A null sub_amt adds 0, so lines of 10, null and 5.5 give a total of 15.5.
                    subAmtSum += dto.sub_amt.GetValueOrDefault(0);

                }
                var footModel = new PBDetailDTO();
                footModel.charge_no = "合计";
                footModel.sub_amt = subAmtSum;
                footerDto.Add(footModel);
            }
            // The caller always gets exactly one 合计 row. With no details its sub_amt stays null
            // rather than 0.
            if (footerDto.Count == 0)
            {
                var footModel = new PBDetailDTO();
                footModel.charge_no = "合计";
                footerDto.Add(footModel);
            }
            return footerDto;
        }

		public override bool DeleteSheet(string sheetNo,string operId, string branchNo,ref string err)
		{
			// Trim throws on a null sheetNo. Trimming lets a padded number still match the stored
			// header.
			sheetNo = sheetNo.Trim();
			var _m = this.Repository.t_fm_charge_master;
			var _mModel = _m.FirstOrDefault(x => x.sheet_no == sheetNo);
			if (_mModel != null)
			{
				_m.Remove(_mModel);// 删除单据表头
			}
			// The detail table is materialized before filtering, so the stored sheet_no is trimmed
			// in memory before it is compared with the trimmed input.
			var detailLst = this.Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
			this.Repository.t_fm_charge_detail.RemoveRange(detailLst);// 删除明细列表
			// Header and details are removed in one SaveChanges. The result is false when nothing
			// was deleted, and err is never assigned.
			return this.Repository.SaveChanges() > 0;
		}

		/// <summary>
		/// 单据保存前执行
		/// </summary>
		protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
		{
            base.BeforeNewSave(master, details, operId,branchNo);
			// Recomputes the total from the lines being saved, with null amounts counting as 0.
			// Lines of 20 and 30 give a sheet_amt of 50.
			decimal? sheetAmt = 0;
			foreach (var item in details)
			{
				sheetAmt = sheetAmt + item.sub_amt.GetValueOrDefault(0);
			}
			master.sheet_amt = sheetAmt;
		}

		/// <summary>
		/// A null DTO yields a null header instead of an exception.
		/// </summary>
		protected override t_fm_charge_master CreateNewMaster(PBMasterDTO dto, string operId, string branchNo)
		{
			if (dto == null)
			{
				return null;
			}
			var model = new t_fm_charge_master();

			model.branch_no = dto.branch_no;
			model.memo = dto.memo;
			model.supcust_no = dto.sup_no;
			model.inout_flag = dto.inout_flag;
			model.is_internal = "0";   //是否内单
			model.approve_flag = ApproveFlag.NotApproved; // 默认0未审核；1已审核 2已退回  3生成 4已删除
			model.oper_date = DateTime.Now;
            model.oper_id = operId;
			model.pay_date = dto.pay_date;
			model.com_flag = "0";

			model.time_stamp = dto.time_stamp;
			// Draws a new number for the "PB" prefix and the current branch. trans_no stores the
			// same prefix as the sheet type.
			model.sheet_no = _sheetNoSrv.GetSheetNo("PB", branchNo); // 单据编号
			model.trans_no = "PB"; // 单据类型编号
			model.branch_flag = branchNo; // 多层次店铺编码
			model.create_date = DateTime.Now;
			model.create_branch = branchNo;
			model.create_operid = operId;
            model.file_name = dto.file_name;
			return model;
		}

        /// <summary>
		/// 修改的时候处理
		/// </summary>
		/// <param name="dto"></param>
		/// <returns></returns>
		protected override t_fm_charge_master CreateUpdateMaster(PBMasterDTO dto, string operId, string branchNo)
		{
			// Builds a fresh entity holding only the key and the editable fields. sheet_amt is
			// left unset here and is filled in BeforeUpdateSave, which is why it appears in
			// GetMasterUpdateProperties.
			var model = new t_fm_charge_master();

			model.sheet_no = dto.sheet_no;
			model.branch_no = dto.branch_no;
			model.branch_flag = branchNo;
            model.memo = dto.memo;
			model.supcust_no = dto.sup_no;
			model.pay_date = dto.pay_date;
			model.inout_flag = dto.inout_flag;
            model.oper_date = dto.oper_date;
            model.oper_id = operId;
			model.time_stamp = dto.time_stamp;
			model.approve_flag = ApproveFlag.NotApproved; // 默认0未审核；1已审核 2已退回  3生成 4已删除
            model.file_name = dto.file_name;
			
			return model;
		}
        /// <summary>
        /// sheet_no comes from the parameter, not the DTO, so every line carries the header's
        /// number.
        /// </summary>
        protected override t_fm_charge_detail CreateDetail(string sheetNo, PBDetailDTO dto)
        {
            var detail = new t_fm_charge_detail
                {
                    flow_id = dto.flow_id,
                    row_id = dto.row_id,
                    sheet_no = sheetNo,
                    sub_amt = dto.sub_amt,
                    charge_no = dto.charge_no,
                    remark = dto.remark
                };
            return detail;
        }
        /// <summary>
		/// 需要更新的明细表字段属性
		/// </summary>
		/// <returns></returns>
		protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
		{
			// Only the amount and remark of an existing line are listed. A changed charge_no on an
			// existing row is not among these columns.
			var updateProperties = new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>();
			updateProperties.Add(e => e.sub_amt);
			updateProperties.Add(e => e.remark);
			
			return updateProperties;
		}
		/// <summary>
		/// 需要更新的单头表字段属性
		/// </summary>
		/// <returns></returns>
		protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
		{
            var updateProperties = new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>();
			updateProperties.Add(e => e.branch_no);
			updateProperties.Add(e => e.branch_flag);
			updateProperties.Add(e => e.memo);
			updateProperties.Add(e => e.sheet_amt);
			updateProperties.Add(e => e.supcust_no);
			updateProperties.Add(e => e.pay_date);
			updateProperties.Add(e => e.oper_id);
			updateProperties.Add(e => e.oper_date);
            updateProperties.Add(e => e.file_name);
			return updateProperties;
		}
		/// <summary>
		/// 单据修改前执行
		/// </summary>
		protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
		{
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
			// Sums the full details list, not just the added or updated rows. Remaining lines of
			// 40 and 60 set sheet_amt to 100.
			decimal? sheetAmt = 0;
			decimal? detailsAmt = 0;
			foreach (var item in details)
			{
				detailsAmt = detailsAmt + item.sub_amt.GetValueOrDefault(0);
			}
			sheetAmt = sheetAmt + detailsAmt;
			master.sheet_amt = sheetAmt;
		}
		#endregion

		#region 审核处理

		/// <summary>
		/// 生成审核用的单头数据
		/// </summary>
		/// <param name="dto"></param>
		/// <returns></returns>
		protected override t_fm_charge_master CreateApproveMaster(PBMasterDTO dto, string operId, string branchNo)
		{
            if (dto == null)
            {
                return null;
            }

			// Only the identity fields and the three approval fields are set. confirm_man gets the
			// approving operator and work_date the current time.
			var model = new t_fm_charge_master();

			model.sheet_no = dto.sheet_no;
			model.branch_no = dto.branch_no;
			model.branch_flag = dto.branch_flag;
			model.supcust_no = dto.sup_no;
			model.time_stamp = dto.time_stamp;
            // 审核处理
			model.confirm_man = operId;  // 审核人id
            model.work_date = DateTime.Now; // 审核日期
			model.approve_flag = ApproveFlag.Approved; // 审核状态
			return model;
		}
		#endregion

	}
}
