namespace EVMETOR.ESHOP5.Domain.DCM.Contract
{
    /// <summary>
    /// DO 单据参数
    /// </summary>
    public interface IDOSetting
    {
        bool DcmInOut();
        bool TransApprArea();
        bool TransApprHQ();
        bool IgnoreItemBatch();
        bool InOnlyOne();
        bool AreaDcmInOut();
        bool DoCheck();
        bool DcmFastIn();
        bool TransOutBySend();
        bool TransOutBySheet();
        bool TransOutType();
        bool NoPriceWarning();
        bool AutoCalcPrice();
        bool DOCanStopSheet();
        bool TransferInChainStores();
        bool CurStockDisplay();
        bool TargetStockDisplay();
        bool DoSheetVipprice();
    }

    /// <summary>
    /// DI 单据参数
    /// </summary>
    public interface IDISetting
    {
        bool TransApprArea();
        bool TransApprHQ();
        bool TransInBySheet();
        bool TransInBySend();
        bool TransSheetApp();
        bool TransInProduceDifferenceForOther();
    }

    /// <summary>
    /// AP 单据参数
    /// </summary>
    public interface IAPSetting
    {
        bool TransApprArea();
        bool TransApprHQ();
        bool OnlyShowAreaBranch();
        bool TransferInChainStores();
    }

    /// <summary>
    /// DY 单据参数
    /// </summary>
    public interface IDYSetting
    {
        bool DYqty();
        bool CurStockDisplay();
        bool TargetStockDisplay();
        bool ChangeSheetPrice();
        int QueryDayRange();
        bool AllowBranchDeliveryHeaderSBuying();
        bool AllowBranchHeaderSBuying();
        bool OnlyShowAreaBranch();
    }

    /// <summary>
    /// MD 单据参数
    /// </summary>
    public interface IMDSetting
    {
        bool DcmFastIn();
        bool DcmInOut();
        bool NoPriceWarning();
        bool TransApprArea();
        bool TransApprHQ();
    }

    /// <summary>
    /// TA 单据参数
    /// </summary>
    public interface ITASetting
    {
        bool SaleToTryApprHQ();
    }
}
