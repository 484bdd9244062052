using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品子码及其在店仓的库存
    /// </summary>
    public class BarcodeStockInfoDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public decimal stock_qty { get; set; }

        /// <summary>
        /// 商品的全部子码及其在店仓的库存(无库存记录的子码为 0)
        /// </summary>
        public static List<BarcodeStockInfoDTO> Query(EvmetorRepository rep, string itemNo, string branchNo)
        {
            return (from b in rep.t_bd_item_barcode
                    where b.item_no == itemNo
                    join c in rep.t_bd_color_code on b.color_id equals c.color_id into cs
                    from c in cs.DefaultIfEmpty()
                    join s in rep.t_bd_size_code on b.size_id equals s.size_id into ss
                    from s in ss.DefaultIfEmpty()
                    join st in rep.t_im_barcode_stock.Where(t => t.branch_no == branchNo) on b.item_barcode equals st.item_barcode into sts
                    from st in sts.DefaultIfEmpty()
                    orderby b.color_id, s.sort_no, b.item_barcode
                    select new BarcodeStockInfoDTO
                    {
                        item_no = b.item_no,
                        item_barcode = b.item_barcode,
                        color_id = b.color_id,
                        color_name = c.color_name,
                        size_id = b.size_id,
                        size_name = s.size_name,
                        stock_qty = st.stock_qty ?? 0
                    }).ToList();
        }
    }
}
