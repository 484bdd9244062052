/*
 * Supplies the sheet-specific overrides that plug VIP plus-price sheets, a t_rm_vip_plusmaster
 * header with t_rm_vip_plusdetail rows keyed by sheet_no, into the generic BaseBusinessAppService
 * workflow. The read methods query the repository by sheet number and map entities to DTOs with
 * AutoMapperHelper. Item conversions fill in class and brand names before mapping. The update,
 * approve and stop builders each load the master by sheet_no, or start a new one, and set only the
 * fields that step changes. Approval also runs a stored procedure before handing over to the base
 * AfterApprove.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class PLAppService
        : BaseBusinessAppService<PLMasterDTO, PLDetailDTO, PLOrderDTO, PLItemDTO,
        BaseBarcodeQtyDTO, t_rm_vip_plusmaster, t_rm_vip_plusdetail>
    {
        #region 
        public override List<t_rm_vip_plusdetail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly with no trimming, unlike DeleteSheet, so stored values with
            // padding would not be returned here.
            return Repository.t_rm_vip_plusdetail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        public List<PLDetailDTO> GetDetailDTO(string sheetNo)
        {
            // The filter stays an unexecuted query, so the base GetDetailDTO receives only this
            // sheet's rows to map.
            var q = Repository.t_rm_vip_plusdetail.Where(p => p.sheet_no == sheetNo);
            return base.GetDetailDTO(q);
        }

        public override List<PLMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            var entities = Repository.t_rm_vip_plusmaster.Where(t => t.sheet_no == sheetNo).ToList();
            // Every master with this number is mapped, so no match gives an empty list and
            // duplicates all appear.
            var dtos = AutoMapperHelper.MapToList<PLMasterDTO>(entities);
            return dtos;
        }

        public override List<PLDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            return base.GetDetailDTOBySheetNo(sheetNo);
        }
        #endregion

        #region overwrite Import
        #endregion


        #region override scan
        #endregion

        #region override completePrice And ItemInfo

        /// <summary>
        /// Returns an empty list, so this sheet type adds no item conditions of its own; the three
        /// builders below do the same for select, scan and import.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> filters = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();

            return filters;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> filters = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return filters;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> filters = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();

            return filters;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> filters = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();

            return filters;
        }

        #endregion

        #region override convert2DTO
        protected override PLItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Two lookups per item resolve the class and brand names; a code with no match leaves
            // the name as an empty string rather than null.
            var clsObj = Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var brandObj = Repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);

            item.item_clsname = clsObj != null ? clsObj.item_clsname : "";
            item.item_brandname = brandObj != null ? brandObj.item_brandname : "";
            var itemDTO = AutoMapperHelper.MapTo<PLItemDTO>(item);
            return itemDTO;
        }
        /// <summary>
        /// Same name resolution as Convert2ItemDTO, but the item is mapped to a detail row DTO
        /// instead.
        /// </summary>
        protected override PLDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var clsObj = Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var brandObj = Repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            item.item_clsname = clsObj != null ? clsObj.item_clsname : "";
            item.item_brandname = brandObj != null ? brandObj.item_brandname : "";

            var itemDTO = AutoMapperHelper.MapTo<PLDetailDTO>(item);
            return itemDTO;
        }
        #endregion

        #region overwrite PrintNumber

        public void SetPrintNumber(string sheetNo)
        {
            // Expects a master with this sheet number to exist; its print count is raised by one,
            // so 2 becomes 3, and saved at once.
            var master = Repository.t_rm_vip_plusmaster.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = master.print_num + 1;
            Repository.SaveChanges();
        }
        #endregion

        #region abstract custom function

        #region override GetFooter
        #endregion

        #region overwrite DeleteSheet
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // Trimming first lets callers pass padded sheet numbers; both removals below compare
            // against the trimmed value.
            sheetNo = sheetNo.Trim();
            Repository.t_rm_vip_plusmaster.RemoveRange(Repository.t_rm_vip_plusmaster.Where(x => x.sheet_no == sheetNo));
            // Details are loaded into memory before filtering, so the stored sheet_no can be
            // trimmed in the comparison and padded values still match.
            var details = Repository.t_rm_vip_plusdetail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_rm_vip_plusdetail.RemoveRange(details);
            // Both removals are saved in a single SaveChanges call, and the result is true if at
            // least one row was deleted.
            return Repository.SaveChanges() > 0;
        }
        #endregion

        #region overwrite create

        #endregion

        #region overwrite Update
        protected override void DealUpdateReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName, string branchNo, string branchName)
        {
            // Starts from an empty operator, so an unknown oper_id leaves oper_name null instead
            // of throwing.
            var oper = new t_sys_operator();
            var psname = Repository.t_sys_operator.Where(a => a.oper_id == master.oper_id);
            if (psname.Any())
            {
                oper = psname.First();
            }
            // Copies back the fields the caller needs after saving, including the refreshed
            // time_stamp.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = oper.oper_name;
            mstDTO.print_num = master.print_num;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_rm_vip_plusmaster CreateUpdateMaster(PLMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // Reuses the stored master when the sheet exists; otherwise a fresh entity is filled
            // from the DTO.
            var exist = Repository.t_rm_vip_plusmaster.FirstOrDefault(t => t.sheet_no == dto.sheet_no);
            exist = exist == null ? new t_rm_vip_plusmaster() : exist;

            exist.plan_name = dto.plan_name;
            exist.memo = dto.memo;
            exist.start_date = dto.start_date;
            // Moves the end date to the last second of its day, so a value at 14:30 on any day
            // becomes 23:59:59 of that day and the whole final day stays covered.
            exist.end_date = dto.end_date.HasValue ? dto.end_date.Value.Date.AddDays(1).AddSeconds(-1) : dto.end_date;
            exist.branch_no = branchNo;
            // branch_flag receives the same branch number as branch_no.
            exist.branch_flag = branchNo;
            // Any edit resets the sheet to not approved, so it has to go through approval again.
            exist.approve_flag = ApproveFlag.NotApproved;
            exist.oper_id = dto.oper_id;
            exist.oper_date = DateTime.Now;
            exist.time_stamp = dto.time_stamp;
            return exist;
        }

        protected override t_rm_vip_plusdetail CreateDetail(string sheetNo, PLDetailDTO dto)
        {
            // The sheet number comes from the parameter rather than the DTO, which ties every row
            // to the master being saved.
            var det = new t_rm_vip_plusdetail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                plus_price = dto.plus_price,
                limit_month_consume = dto.limit_month_consume,
                limit_month_qty = dto.limit_month_qty,
                limit_year_consume = dto.limit_year_consume,
                limit_year_qty = dto.limit_year_qty,
                memo = dto.memo
            };

            return det;
        }
        #endregion

        #region overwrite export

        #endregion

        #region overwrite approve
        protected override t_rm_vip_plusmaster CreateApproveMaster(PLMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // Loads the master or creates one, then records the approving operator and time and
            // marks the sheet approved.
            var exist = Repository.t_rm_vip_plusmaster.FirstOrDefault(t => t.sheet_no == dto.sheet_no);
            exist = exist == null ? new t_rm_vip_plusmaster() : exist;
            exist.sheet_no = dto.sheet_no;
            exist.confirm_man = operId;
            exist.work_date = DateTime.Now;
            exist.approve_flag = ApproveFlag.Approved;
            return exist;
        }
        protected override bool AfterApprove(t_rm_vip_plusmaster master, List<t_rm_vip_plusdetail> details, string operId, string branchNo, ref string err)
        {
            var paramters = new List<SqlParameter>();
            paramters.Add(new SqlParameter("@sheet_no", SqlDbType.VarChar) { Value = master.sheet_no });
            // A flow_id of zero is passed along with the sheet number and update type.
            paramters.Add(new SqlParameter("@flow_id", DbType.Decimal) { Value = (Decimal)0 });
            // Format "d" turns the enum into its numeric text, which fills the single char
            // parameter.
            paramters.Add(new SqlParameter("@update_type", SqlDbType.Char) { Value = PlusItemUpdateType.Insert.ToString("d") });
            try
            {
                // The stored procedure runs before the base AfterApprove; if it throws, err gets a
                // message, false is returned and the base step is skipped.
                Repository.Database.ExecuteSqlCommand(" exec pr_vip_plus_iteminfo_update @sheet_no, @flow_id, @update_type ", paramters.ToArray());
            }
            catch (Exception )
            {
                err = "更新商品优惠表失败";
                return false;
            }
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion





        #region overwrite stop
        protected override t_rm_vip_plusmaster CreateStopMaster(PLMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // Stopping only stamps stop_date with the current time and sets stop_flag to "1"; the
            // approval fields stay as they were.
            var exist = Repository.t_rm_vip_plusmaster.FirstOrDefault(t => t.sheet_no == dto.sheet_no);
            exist = exist == null ? new t_rm_vip_plusmaster() : exist;
            exist.sheet_no = dto.sheet_no;
            exist.stop_date = DateTime.Now;
            exist.stop_flag = "1";
            return exist;
        }

        #endregion
        #endregion
    }
}
