using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单的子码查询：商品的子码、单据的子码明细、子码库存
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 商品的全部子码(颜色、尺码)，按颜色、尺码排序号排列，数量为 0
        /// </summary>
        public virtual List<BarcodeDTO> QueryItemBarcodes(string itemNo)
        {
            return (from b in Repository.t_bd_item_barcode
                    where b.item_no == itemNo
                    join c in Repository.t_bd_color_code on b.color_id equals c.color_id into cs
                    from c in cs.DefaultIfEmpty()
                    join s in Repository.t_bd_size_code on b.size_id equals s.size_id into ss
                    from s in ss.DefaultIfEmpty()
                    orderby b.color_id, s.sort_no, b.item_barcode
                    select new BarcodeDTO
                    {
                        item_barcode = b.item_barcode,
                        color_id = b.color_id,
                        color_name = c.color_name,
                        size_id = b.size_id,
                        size_name = s.size_name,
                        qty = 0,
                        init_qty = 0,
                        sort_no = s.sort_no ?? 0
                    }).ToList();
        }

        /// <summary>
        /// 单据的子码明细(t_im_sheet_barcode_qty)，带颜色、尺码名称
        /// </summary>
        public virtual List<BarcodeInfoDTO> GetBarcodeDetailBySheetNo(string sheetNo)
        {
            return BarcodeInfoDTO.BySheet(Repository, sheetNo).Select(b => new BarcodeInfoDTO
            {
                item_no = b.item_no,
                item_barcode = b.item_barcode,
                color_id = b.color_id,
                color_name = b.color_name,
                size_id = b.size_id,
                size_name = b.size_name,
                real_qty = b.qty ?? 0,
                qty = b.qty ?? 0
            }).ToList();
        }

        /// <summary>
        /// 各商品的子码
        /// </summary>
        public virtual List<ItemBarcodeMapDTO> QueryItemBarcodeMap(List<string> itemNos)
        {
            return Repository.t_bd_item_barcode.Where(b => itemNos.Contains(b.item_no))
                .OrderBy(b => b.item_no).ThenBy(b => b.item_barcode)
                .Select(b => new ItemBarcodeMapDTO { item_no = b.item_no, item_barcode = b.item_barcode }).ToList();
        }

        /// <summary>
        /// 商品的子码及其在店仓的库存
        /// </summary>
        public virtual List<BarcodeStockInfoDTO> QueryItemBarcodeInfo(string itemNo, string branchNo)
        {
            return BarcodeStockInfoDTO.Query(Repository, itemNo, branchNo);
        }

        /// <summary>
        /// 明细的子码数量：各明细所在单据中该商品的子码行(子码、颜色、尺码、数量)
        /// </summary>
        public virtual List<object> GetDetailOfBarodesQty(List<CRDetailDTO> detDTOs, string isVoucher = "0")
        {
            var result = new List<object>();
            foreach (var group in (detDTOs ?? new List<CRDetailDTO>()).GroupBy(d => d.sheet_no))
            {
                string sheetNo = group.Key;
                List<string> itemNos = group.Select(d => d.item_no).ToList();
                result.AddRange(GetBarcodeDetailBySheetNo(sheetNo).Where(b => itemNos.Contains(b.item_no)));
            }
            return result;
        }
    }
}
