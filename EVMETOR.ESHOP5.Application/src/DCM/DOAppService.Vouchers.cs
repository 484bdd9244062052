using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.SendBack.Contract;
using EVMETOR.ESHOP5.Domain.SendBack.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直调出库可引用的源单(调拨单 DY、调拨申请单 AP)、单据流向、单据的主表与明细
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        private ISheetLinkInfoService _sheetLinkInfoSrv = new SheetLinkInfoService();

        /// <summary>
        /// 已审核、未完成的调拨单(DY，t_pm_sheet_master)：订货门店为 d_branch_no；单号包含 query
        /// </summary>
        protected IQueryable<DOVoucherNoDTO> imVoucherNoPQueryable(string query)
        {
            string q = (query ?? string.Empty).Trim();
            return from m in Repository.t_pm_sheet_master
                   where m.trans_no == "DY" && m.sheet_no.Contains(q) && m.approve_flag == "1"
                       && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null)
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                   from b in bs.DefaultIfEmpty()
                   join d in Repository.t_bd_branch_info on m.d_branch_no equals d.branch_no into ds
                   from d in ds.DefaultIfEmpty()
                   join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into ss
                   from s in ss.DefaultIfEmpty()
                   select new DOVoucherNoDTO
                   {
                       sheet_no = m.sheet_no, order_status = m.order_status, branch_no = m.branch_no, branch_name = b.branch_name,
                       oper_date = m.oper_date, work_date = m.work_date, d_branch_no = m.d_branch_no, d_branch_name = d.branch_name,
                       branch_no_01 = m.d_branch_no, branch_name_01 = d.branch_name, supply_no = m.supcust_no, supply_name = s.sup_name, memo = m.memo
                   };
        }

        /// <summary>
        /// 已审核、未完成的调拨申请单(AP，t_im_sheet_master)：订货门店为 branch_no；单号包含 query
        /// </summary>
        protected IQueryable<DOVoucherNoDTO> imVoucherNoIQueryable(string query)
        {
            string q = (query ?? string.Empty).Trim();
            return from m in Repository.t_im_sheet_master
                   where m.trans_no == "AP" && m.sheet_no.Contains(q) && m.approve_flag == "1"
                       && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null)
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                   from b in bs.DefaultIfEmpty()
                   join d in Repository.t_bd_branch_info on m.d_branch_no equals d.branch_no into ds
                   from d in ds.DefaultIfEmpty()
                   join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into ss
                   from s in ss.DefaultIfEmpty()
                   select new DOVoucherNoDTO
                   {
                       sheet_no = m.sheet_no, order_status = m.order_status, branch_no = m.branch_no, branch_name = b.branch_name,
                       oper_date = m.oper_date, work_date = m.work_date, d_branch_no = m.d_branch_no, d_branch_name = d.branch_name,
                       branch_no_01 = m.branch_no, branch_name_01 = b.branch_name, supply_no = m.supcust_no, supply_name = s.sup_name, memo = m.memo
                   };
        }

        /// <summary>
        /// 单据的主表与明细(明细按门店 branchNo 查看)；不存在的单据主表为 null、明细为空
        /// </summary>
        public DOSheetViewModel GetMasterAndDetailsViewModel(string sheetNo, string operId, string branchNo)
        {
            int total;
            return new DOSheetViewModel { master = GetMaster(sheetNo), details = GetDetails(sheetNo, branchNo, null, null, out total) };
        }
    }

    /// <summary>
    /// 单据的主表与明细
    /// </summary>
    public class DOSheetViewModel
    {
        public DOMasterDTO master { get; set; }
        public List<DODetailDTO> details { get; set; }

        /// <summary>
        /// 转为 JSON 文本；indented 为 true 时分行缩进
        /// </summary>
        public string ToJSON(bool indented)
        {
            return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None);
        }
    }
}
