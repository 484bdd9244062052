/*
 * Builds the database entities for "ZP" sheets from the DTOs defined alongside, by overriding
 * hooks of BaseSheetAppService, which is given a ZPValidator at construction. CreateNewMaster,
 * CreateUpdateMaster and CreateApproveMaster each build a fresh t_fm_recpay_master holding only
 * the fields that step sets. CreateDetail maps each line to a t_fm_recpay_detail, and
 * GetDetailUpdateProperties limits which line columns an update writes. After approval,
 * DealApproveReturnMasterDTO copies the approval results from the entity back onto the master DTO.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;


namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 付款对象
    /// </summary>
    /// 
    public partial class ZPAppService : BaseSheetAppService<ZPMasterDTO, ZPDetailDTO, ZPOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {

        /// <summary>
        /// Sheet-number source created in the constructor; only CreateNewMaster reads it.
        /// </summary>
        private ISheetNoService _sheetNoSrv = null;

        public ZPAppService() :
            base(new ZPValidator())
        {

            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// A null dto yields null instead of throwing. The operator passed in fills oper_id, while
        /// create_operid comes from dto.oper_id, so the two can differ. The branch is stored in
        /// both branch_flag and other2, and a new sheet number is requested from the sheet-number
        /// service for "ZP" and this branch.
        /// </summary>
        protected override t_fm_recpay_master CreateNewMaster(ZPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_recpay_master mst = new t_fm_recpay_master();
            mst.memo = dto.memo;
            mst.supcust_no = dto.sup_no;
            mst.is_internal = "0";
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.oper_date = System.DateTime.Now;
            mst.oper_id = operId;
            mst.com_flag = "0";
            mst.time_stamp = dto.time_stamp;
            mst.sheet_no = _sheetNoSrv.GetSheetNo("ZP", branchNo);
            mst.trans_no = "ZP";
            mst.branch_flag = branchNo;
            mst.create_date = DateTime.Now;
            mst.other2 = branchNo;
            mst.create_operid = dto.oper_id;
            mst.pay_way = dto.pay_way;
            return mst;
        }

        /// <summary>
        /// Unlike CreateNewMaster there is no null check here, so a null dto throws. Only the
        /// listed fields are set on a new entity, with sheet_no identifying the existing sheet.
        /// oper_id and oper_date come from the dto rather than the operId parameter, and
        /// approve_flag is set back to NotApproved on every edit.
        /// </summary>
        protected override t_fm_recpay_master CreateUpdateMaster(ZPMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_master mst = new t_fm_recpay_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_flag = branchNo;
            mst.memo = dto.memo;
            mst.supcust_no = dto.sup_no;
            mst.pay_way = dto.pay_way;
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.time_stamp = dto.time_stamp;

            mst.approve_flag = ApproveFlag.NotApproved;

            return mst;
        }
        /// <summary>
        /// sheet_amt_native is filled from dto.sheet_amt, not dto.sheet_amt_native, so both amounts
        /// start equal; for example sheet_amt 120.50 gives 120.50 in both columns. The line memo
        /// goes into other1, dto.other1 is not read, and coin_no is not set here.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, ZPDetailDTO dto)
        {
            t_fm_recpay_detail recpayDetail = new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2=dto.other2,
                other3=dto.other3,
                chr_selected=dto.chr_selected,
                other_amt=dto.other_amt,
                num1=dto.num1,
                num2=dto.num2
            };

            return recpayDetail;
        }
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            // On update, existing lines have only these columns written; edits to any other
            // line field are not saved through this list.
            return new List<System.Linq.Expressions.Expression<Func<t_fm_recpay_detail, object>>>
            {
                (e => e.sheet_amt),
                (e => e.sheet_amt_native),
                 (e => e.other1),
                (e => e.coin_no)
            };
        }

        /// <summary>
        /// Returns null for a null dto. branch_flag is taken from the dto rather than the branchNo
        /// parameter, the approving operator is recorded as confirm_man, and work_date is stamped
        /// with the current time.
        /// </summary>
        protected override t_fm_recpay_master CreateApproveMaster(ZPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_recpay_master master = new t_fm_recpay_master();

            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;

            master.confirm_man = operId;
            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// Reflects the approval back to the caller. work_date and time_stamp are read from the
        /// master entity, so whatever values it holds at this point are what the DTO returns, and
        /// isApproved is set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(ZPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }

    /// <summary>
    /// Detail line DTO; CreateDetail reads only flow_id, row_id, voucher_no, discount, sheet_amt,
    /// memo, other2, other3, chr_selected, other_amt, num1 and num2 from it.
    /// </summary>
    public class ZPDetailDTO : BaseSheetDetailDTO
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
    /// <summary>
    /// Master DTO; sup_no is stored as supcust_no on the entity, and isApproved is set to true by
    /// DealApproveReturnMasterDTO after approval.
    /// </summary>
    public class ZPMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved { get; set; }

        public string approve_flag { get; set; }

        public int? inout_flag { get; set; }
        public string sup_no { get; set; }


        public string sup_name { get; set; }


        public string branch_no { get; set; }

        public string branch_name { get; set; }
        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 确认人姓名
        /// </summary>
        public string confirm_manName { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        public string pay_way { get; set; }

        public string pay_name { get; set; }

        public string audit_status { get; set; }
    }
    /// <summary>
    /// Third type argument of BaseSheetAppService; none of the overrides here read or write it.
    /// </summary>
    public class ZPOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
    }

}
