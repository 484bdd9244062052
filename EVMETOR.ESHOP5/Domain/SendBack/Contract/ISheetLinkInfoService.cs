namespace EVMETOR.ESHOP5.Domain.SendBack.Contract
{
    /// <summary>
    /// 单据流向：由单据找到引用它的下游单据
    /// </summary>
    public interface ISheetLinkInfoService
    {
        /// <summary>
        /// 引用单据 sheetNo(voucher_no 为它)的下游单据；没有时为 null
        /// </summary>
        SheetLinkInfo GetChildSheet(string sheetNo);
    }

    /// <summary>
    /// 单据与其下游单据
    /// </summary>
    public class SheetLinkInfo
    {
        public string sheet_no { get; set; }
        public string other_sheet_no { get; set; }
    }
}
