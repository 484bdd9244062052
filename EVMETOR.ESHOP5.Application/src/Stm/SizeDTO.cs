namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 尺码：横向网格中一个颜色下的一个尺码(子码)及其数量
    /// </summary>
    public class SizeDTO
    {
        public string id { get; set; }
        public string barcode { get; set; }
        public string item_barcode { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public decimal? qty { get; set; }
        public decimal? init_qty { get; set; }
        public int sort_no { get; set; }
    }
}
