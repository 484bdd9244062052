using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 按尺码查询商品子码：尺码及该商品在此尺码下的颜色组
    /// </summary>
    public class SizeBarcodeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string color_id { get; set; }
        public string item_barcode { get; set; }
        public List<ColorDTO> color_group { get; set; }
    }
}
