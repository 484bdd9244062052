namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 条码扫描类
    /// </summary>
    public class ItemBarcodeScanDTO
    {
        /// <summary>
        /// 原编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 颜色ID
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码ID
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 厂商ID
        /// </summary>
        public string item_supcust { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal sale_price { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 总公司价格
        /// </summary>
        public decimal price { get; set; }

        /// <summary>
        /// 包装系数
        /// </summary>
        public int package_ratio { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public decimal purchase_spec { get; set; }

        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 进价税率
        /// </summary>
        public decimal purchase_tax { get; set; }

        /// <summary>
        /// 默认厂商
        /// </summary>
        public string main_supcust { get; set; }
        
    }
}
