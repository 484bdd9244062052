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
    }
}
