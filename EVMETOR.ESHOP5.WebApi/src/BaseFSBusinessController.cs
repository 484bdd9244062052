using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 服装（颜色尺码）业务单据控制器基类：明细按条码（颜色、尺码）保存，按表格模式合并显示
    /// </summary>
    public abstract class BaseFSBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        protected BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> FSBusAS
        {
            get
            {
                return (BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>)BaseAS;
            }
        }

        public BaseFSBusinessController(BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> busAS)
            : base(busAS)
        {
        }

        /// <summary>
        /// 获取每种条码数量
        /// </summary>
        public override List<object> GetDetailOfBarodesQty(List<TDetailDTO> detDTOs, string isVoucher = "0")
        {
            return FSBusAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        /// <summary>
        /// 按表格模式（前台传入的名称）转换明细
        /// </summary>
        protected virtual List<TDetailDTO> CovertDetailDTOsForGridPattern(List<TDetailDTO> details, string gridPattern, bool isVoucher = false)
        {
            GridPattern pattern;
            if (!Enum.TryParse<GridPattern>(gridPattern, out pattern))
            {
                throw new ArgumentException("gridPattern类型无效！");
            }
            return CovertDetailDTOsForGridPattern(details, pattern, isVoucher);
        }

        /// <summary>
        /// 按表格模式转换明细：标准模式一行一个商品，横向模式一行一个商品颜色，其余模式一行一个条码
        /// </summary>
        protected virtual List<TDetailDTO> CovertDetailDTOsForGridPattern(List<TDetailDTO> details, GridPattern pattern, bool isVoucher = false)
        {
            if (details == null || details.Count == 0)
            {
                return new List<TDetailDTO>();
            }
            switch (pattern)
            {
                case GridPattern.Standard:
                case GridPattern.StandardPattern:
                case GridPattern.standard:
                case GridPattern.标准模式:
                    return MergeDetails(details.GroupBy(d => d.item_no).Select(g => g.ToList()), true);
                case GridPattern.Horizontal:
                case GridPattern.HorizontalPattern:
                case GridPattern.Horizontally:
                case GridPattern.横向模式:
                    return MergeDetails(details.GroupBy(d => new { d.item_no, d.color_id }).Select(g => g.ToList()), false);
                default:
                    return details;
            }
        }

        /// <summary>
        /// 每组合并为一行：数量相加，金额按合并后的数量重算
        /// </summary>
        private List<TDetailDTO> MergeDetails(IEnumerable<List<TDetailDTO>> groups, bool clearColor)
        {
            var retList = new List<TDetailDTO>();
            foreach (List<TDetailDTO> group in groups)
            {
                TDetailDTO det = SIConverter.Clone(group[0]);
                det.real_qty = group.Sum(d => d.real_qty ?? 0);
                det.item_barcode = string.Empty;
                det.size_id = string.Empty;
                det.size_name = string.Empty;
                if (clearColor)
                {
                    det.color_id = string.Empty;
                    det.color_name = string.Empty;
                }
                ResumDetailDTO(ref det);
                retList.Add(det);
            }
            return retList;
        }

        /// <summary>
        /// 重新构建导出数据（默认不变）
        /// </summary>
        public virtual DataTable RebuildTable(DataTable table)
        {
            return table;
        }

        /// <summary>
        /// 合并数量后重算明细的箱数、金额和税额
        /// </summary>
        protected virtual void ResumDetailDTO(ref TDetailDTO item)
        {
            decimal realQty = item.real_qty ?? 0;
            decimal spec = item.spec ?? 0;
            item.large_qty = spec > 0 ? realQty / spec : item.large_qty;
            item.sub_amt = (item.price ?? 0) * realQty;
            item.tax_amt = (item.sub_amt ?? 0) * (item.tax ?? 0) / (1 + (item.tax ?? 0));
        }
    }
}
