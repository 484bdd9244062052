/*
 * Supplies the t_fm_recpay_master and t_fm_recpay_detail specifics for BaseSheetAppService. It
 * builds master entities for new, updated and approved sheets, maps detail DTOs to entities, and
 * produces a single totals row for detail grids. The constructor hands an RPValidator to the base
 * class and creates its own sheet-number and system-setting services. The branch number sent by
 * the client is stored in the master's other2 column, while branch_flag carries the caller's
 * branch. New sheets draw numbers with the RP prefix, and RPDetailDTO is the detail row type these
 * methods read.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RPAppService : BaseSheetAppService<RPMasterDTO, RPDetailDTO, RPOrderDTO,
        t_fm_recpay_master, t_fm_recpay_detail>
    {
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Each instance builds its own services here, so these fields are not shared between
        /// instances.
        /// </summary>
        public RPAppService() : base(new RPValidator())
        {
            this._sheetNoSrv = new SheetNoService();
            this._sysSetSrv = new SysSettingService();
        }
        protected override IQueryable<RPOrderDTO> GetOrderDTO(IQueryable<t_fm_recpay_master> masters)
        {
            return null;
        }
        protected override RPMasterDTO GetMasterDTO(t_fm_recpay_master master)
        {
            return new RPMasterDTO();
        }
        /// <summary>
        /// Always returns exactly one row, labelled through voucher_no. It holds the sums of
        /// should_amt, already_amt, not_amt, sheet_amt and other_amt over all details, or zeros
        /// when details is null or empty. For should_amt values 100 and 50 the footer shows 150.
        /// Decimal addition throws OverflowException if a sum passes the decimal range.
        /// </summary>
        public override List<RPDetailDTO> GetFooterDTO(List<RPDetailDTO> details)
        {
            var result = new List<RPDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sumShouldAmt = 0;
                decimal sumAlreadyAmt = 0;
                decimal sumNotAmt = 0;
                decimal sumSheetAmt = 0;
                decimal sumOtherAmt = 0;
                foreach (var detail in details)
                {
                    sumShouldAmt += detail.should_amt;
                    sumAlreadyAmt += detail.already_amt;
                    sumNotAmt += detail.not_amt;
                    sumSheetAmt += detail.sheet_amt;
                    sumOtherAmt += detail.other_amt;

                  
                }
                result.Add(new RPDetailDTO() { voucher_no = "合计", should_amt = sumShouldAmt, already_amt = sumAlreadyAmt, not_amt = sumNotAmt, sheet_amt = sumSheetAmt, other_amt = sumOtherAmt });
            }
            // Reached only when details was null or empty; the unset decimal amounts default to 0.
            if (result.Count == 0)
            {
                result.Add(new RPDetailDTO() { voucher_no = "合计" });
            }
            
            return result;
        }

        /// <summary>
        /// Only these three columns are named for the approval step, although CreateApproveMaster
        /// also fills pay_way, supcust_no and other2.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_recpay_master, object>>>(){ e => e.approve_flag , e => e.confirm_man ,e => e.work_date };
        }

        /// <summary>
        /// Returns null for a null DTO. The new master starts as NotApproved and takes its number
        /// from the RP sequence for the caller's branch. It records the client's branch_no in
        /// other2, and branch_no itself is not set.
        /// </summary>
        protected override t_fm_recpay_master CreateNewMaster(RPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_fm_recpay_master();
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("RP", branchNo);
            master.trans_no = "RP";
            master.branch_flag = branchNo;
            master.create_date = DateTime.Now;
            master.other2 = dto.branch_no;
            master.create_operid = dto.oper_id;
            master.pay_way = dto.pay_way;
            return master;
        }
        /// <summary>
        /// Echoes the sheet number, total, print count and time stamp back after an update; pay_way
        /// and sup_no are left unchanged by this method.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Rebuilds the editable master fields from the DTO. Any edit sets approve_flag back to
        /// NotApproved, and the client branch again goes to other2.
        /// </summary>
        protected override t_fm_recpay_master CreateUpdateMaster(RPMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_fm_recpay_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.other2 = dto.branch_no;
            return master;
        }
        /// <summary>
        /// Maps one detail DTO onto the given sheet number. The entity's sheet_amt_native is copied
        /// from sheet_amt, not from the DTO's own sheet_amt_native. The entity's other1 takes
        /// dto.memo rather than dto.other1.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, RPDetailDTO dto)
        {
            return new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no=dto.voucher_no,
                discount=dto.discount,             
                sheet_amt=dto.sheet_amt,
                sheet_amt_native=dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.other2,
                other3=dto.other3,
                chr_selected =dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };
        }
        /// <summary>
        /// Detail columns named for updates: both amount columns, other_amt, other1 and coin_no.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_recpay_detail, object>>>() { e => e.sheet_amt, e => e.sheet_amt_native, e => e.other_amt, e => e.other1, e => e.coin_no };
        }
        /// <summary>
        /// Approval master: confirm_man is the approving operator and work_date is the current
        /// time. Here branch_flag is the caller's branch, and the client branch goes to other2 as
        /// in the create and update paths.
        /// </summary>
        protected override t_fm_recpay_master CreateApproveMaster(RPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_fm_recpay_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = branchNo,
                pay_way = dto.pay_way,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                other2=dto.branch_no
                
            };
            return master;
        }
        /// <summary>
        /// Reports approval to the client, mirroring the fields set in CreateApproveMaster.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(RPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
    /// <summary>
    /// Detail row DTO: GetFooterDTO totals five of its amounts, and CreateDetail copies a subset
    /// into t_fm_recpay_detail. Non-nullable decimals default to 0, which is what a footer built
    /// from no rows shows.
    /// </summary>
    public class RPDetailDTO : BaseSheetDetailDTO
    {
        public string ck_chr_selected { get; set; }
        public decimal ck_sheet_amt { get; set; }
        public string voucher_no { get; set; }
        public string sheet_name { get; set; }
        public string chr_selected { get; set; }
        public decimal other_amt { get; set; }
        public string coin_no { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public string branch_no { get; set; }
        public decimal should_amt { get; set; }
        public decimal already_amt { get; set; }
        public decimal not_amt { get; set; }
        public decimal discount { get; set; }
        public decimal sheet_amt { get; set; }
        /// <summary>
        /// Nullable, and not read by CreateDetail, which fills the entity's native amount from
        /// sheet_amt.
        /// </summary>
        public decimal? sheet_amt_native { get; set; }
        public DateTime? acc_date { get; set; }
        public decimal tax_amt { get; set; }
        public string memo { get; set; }
        public string charge_no { get; set; }
        public string charge_name { get; set; }
        public decimal? sub_amt { get; set; }
        public string remark { get; set; }
        public DateTime? review_date { get; set; }
    }
}
