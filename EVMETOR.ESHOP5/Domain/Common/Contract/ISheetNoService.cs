namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// 单据编号服务
    /// </summary>
    public interface ISheetNoService
    {
        /// <summary>
        /// 取新单号：单据类型(2位) + 门店号(4位) + 日期(yyMMdd) + 当日流水(4位)，如 PO00012401150001
        /// </summary>
        string GetSheetNo(string transNo, string branchNo);
    }
}
