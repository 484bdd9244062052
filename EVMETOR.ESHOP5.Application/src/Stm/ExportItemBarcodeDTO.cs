namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 按子码导出的单据数量
    /// </summary>
    public class ExportItemBarcodeDTO
    {
        public string item_barcode { get; set; }
        public decimal? real_qty { get; set; }
    }
}
