namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 导出商品编码(及数量)的行
    /// </summary>
    public class ExportItemNoDTO
    {
        public string item_no { get; set; }
        public decimal? real_qty { get; set; }
    }
}
