using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
    {
        /// <summary>
        /// 审核后：记录各商品最近一次的进货单据（由需要记录的单据实现）
        /// </summary>
        protected override bool AfterApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            if (!base.AfterApprove(master, details, operId, branchNo, ref err)) return false;
            SaveLastReocrd(master, details);
            return true;
        }

        /// <summary>
        /// 记录商品最近一次进货单据；默认不记录
        /// </summary>
        protected virtual void SaveLastReocrd(TMaster master, List<TDetail> details)
        {
        }

        /// <summary>
        /// 保存前：参数 check_over_order_in 开启时，明细各子码的数量不得超过所引用订单的子码数量
        /// </summary>
        public override TMasterDTO SaveSheet(TMasterDTO masterDTO, List<TDetailDTO> detailDTOs, List<TDetailDTO> insertedDetails, List<TDetailDTO> deletedDetails,
            List<TDetailDTO> updatedDetails, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (masterDTO != null && _sysSrv.IsCheckOverOrderIn() && !CheckOverOrderIn(masterDTO, (detailDTOs ?? new List<TDetailDTO>())
                .Select(d => new t_im_sheet_barcode_qty { sheet_no = masterDTO.sheet_no, item_no = d.item_no, item_barcode = d.item_barcode, qty = d.real_qty }).ToList(), ref err))
            {
                return null;
            }
            return base.SaveSheet(masterDTO, detailDTOs, insertedDetails, deletedDetails, updatedDetails, operId, operName, branchNo, branchName, ref err, focus);
        }

        /// <summary>
        /// 收货数量不超过订单数量的检查（由收货单实现）；默认通过
        /// </summary>
        protected virtual bool CheckOverOrderIn(TMasterDTO mstDTO, List<t_im_sheet_barcode_qty> barcodeDetails, ref string err)
        {
            return true;
        }
    }
}
