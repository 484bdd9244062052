/*
 * Builds a credit summary for a branch. Only when the branch's trade_type is "8" does it read the
 * credit limit, the approved charge total and several unsettled amounts from the internal flow
 * records, then derive the remaining credit; any other branch gets all zeros. Each figure comes
 * from its own Repository query, and the latest oper_date of the given sheet's flows limits the
 * search for the earlier open voucher.
 */
using System;
using System.Linq;
using System.Data.Entity;

using Newtonsoft.Json;

using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Wsm;

namespace EVMETOR.ESHOP5.Application.DCM
{
    //DCM配货单
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        public FmRecpayFlowAndCreditDTO GetFmRecpayFlowAndCreditDTO(string branch_no, string sheetNo)
        {
            var returnDto = new FmRecpayFlowAndCreditDTO();

            //获取当前门店
            var branch = Repository.t_bd_branch_info.Where(f2 => f2.branch_no == branch_no).Select(f2 => new { acc = f2.pi_limited ?? 0, trade_type = f2.trade_type });

            returnDto.isJMDShop = false;
            // Exactly one matching branch row is required, so a missing or duplicated branch_no
            // leaves isJMDShop false and every amount zero.
            if (branch.Count() == 1)
            {
                returnDto.isJMDShop = branch.FirstOrDefault().trade_type == "8";
            }

            //门店类型为8时计算信用额度
            if (returnDto.isJMDShop)
            {
                //信用额度
                returnDto.credit_amt = branch.Count() > 0 ? branch.Sum(c => c.acc) : 0;

                //已审核的费用单
                var charges = Repository.t_fm_charge_master.Where(f2 => f2.supcust_no == branch_no && f2.approve_flag == "1").Select(f2 => new { acc = f2.sheet_amt ?? 0 });
                // Sums sheet_amt over approved charges for this branch, counting a null amount as
                // 0.
                returnDto.pri_amt = charges.Count() > 0 ? charges.Sum(c => c.acc) : 0;

                // Cutoff for the earlier-voucher search. It stays at the current time when no
                // sheet is given.
                DateTime? operdate = DateTime.Now;
                if (string.IsNullOrEmpty(sheetNo))
                {
                    returnDto.already_amt = 0;
                    returnDto.should_amt = 0;
                }
                else
                {
                    //当前单据的往来流水
                    var flows = Repository.t_fm_internal_flow.Where(f1 => f1.voucher_no == sheetNo).Select(f1 => new { should_amt = f1.should_amt, already_amt = f1.already_amt, acc = f1.should_amt - f1.already_amt, operdate = f1.oper_date });
                    if (flows.Count() == 0)
                    {
                        returnDto.already_amt = 0;
                        returnDto.should_amt = 0;
                    }
                    else
                    {
                        returnDto.already_amt = flows.Count() > 0 ? flows.Sum(c => c.already_amt) : 0;
                        // should_amt receives the outstanding part, should minus already, not the
                        // gross amount. Flows of 100 owed and 30 paid give already_amt 30 and
                        // should_amt 70.
                        returnDto.should_amt = flows.Count() > 0 ? flows.Sum(c => c.acc) : 0;
                    }
                    // The cutoff becomes the sheet's latest flow date, so only flows dated before
                    // it can count as the previous open voucher.
                    operdate = flows.Count() > 0 ? flows.Max(c => c.operdate) : DateTime.Now;
                }

                //上一笔未结清单据
                var lastSheetNo = Repository.t_fm_internal_flow.Where(ll => ll.supcust_no == branch_no && ll.oper_date < operdate && ll.should_amt > ll.already_amt)
                    .OrderByDescending(ll => ll.voucher_no)
                    .Select(ll => new { acc = ll.should_amt - ll.already_amt, voucher_no = ll.voucher_no })
                    .Max(c => c.voucher_no);

                // lastSheetNo is the highest voucher_no among this branch's open flows before the
                // cutoff. All flows with that voucher_no are then summed.
                var lastFlows = Repository.t_fm_internal_flow.Where(ll => ll.voucher_no == lastSheetNo).Select(ll => new { acc = ll.should_amt - ll.already_amt });
                returnDto.last_amt = lastFlows.Count() > 0 ? lastFlows.Sum(c => c.acc) : 0;

                //门店全部未结金额
                var totalFlows = Repository.t_fm_internal_flow.Where(ll => ll.supcust_no == branch_no).Select(ll => new { acc = ll.should_amt - ll.already_amt });
                // Covers every flow for the branch with no date limit, including settled ones,
                // which add 0.
                returnDto.total_amt = totalFlows.Count() > 0 ? totalFlows.Sum(c => c.acc) : 0;

                // A limit of 5000 with 1200 unsettled leaves 3800. The result goes negative once
                // the unsettled total exceeds the limit.
                returnDto.credit_use_amt = returnDto.credit_amt - returnDto.total_amt;
                return returnDto;
            }

            // Any branch that is not type "8" reaches this point.
            returnDto.already_amt = 0;
            returnDto.credit_amt = 0;
            returnDto.credit_use_amt = 0;
            returnDto.last_amt = 0;
            returnDto.pri_amt = 0;
            returnDto.should_amt = 0;
            returnDto.total_amt = 0;
            return returnDto;
        }

    }

}
