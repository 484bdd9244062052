using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单的商品转换：商品转表身DTO、盘点记录单明细转盘点明细、款号明细补子码
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 商品集合转成盘点单的商品DTO
        /// </summary>
        protected List<CRItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2ItemDTO).ToList();
        }

        /// <summary>
        /// 没有子码行时，只取款式本身
        /// </summary>
        protected virtual List<CRItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item)
        {
            return new List<CRItemDTO> { Convert2ItemDTO(item) };
        }

        /// <summary>
        /// 款号模式的明细：每行带上该款的全部子码(数量为 0)
        /// </summary>
        protected List<CRDetailDTO> AddBarcodeInfoToStandDetail(List<CRDetailDTO> details)
        {
            foreach (var itemNo in details.Select(d => d.item_no).Distinct().ToList())
            {
                List<BarcodeDTO> barcodes = QueryItemBarcodes(itemNo);
                details.Where(d => d.item_no == itemNo).ToList().ForEach(d => d.barcode_group = barcodes);
            }
            return details;
        }

        /// <summary>
        /// 盘点记录单的明细转为盘点批次 checkNo 的盘点明细：只取盘点范围内的商品(operRange 为范围的条件名 cls/brand，
        /// clsBrand 为其编号，逗号分隔)，盘点数量取记录的初盘数量
        /// </summary>
        protected List<CRDetailDTO> ConvertVoucher2DetailDTO(string checkNo, IQueryable<t_im_checkrecord_detail> details, string operRange, string clsBrand)
        {
            List<t_im_checkrecord_detail> records = details.ToList();
            if (records.Count == 0)
            {
                return new List<CRDetailDTO>();
            }
            string stockNo = Repository.t_im_check_init.Where(c => c.sheet_no == checkNo).Select(c => c.branch_no).FirstOrDefault();
            IQueryable<InnerItemInfo> items = GetInQueryableItems(stockNo, null, records.Select(r => r.item_no).Distinct().ToList());
            var range = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(operRange))
            {
                range[operRange] = clsBrand ?? string.Empty;
            }
            foreach (var expr in CreateBaseWhereExpr(range, true))
            {
                items = items.Where(expr);
            }
            List<DistinctInnerItemInfo> found = DistinctQueryableItems(items.ToList());
            var dtos = new List<CRDetailDTO>();
            foreach (var record in records)
            {
                DistinctInnerItemInfo item = found.FirstOrDefault(i => i.item_no == record.item_no);
                if (item != null)
                {
                    CRDetailDTO dto = Convert2TDetailDTO(item, record.item_barcode);
                    dto.real_qty = record.c_qty;
                    dtos.Add(dto);
                }
            }
            return dtos;
        }
    }
}
