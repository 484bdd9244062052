using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 颜色：横向网格中一个商品的一个颜色及其尺码组
    /// </summary>
    public class ColorDTO
    {
        public ColorDTO()
        {
            size_group = new List<SizeDTO>();
        }

        public string id { get; set; }
        public string barcode { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public List<SizeDTO> size_group { get; set; }
    }
}
