using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 配送单的门店信息：是否加盟店、打印抬头
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 门店是否为加盟店(门店类型 8)
        /// </summary>
        public bool isJMD(string branchNo)
        {
            return Repository.t_bd_branch_info.Any(b => b.branch_no == branchNo && b.trade_type == "8");
        }

        /// <summary>
        /// 打印抬头：门店(分公司)的名称、地址、电话，原单号与业务员
        /// </summary>
        public object GetPrintInfo(string branchNo, string voucherNo, string orderMan)
        {
            t_bd_branch_info branch = Repository.t_bd_branch_info.FirstOrDefault(b => b.branch_no == branchNo);
            t_sys_operator oper = string.IsNullOrEmpty(orderMan) ? null : Repository.t_sys_operator.FirstOrDefault(o => o.oper_id == orderMan);
            return new
            {
                success = branch != null,
                message = branch == null ? string.Format("门店{0}不存在", branchNo) : string.Empty,
                branch_no = branchNo,
                branch_name = branch == null ? string.Empty : branch.branch_name,
                address = branch == null ? string.Empty : branch.address,
                tel = branch == null ? string.Empty : branch.branch_tel,
                voucher_no = voucherNo,
                order_man = orderMan,
                order_man_name = oper == null ? string.Empty : oper.oper_name
            };
        }
    }
}
