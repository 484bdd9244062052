/*
 * Sheet service for the t_rm_tend_vip_conver master and detail tables, built on
 * BaseSheetAppService with a CFValidator. It overrides hooks that shape DTOs. One builds the grid
 * footer total, and the others fill the master DTO returned after a new sheet is saved and after
 * approval. It also wraps amount encryption and keeps a private list of t_rm_vip_info property
 * selectors.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CFAppService : BaseSheetAppService<CFMasterDTO, CFDetailDTO, CFOrderDTO,
        t_rm_tend_vip_conver_master, t_rm_tend_vip_conver_detail>
    {
        /// <summary>
        /// The base class receives a new CFValidator for each service instance.
        /// </summary>
        public CFAppService() : base(new CFValidator()) { }

        #region implement base methods
        /// <summary>
        /// 将金额加密成字符串
        /// </summary>
        /// <param name="amt"></param>
        /// <returns></returns>
        public string GetAmtEn(string amt)
        {
            // Delegates directly to AmtDeEncrypt.Encrypt and passes the amount string through
            // unchanged.
            return AmtDeEncrypt.Encrypt(amt);
        }
        protected override CFMasterDTO GetMasterDTO(t_rm_tend_vip_conver_master master)
        {
            // Returns a new CFMasterDTO with no values copied from master, so callers get default
            // property values.
            CFMasterDTO mstDTO = new CFMasterDTO();
            return mstDTO;
        }

        /// <summary>
        /// Always returns exactly one footer row, with item_no set to the total label. With
        /// non-empty details, num1 is the sum of every row's num1, counting null as 0. For example,
        /// rows with 2, null and 3.5 give 5.5. With null or empty details, the footer's num1 stays
        /// null.
        /// </summary>
        public override List<CFDetailDTO> GetFooterDTO(List<CFDetailDTO> details) {
            List<CFDetailDTO> detailFooters = new List<CFDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sumNum1 = 0;
                foreach (CFDetailDTO detailDTO in details)
                {
                    sumNum1 += detailDTO.num1 ?? 0;
                }
                CFDetailDTO detailFooter = new CFDetailDTO();
                detailFooter.item_no = "合计";
                detailFooter.num1 = sumNum1;
                detailFooters.Add(detailFooter);
            }
            // This runs only when details was null or empty, so the grid still gets a total row.
            if (detailFooters.Count == 0) {
                CFDetailDTO detailFooter = new CFDetailDTO();
                detailFooter.item_no = "合计";
                detailFooters.Add(detailFooter);
            }
            return detailFooters;
        }

        /// <summary>
        /// oper_name comes from the operName argument, not from master. The other values are copied
        /// from the saved master, including time_stamp, which the client needs for its next update.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CFMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// The approver is taken from operId and operName, and isApproved is set to true. work_date
        /// and time_stamp are refreshed from the approved master record.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(CFMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion
        /// <summary>
        /// Builds a new list on each call containing five selectors on t_rm_vip_info: modify_oper,
        /// modify_date, residual_amt, consum_count and consum_amt.
        /// </summary>
        private List<Expression<Func<t_rm_vip_info, object>>> getVipUpdateProperties()
        {
            return new List<Expression<Func<t_rm_vip_info, object>>>()
            {
                e => e.modify_oper,
                e => e.modify_date,
                e => e.residual_amt,
                e => e.consum_count,
                e => e.consum_amt
            };
        }
    }
}
