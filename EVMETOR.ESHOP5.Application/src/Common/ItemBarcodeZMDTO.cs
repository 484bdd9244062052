namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 条码管理 主档实体类
    /// </summary>
    public class ItemBarcodeZMDTO
    {
        /// <summary>
        /// ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 原编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
    }
}
