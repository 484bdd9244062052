using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 按颜色查询商品子码：颜色及该商品在此颜色下的尺码组
    /// </summary>
    public class ColorBarcodeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string size_id { get; set; }
        public string item_barcode { get; set; }
        public List<SizeDTO> size_group { get; set; }
    }
}
