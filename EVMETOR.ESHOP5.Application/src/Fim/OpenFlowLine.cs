using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 往来单位未结清的往来流水（t_fm_recpay_flow 应收/应付未收付完的单据），
    /// 收付款、对账、核销单选中往来单位后由此带出明细（属性与各单据明细 DTO 同名）
    /// </summary>
    internal class OpenFlowLine
    {
        public string voucher_no { get; set; }
        public string sheet_name { get; set; }
        public string branch_no { get; set; }
        public string chr_selected { get; set; }
        public string coin_no { get; set; }
        public string memo { get; set; }
        public decimal should_amt { get; set; }
        public decimal already_amt { get; set; }
        public decimal not_amt { get; set; }
        public decimal discount { get; set; }
        public decimal tax_amt { get; set; }
        public DateTime? review_date { get; set; }

        /// <summary>
        /// 往来单位 supcustNo 在机构 branchNo（为空或 "ALL" 所有分店时不限）下、制单日期在 begin..end（为空时不限）内未结清的流水，
        /// 按日期排序，转为明细 DTO：未结金额 = 应结 - 已结，折扣 1
        /// </summary>
        public static List<T> Lines<T>(EvmetorRepository rep, string supcustNo, string branchNo, DateTime? begin, DateTime? end) where T : new()
        {
            string branch = (branchNo ?? string.Empty).Trim();
            var lines = (from f in rep.t_fm_recpay_flow
                         where f.supcust_no == supcustNo
                             && (f.should_amt ?? 0) != (f.already_amt ?? 0) + (f.already_amt2 ?? 0)
                             && (branch == "" || branch == "ALL" || f.branch_no.StartsWith(branch))
                             && (begin == null || f.oper_date >= begin)
                             && (end == null || f.oper_date <= end)
                         from s in rep.t_sys_sheet_no.Where(e => e.sheet_id == f.trans_no).DefaultIfEmpty()
                         orderby f.oper_date
                         select new OpenFlowLine
                         {
                             voucher_no = f.voucher_no,
                             sheet_name = s.sheet_name,
                             branch_no = f.branch_no,
                             chr_selected = "",
                             coin_no = f.coin_no ?? "",
                             memo = f.memo,
                             should_amt = f.should_amt ?? 0,
                             already_amt = (f.already_amt ?? 0) + (f.already_amt2 ?? 0),
                             discount = 1,
                             tax_amt = f.tax_amt ?? 0,
                             review_date = f.oper_date
                         }).ToList();
            lines.ForEach(l => l.not_amt = l.should_amt - l.already_amt);
            return AutoMapperHelper.MapToList<T>(lines);
        }

        /// <summary>往来单位有未审核单据时的提示（否则为空）</summary>
        public static string UnapprovedSheetMessage(string supcustNo, string sheetNo)
        {
            return sheetNo == null ? string.Empty
                : "往来单位[" + supcustNo.Trim() + "]存在单号为[" + sheetNo.Trim() + "]的未审核单据，请先审核此单据！";
        }
    }
}
