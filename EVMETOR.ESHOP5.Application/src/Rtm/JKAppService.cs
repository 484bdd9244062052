/*
 * Application service for JK pay-in sheets, built on the BaseSheetAppService template and using
 * the JKMasterDTO, JKDetailDTO and JKOrderDTO types with the t_rm_payin_master and
 * t_rm_payin_detail entities. The base class calls its overrides to build entities: a new master
 * gets a fresh sheet number and zeroed totals, an update resets approval, and an approval stamps
 * the confirmer and time. After approval, the approver's details are copied back into the DTO.
 * GetFooterDTO builds the single totals row for the detail grid. GetDPDTOBySelectedSupcustNo
 * delegates to DPAppService and turns open supplier entries into detail lines. The limit and alert
 * properties read the current sale settings on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.WebApi.Rtm;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class JKAppService : BaseSheetAppService<JKMasterDTO, JKDetailDTO, JKOrderDTO, t_rm_payin_master, t_rm_payin_detail>
    {
        //单据编号服务
        ISheetNoService _sheetNoSrv;
         /// <summary>
         /// Backs the five limit and alert properties at the end of the class.
         /// </summary>
         ISaleSettingService _saleSet;
        /// <summary>
        /// Passes a JKValidator to the base class and creates both services directly, so each
        /// instance has its own copies.
        /// </summary>
        public JKAppService()
            : base(new JKValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _saleSet = new SaleSettingService();
        }

        #region 审核相关

        /// <summary>
        /// Names approve_flag, confirm_man and work_date, the three approval fields that
        /// CreateApproveMaster fills.
        /// </summary>
        protected override List<Expression<Func<t_rm_payin_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_rm_payin_master, object>>>
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        #endregion

        #region DTO转换

        /// <summary>
        /// 构建footer的dto
        /// </summary>
        public override List<JKDetailDTO> GetFooterDTO(List<JKDetailDTO> details)
        {
            // Always returns exactly one row. For example, detail par_values of 100, null and 50.5
            // produce a footer with par_value 150.5, with null counted as 0.
            List<JKDetailDTO> ret = new List<JKDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal sumParValue = 0;
                foreach (JKDetailDTO detailDto in details)
                {
                    sumParValue += detailDto.par_value??0;
                }

                JKDetailDTO newFooter = new JKDetailDTO();
                newFooter.cashier_id = "合计";
                newFooter.par_value = sumParValue;
                ret.Add(newFooter);
            }

            // Reached only when details is null or empty; the footer then carries the label with
            // par_value left null.
            if (ret.Count == 0)
            {
                JKDetailDTO newFooter = new JKDetailDTO();
                newFooter.cashier_id = "合计";
                ret.Add(newFooter);
            }

            return ret;
        }

        /// <summary>
        /// A null dto yields null. branch_flag and create_branch come from the operator's branchNo,
        /// while branch_no comes from the dto. oper_id comes from the operId parameter, but
        /// create_operid comes from dto.oper_id.
        /// </summary>
        protected override t_rm_payin_master CreateNewMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }
            t_rm_payin_master master = new t_rm_payin_master();
            master.memo = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            // A sheet number is requested with prefix "JK" for the operator's branch on each new
            // master.
            master.sheet_no = this._sheetNoSrv.GetSheetNo("JK", branchNo);
            master.trans_no = "JK";
            master.branch_flag = branchNo;
            master.com_flag = "0";

            // Quantity, amount and every payment-type total start at zero, regardless of the dto
            // values.
            master.num1 = 0;
            master.num2 = 0;
            master.sheet_amt = 0;
            master.create_date = DateTime.Now;
            master.create_operid = dto.oper_id;
            master.create_branch = branchNo;
            master.branch_no = dto.branch_no; 
            master.selldate = dto.selldate;
            master.payin_date = dto.payin_date;
            master.cheque = 0;
            master.ccard = 0;
            master.fcard = 0;
            master.gcert = 0;
            master.oncd = 0;
            master.opay = 0;
            return master;

        }

        /// <summary>
        /// Unlike CreateNewMaster, oper_id and oper_date are taken from the dto, not from operId or
        /// the current time. The totals are not set on this entity.
        /// </summary>
        protected override t_rm_payin_master CreateUpdateMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            t_rm_payin_master master = new t_rm_payin_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.selldate = dto.selldate;
            master.payin_date = dto.payin_date;
            master.time_stamp = dto.time_stamp;
            // Saving an edit always returns the sheet to the not-approved state.
            master.approve_flag = ApproveFlag.NotApproved;
            return master;

        }

     

        /// <summary>
        /// branch_flag is taken from the dto here, whereas create and update use the operator's
        /// branchNo.
        /// </summary>
        protected override t_rm_payin_master CreateApproveMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }
            t_rm_payin_master master = new t_rm_payin_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.selldate = dto.selldate;
            master.approve_flag = ApproveFlag.Approved;

            return master;

        }

        /// <summary>
        /// work_date and time_stamp come from the approved entity, while the confirmer id and name
        /// come from the approving operator.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName,
            string branchNo, string branchName)
        {
           
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

      

        /// <summary>
        /// 获取进货对应DP：供应商对账单（DP）的查找带出的未结清往来流水，各作一行交款明细
        /// （付款方式取流水的币别，面额为未结金额，汇率与张数为 1）；有未审核对账单时只返回其提示
        /// </summary>
        /// <returns></returns>
        public List<JKDetailDTO> GetDPDTOBySelectedSupcustNo(string supcustNo ,string branch_no,out string msg)
        {
            msg = string.Empty;
            // The three null arguments are passed through as unused filters; msg is passed by ref,
            // so DPAppService may replace the empty value set above.
            var lines = new EVMETOR.ESHOP5.Application.Fim.DPAppService().GetDPDTOBySelectedSupcustNo(supcustNo, branch_no, null, null, null, ref msg);
            // Each open entry becomes one line: pay_way is its coin_no, par_value is its unsettled
            // not_amt, and rate and amount are fixed at 1.
            return lines.Select(l => new JKDetailDTO { pay_way = l.coin_no, par_value = l.not_amt, rate = 1, amount = 1, memo = l.memo }).ToList();
        }

        /// <summary>
        /// 交款上限提醒
        /// </summary>
        public int JKUpAlert
        {
            // Each read calls _saleSet again with no caching here, and the four properties below
            // behave the same way.
            get
            {
                return _saleSet.JKUpAlert();
            }
        }
        /// <summary>
        /// 交款下线提醒
        /// </summary>
        public int JKDownAlert
        {
            get
            {
                return _saleSet.JKDownAlert();
            }
        }
        /// <summary>
        /// 交款下限
        /// </summary>
        public int JKDownAmt
        {
            get
            {
                return _saleSet.JKDownAmt();
            }
        }
        /// <summary>
        /// 交款上限
        /// </summary>
        public int JKUpAmt
        {
            get
            {
                return _saleSet.JKUpAmt();
            }
        }
        /// <summary>
        /// 交款分数
        /// </summary>
        public int JKAmtFs
        {
            get
            {
                return _saleSet.JKAmtFs();
            }
        }


    }
}
