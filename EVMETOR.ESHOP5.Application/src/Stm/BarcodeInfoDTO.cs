using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 单据的子码明细：一行一个子码。item_no 须为第一列，导出时按它与单据明细联接
    /// </summary>
    public class BarcodeInfoDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public decimal real_qty { get; set; }
        public decimal qty { get; set; }

        /// <summary>
        /// 单据的子码明细(t_im_sheet_barcode_qty 的各次数量)，带颜色、尺码名称，按商品、行号、子码排列
        /// </summary>
        public static List<YPBarcodeInfoDTO> BySheet(EvmetorRepository rep, string sheetNo)
        {
            return (from q in rep.t_im_sheet_barcode_qty
                    where q.sheet_no == sheetNo
                    join b in rep.t_bd_item_barcode on q.item_barcode equals b.item_barcode into bs
                    from b in bs.DefaultIfEmpty()
                    join c in rep.t_bd_color_code on b.color_id equals c.color_id into cs
                    from c in cs.DefaultIfEmpty()
                    join s in rep.t_bd_size_code on b.size_id equals s.size_id into ss
                    from s in ss.DefaultIfEmpty()
                    orderby q.item_no, q.line_no, q.item_barcode
                    select new YPBarcodeInfoDTO
                    {
                        item_no = q.item_no,
                        item_barcode = q.item_barcode,
                        color_id = b.color_id,
                        color_name = c.color_name,
                        size_id = b.size_id,
                        size_name = s.size_name,
                        qty = q.qty,
                        qty2 = q.qty2,
                        qty3 = q.qty3
                    }).ToList();
        }
    }
}
