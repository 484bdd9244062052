using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调拨可引用的源单：已审核、未完成的调拨单(DY，t_pm_sheet_master)与调拨申请单(AP，t_im_sheet_master)
    /// </summary>
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 调拨单(DY)：订货门店为 d_branch_no；单号包含 query
        /// </summary>
        protected IQueryable<MDVoucherNoDTO> imVoucherNoPQueryable(string query)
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
                   select new MDVoucherNoDTO
                   {
                       sheet_no = m.sheet_no, order_status = m.order_status, branch_no = m.branch_no, branch_name = b.branch_name,
                       d_branch_no = m.d_branch_no, d_branch_name = d.branch_name, branch_no_01 = m.d_branch_no, branch_name_01 = d.branch_name,
                       supply_no = m.supcust_no, supply_name = s.sup_name
                   };
        }

        /// <summary>
        /// 调拨申请单(AP)：订货门店为 branch_no；单号包含 query
        /// </summary>
        protected IQueryable<MDVoucherNoDTO> imVoucherNoIQueryable(string query)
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
                   select new MDVoucherNoDTO
                   {
                       sheet_no = m.sheet_no, order_status = m.order_status, branch_no = m.branch_no, branch_name = b.branch_name,
                       d_branch_no = m.d_branch_no, d_branch_name = d.branch_name, branch_no_01 = m.branch_no, branch_name_01 = b.branch_name,
                       supply_no = m.supcust_no, supply_name = s.sup_name
                   };
        }

        /// <summary>
        /// 实体的浅复制
        /// </summary>
        private static T CloneToNew<T>(T entity)
        {
            return SIConverter.Clone(entity);
        }
    }
}
