namespace EVMETOR.ESHOP5.Domain.Fim.Contract
{
    /// <summary>
    /// LY 单据参数
    /// </summary>
    public interface ILYSetting
    {
        bool BillSummaryMode();
    }
}
