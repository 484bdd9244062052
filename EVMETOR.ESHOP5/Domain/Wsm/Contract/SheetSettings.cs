namespace EVMETOR.ESHOP5.Domain.Wsm.Contract
{
    /// <summary>
    /// SS 单据参数
    /// </summary>
    public interface ISSSetting
    {
        bool PromptPriceBelowCost();
        bool IsWSPOSPrintSpec();
        string VipManageByArea();
        bool Iswmusevip();
        bool PayAfterApprove();
        int SSValidDay();
        bool AutoCalcPrice();
        bool SODisplayPresale();
        bool SOBySS();
        bool RIBySO();
        bool IgnoreItemBatch();
    }
}
