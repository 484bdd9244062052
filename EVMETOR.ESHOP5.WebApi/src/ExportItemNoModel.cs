using System.Web;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 供货/退货 商品实体
    /// </summary>
    public class ExportItemNoModel
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? real_qty { get; set; }
    }
}
