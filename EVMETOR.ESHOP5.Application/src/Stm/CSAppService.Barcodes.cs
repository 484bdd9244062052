using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单：组合商品的成分、商品子码库存
    /// </summary>
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// 组合商品 itemNo 的成分商品(t_bd_item_combsplit)，作为组合拆分单的明细；pageIndex 从 1 起，两者都给时才分页
        /// </summary>
        public virtual List<CSDetailDTO> ImportVoucherOrderDetails(string itemNo, string branchNo, string operId, string curBranchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            var query = from c in Repository.t_bd_item_combsplit
                        where c.comb_item_no == itemNo
                        join i in Repository.t_bd_item_info on c.item_no equals i.item_no
                        orderby i.item_no
                        select new CSDetailDTO
                        {
                            item_no = i.item_no,
                            item_name = i.item_name,
                            item_subno = i.item_subno,
                            item_size = i.item_size,
                            unit_no = i.unit_no,
                            spec = i.purchase_spec,
                            stock_type = i.stock_type,
                            item_brand = i.item_brand,
                            item_clsno = i.item_clsno
                        };
            total = query.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                return query.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            return query.ToList();
        }

        /// <summary>
        /// 商品的子码及其在店仓的库存
        /// </summary>
        public virtual List<BarcodeStockInfoDTO> QueryItemBarcodeInfo(string itemNo, string branchNo)
        {
            return BarcodeStockInfoDTO.Query(Repository, itemNo, branchNo);
        }
    }
}
