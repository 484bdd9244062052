namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// PO 单据参数
    /// </summary>
    public interface IPOSetting
    {
        bool UseMainSupply();
        int PayValidDay();
        bool BranchInOutByCenter();
        bool IgnoreItemBatch();
        bool PurTaxInput();
        bool PromptInPriceLargerCost();
        bool PromptInPriceLargerInfoIn();
        bool MustOrder();
        bool PromptPayAfterApprove();
        string PosPrintLeftPad();
        bool ReturnBySheet();
        bool PromptReturnPriceLowerCost();
        bool AutoCalcPrice();
        bool PiZero();
        bool PiUpdateInPrice();
        bool PiUpdateSupply();
        bool InOnlyOne();
        bool PiQtyLimitByOrder();
        bool OverNotIn();
        int PurBuildDaysItem();
        bool ReturnBySheetOnlyOne();
        bool RoQtyLimitByOrder();
        int POValidDay();
        bool PosPluFreshNo();
    }
}
