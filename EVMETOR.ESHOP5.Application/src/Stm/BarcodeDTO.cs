namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 子码：标准网格中一个商品的一个子码(颜色+尺码)及其数量
    /// </summary>
    public class BarcodeDTO
    {
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public decimal? qty { get; set; }
        public decimal? init_qty { get; set; }
        public int sort_no { get; set; }

        /// <summary>
        /// 转为横向网格的尺码
        /// </summary>
        public SizeDTO ToSizeDTO()
        {
            return new SizeDTO
            {
                item_barcode = item_barcode,
                size_id = size_id,
                size_name = size_name,
                qty = qty,
                init_qty = init_qty,
                sort_no = sort_no
            };
        }
    }
}
