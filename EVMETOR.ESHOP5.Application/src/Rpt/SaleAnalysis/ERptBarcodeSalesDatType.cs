/*
 * Declares three report data type values, numbered 0 to 2.
 */
namespace EVMETOR.ESHOP5.Application.Rpt.SaleAnalysis
{
    /// <summary>
    /// 报表数据类型
    /// </summary>
    public enum ERptBarcodeSalesDatType
    {
        SaleNum,
        SaleAmt,
        Profit,
    }
}
