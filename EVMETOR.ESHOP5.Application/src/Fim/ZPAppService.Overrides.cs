/*
 * Adds the save, approve, delete and print behaviour of a master/detail sheet stored in
 * t_fm_recpay_master and t_fm_recpay_detail by overriding hooks of BaseSheetAppService. On new and
 * update saves, the Before*Save hooks stamp each detail's coin_no with the master's pay_way and
 * rewrite the master's sheet_amt as the sum of the detail amounts. The Deal*ReturnMasterDTO hooks
 * then copy the saved values back into the DTO returned to the caller. Approval sets approve_flag
 * to "1", and GetZPDTOBySelectedSupcustNo refuses to list open t_fm_internal_flow rows while the
 * same supcust_no still has a sheet whose flag is "0".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 专配配送付款 - Application层
    /// </summary>
    public partial class ZPAppService : BaseSheetAppService<ZPMasterDTO, ZPDetailDTO, ZPOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        #region ✨ 成员 ✨

        #endregion ✨ 成员 ✨

        #region ✨ 构造 ✨

        #endregion

        /// <summary>
        /// 单据后台打印次数加一次，表示单据已经打印
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            // Looks up the master by exact sheet number, then adds one to print_num, starting from
            // 1 when it is null, so a count of 2 becomes 3, and persists the change at once.
            t_fm_recpay_master master = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = master.print_num == null ? 1 : master.print_num + 1;
            Repository.SaveChanges();
        }

        protected override ZPMasterDTO GetMasterDTO(t_fm_recpay_master master)
        {
            ZPMasterDTO sale = new ZPMasterDTO();
            return sale;
        }

        /// <summary>
        /// Only the master row is changed here; the detail DTOs and branch arguments are not read,
        /// and the result is read back through GetMaster.
        /// </summary>
        public override ZPMasterDTO ApproveSheet(ZPMasterDTO mstDTO, List<ZPDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            //获取指定单据号的主单
            var master = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
            // The approver and the approval time are recorded together with the flag value that
            // GetZPDTOBySelectedSupcustNo treats as approved.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = "1";
            Repository.SaveChanges();

            return GetMaster(master.sheet_no);
        }

        public override List<ZPDetailDTO> GetFooterDTO(List<ZPDetailDTO> details)
        {
            var footer = new List<ZPDetailDTO>();
            return footer;
        }

        /// <summary>
        /// The argument is trimmed, but masters are matched on the stored sheet_no as it is.
        /// Details are loaded in full into memory so that their stored sheet_no can be trimmed
        /// before it is compared.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            //去空格
            sheetNo = sheetNo.Trim();

            //删除指定单据号的主单
            Repository.t_fm_recpay_master.RemoveRange(Repository.t_fm_recpay_master.Where(x => x.sheet_no == sheetNo));

            //获取指定单据号的明细
            var dtls = from c in Repository.t_fm_recpay_detail.ToList()
                       where c.sheet_no.Trim() == sheetNo
                       select c;

            //删除明细
            Repository.t_fm_recpay_detail.RemoveRange(dtls);

            // SaveChanges reports how many rows were written, so a sheet number that matches
            // nothing returns false.
            return Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// 业务主单新建时，保存数据前的额外处理委托
        /// 
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            // The base handling runs first, and the total is computed after it, so the sum
            // reflects the detail list as it stands then.
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sum = (decimal?)0;

            // Each detail takes the master's payment way as its coin_no, and a null detail amount
            // counts as zero; amounts 10, null and 5.5 give a master sheet_amt of 15.5.
            foreach (var item in details)
            {
                item.coin_no = master.pay_way;
                sum = sum + (item.sheet_amt ?? 0);
            }

            master.sheet_amt = sum;
        }

        /// <summary>
        /// Fills the DTO returned after a new save with the generated sheet number, the operator,
        /// the totals and the time stamp, and maps the master's supcust_no onto sup_no.
        /// </summary>
        protected override void DealNewReturnMasterDTO(ZPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            //处理新建时返回的DTO
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;  //新建完成，需要把时间戳通知前端
            mstDTO.sheet_amt = master.sheet_amt;//合计金额
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.supcust_no;
        }

        /// <summary>
        /// 处理更新时返回的DTO
        /// </summary>
        /// <param name="mstDTO">当前将要返回DTO</param>
        /// <param name="master">数据层返回实体</param>
        /// <param name="operId">当前操作人Id</param>
        /// <param name="operName">当前操作人名称</param>
        /// <param name="branchNo">当前操作人机构</param>
        /// <param name="branchName">当前操作人机构名称</param>
        protected override void DealUpdateReturnMasterDTO(ZPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Unlike the new-save hook, this hook does not copy pay_way or sup_no back into the
            // DTO.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.sheet_amt = master.sheet_amt;//合计金额
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// The list names the master columns handed to the base update; supcust_no, print_num and
        /// approve_flag are not among them.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_master, object>>>
            {
                (e => e.branch_flag),
                (e => e.memo),
                (e => e.other1),
                (e => e.sheet_amt),
                (e => e.pay_way),
                (e => e.oper_id),
                (e => e.oper_date),
            };
        }

        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // Updated details get the master's pay_way here, and the loop below sets it again on
            // every detail in the full list.
            updatedDetails.ForEach(d => d.coin_no = master.pay_way);
            decimal? sum = (decimal?)0;
            foreach (var item in details)
            {
                item.coin_no = master.pay_way;
                // Here a null detail amount is not replaced by zero, so by C# lifted arithmetic a
                // single null makes the whole total null.
                sum = sum + item.sheet_amt;
            }
            master.sheet_amt = sum;
        }

        /// <summary>
        /// 根据选中的加盟商查询资金往来
        /// </summary>
        /// <param name="supcustNo">加盟商编号</param>
        /// <param name="branch_no">门店编号</param>
        /// <returns></returns>
        public List<ZPDetailDTO> GetZPDTOBySelectedSupcustNo(string supcustNo, string branch_no, out string msg)
        {
            msg = string.Empty;
            // A sheet with approve_flag "0" for this supcust_no blocks the query, and the message
            // names the first such sheet found.
            var sheet = Repository.t_fm_recpay_master.Where(s => s.supcust_no == supcustNo && s.approve_flag == "0")
                .Select(p => p).AsQueryable();
            if (sheet.Any())
            {
                var sheetNo = sheet.First().sheet_no.Trim();
                msg = "加盟店[" + supcustNo.Trim() + "]存在单号为[" + sheetNo.Trim() + "]的未审核单据，请先审核此单据！";
                return new List<ZPDetailDTO>();
            }
            else
            {
                //查询资金往来表
                var iwDTO = from f in Repository.t_fm_internal_flow
                            where f.supcust_no == supcustNo && (f.should_amt ?? 0) != (f.already_amt ?? 0)
                            join st in Repository.t_sys_sheet_no on f.trans_no equals st.sheet_id into sheetA
                            from stL in sheetA.DefaultIfEmpty()
                            select new ZPDetailDTO
                            {
                                // not_amt is the open balance; should 100 and already 40 give 60.
                                // The new line starts with sheet_amt 0 and discount 1.
                                voucher_no = f.voucher_no,
                                sheet_name = stL.sheet_name,
                                chr_selected = "",
                                coin_no = "",
                                other1 = f.memo ?? "",
                                other2 = "",
                                other3 = "",
                                num1 = 0,
                                num2 = 0,
                                branch_no = "",
                                should_amt = f.should_amt ?? 0,
                                already_amt = f.already_amt ?? 0,
                                not_amt = (f.should_amt ?? 0) - (f.already_amt ?? 0),
                                discount = 1,
                                sheet_amt = 0,
                                sheet_amt_native = 0,
                                acc_date = f.acc_date,
                                tax_amt = f.tax_amt ?? 0,
                                memo = f.memo,
                               review_date=f.oper_date
                            };

                return iwDTO.ToList();
            }
        }
    }
}
