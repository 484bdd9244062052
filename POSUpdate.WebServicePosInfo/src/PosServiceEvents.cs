// The delegate and event-argument types of the PosService client's asynchronous calls, in the form wsdl.exe gives them.
// Reference.cs holds the event arguments whose results are known; the others carry no result.
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace POSUpdate.WebServicePosInfo {
    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveJOSheetCompletedEventHandler(object sender, SaveJOSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveJOSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveJOSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCostPriceCompletedEventHandler(object sender, GetCostPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCostPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCostPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCertbagsInfoListCompletedEventHandler(object sender, GetCertbagsInfoListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCertbagsInfoListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCertbagsInfoListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InCertbagFlowCompletedEventHandler(object sender, InCertbagFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InCertbagFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal InCertbagFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveSOSheetCompletedEventHandler(object sender, SaveSOSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveSOSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveSOSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ApproveSOSheetCompletedEventHandler(object sender, ApproveSOSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetWsPriceCompletedEventHandler(object sender, GetWsPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetWsPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetWsPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPayMethodValidityCompletedEventHandler(object sender, GetPayMethodValidityCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPayMethodValidityCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPayMethodValidityCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetBarcodeInventoryCompletedEventHandler(object sender, GetBarcodeInventoryCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGiftCertInfoCompletedEventHandler(object sender, GetGiftCertInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGiftCertInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGiftCertInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGiftCertInfoListCompletedEventHandler(object sender, GetGiftCertInfoListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGiftCertInfoListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGiftCertInfoListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipGiftCertInfoCompletedEventHandler(object sender, GetVipGiftCertInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipGiftCertInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipGiftCertInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGiftCertSendFlowCompletedEventHandler(object sender, UpdateGiftCertSendFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGiftCertSendFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGiftCertSendFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGiftCertInfoBySaleFlowNoCompletedEventHandler(object sender, GetGiftCertInfoBySaleFlowNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGiftCertInfoBySaleFlowNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGiftCertInfoBySaleFlowNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGiftCertStatusCompletedEventHandler(object sender, UpdateGiftCertStatusCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGiftCertStatusCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGiftCertStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsLimitSendBranchCompletedEventHandler(object sender, IsLimitSendBranchCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsLimitSendBranchCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsLimitSendBranchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSendedGiftNumCompletedEventHandler(object sender, GetSendedGiftNumCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSendedGiftNumCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSendedGiftNumCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMemberUsedCertNumsOtherCompletedEventHandler(object sender, GetMemberUsedCertNumsOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMemberUsedCertNumsOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMemberUsedCertNumsOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMemberGotCertNumsCompletedEventHandler(object sender, GetMemberGotCertNumsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMemberGotCertNumsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMemberGotCertNumsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GiftCertLCompletedEventHandler(object sender, GiftCertLCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GiftCertLCompletedEventArgs : AsyncCompletedEventArgs {
        internal GiftCertLCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCertLimitItemsCompletedEventHandler(object sender, GetCertLimitItemsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCertLimitItemsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCertLimitItemsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void LGQPayCompletedEventHandler(object sender, LGQPayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class LGQPayCompletedEventArgs : AsyncCompletedEventArgs {
        internal LGQPayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGiftNewOtherCompletedEventHandler(object sender, GetGiftNewOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGiftNewOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGiftNewOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGiftInfoOtherCompletedEventHandler(object sender, GetGiftInfoOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGiftInfoOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGiftInfoOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemBarCodeInfoCompletedEventHandler(object sender, GetItemBarCodeInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemBarCodeInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemBarCodeInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InserGoodsFlowForWeightCompletedEventHandler(object sender, InserGoodsFlowForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InserGoodsFlowForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal InserGoodsFlowForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemBarCodeInfoForWeightCompletedEventHandler(object sender, GetItemBarCodeInfoForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemBarCodeInfoForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemBarCodeInfoForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetAutoConvertMainItemsCompletedEventHandler(object sender, GetAutoConvertMainItemsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetAutoConvertMainItemsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetAutoConvertMainItemsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemStockQtyForWeightCompletedEventHandler(object sender, GetItemStockQtyForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemStockQtyForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemStockQtyForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemBarcodeStockQtyForWeightCompletedEventHandler(object sender, GetItemBarcodeStockQtyForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemBarcodeStockQtyForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemBarcodeStockQtyForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ItemConvertCompletedEventHandler(object sender, ItemConvertCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ItemConvertCompletedEventArgs : AsyncCompletedEventArgs {
        internal ItemConvertCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGoodsByVipForWeightCompletedEventHandler(object sender, GetGoodsByVipForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGoodsByVipForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGoodsByVipForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipGiftCertInfoForWeightCompletedEventHandler(object sender, GetVipGiftCertInfoForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipGiftCertInfoForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipGiftCertInfoForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavePosLuggageForWeightCompletedEventHandler(object sender, SavePosLuggageForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavePosLuggageForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavePosLuggageForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ChangeSalePriceCompletedEventHandler(object sender, ChangeSalePriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ChangeSalePriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal ChangeSalePriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipSaleOfThreeCompletedEventHandler(object sender, GetVipSaleOfThreeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipSaleOfThreeCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipSaleOfThreeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCHOrderNewByWhereCompletedEventHandler(object sender, GetCHOrderNewByWhereCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCHOrderNewByWhereCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCHOrderNewByWhereCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadVipBirthdayPlanFlowCompletedEventHandler(object sender, UploadVipBirthdayPlanFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadVipBirthdayPlanFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadVipBirthdayPlanFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsTheMembersEnjoyedABirthdayDiscountCompletedEventHandler(object sender, IsTheMembersEnjoyedABirthdayDiscountCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsTheMembersEnjoyedABirthdayDiscountCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsTheMembersEnjoyedABirthdayDiscountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetToRetCHOrderByWhereCompletedEventHandler(object sender, GetToRetCHOrderByWhereCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetToRetCHOrderByWhereCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetToRetCHOrderByWhereCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void DealCHOrderCompletedEventHandler(object sender, DealCHOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class DealCHOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal DealCHOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateCHOrderNewStateCompletedEventHandler(object sender, UpdateCHOrderNewStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateCHOrderNewStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateCHOrderNewStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCHOrderNewDetailCompletedEventHandler(object sender, GetCHOrderNewDetailCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCHOrderNewDetailCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCHOrderNewDetailCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckNewChOrderNewCompletedEventHandler(object sender, CheckNewChOrderNewCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckNewChOrderNewCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckNewChOrderNewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateOrderStateCompletedEventHandler(object sender, UpdateOrderStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateOrderStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateOrderStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void QueryOrderStateCompletedEventHandler(object sender, QueryOrderStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class QueryOrderStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal QueryOrderStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateRetApplyStateCompletedEventHandler(object sender, UpdateRetApplyStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateRetApplyStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateRetApplyStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPXItemInfoCompletedEventHandler(object sender, GetPXItemInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPXItemInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPXItemInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InsertCSFlowCompletedEventHandler(object sender, InsertCSFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InsertCSFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal InsertCSFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateCSFlowCompletedEventHandler(object sender, UpdateCSFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateCSFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateCSFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCSOrderNewDetailCompletedEventHandler(object sender, GetCSOrderNewDetailCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCSOrderNewDetailCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCSOrderNewDetailCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSaleFlowInfoCompletedEventHandler(object sender, GetSaleFlowInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSaleFlowInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSaleFlowInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPayFlowDetailsCompletedEventHandler(object sender, GetPayFlowDetailsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPayFlowDetailsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPayFlowDetailsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void WsGetSelectCompletedEventHandler(object sender, WsGetSelectCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class WsGetSelectCompletedEventArgs : AsyncCompletedEventArgs {
        internal WsGetSelectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CusSend_UpdateCompletedEventHandler(object sender, CusSend_UpdateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CusSend_UpdateCompletedEventArgs : AsyncCompletedEventArgs {
        internal CusSend_UpdateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsExistEvmetorPayFlowNoCompletedEventHandler(object sender, IsExistEvmetorPayFlowNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsExistEvmetorPayFlowNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsExistEvmetorPayFlowNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavePosJcItemStockCompletedEventHandler(object sender, SavePosJcItemStockCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavePosJcItemStockCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavePosJcItemStockCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSuppliesCompletedEventHandler(object sender, GetSuppliesCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSuppliesCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSuppliesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSuppliesByFilterCompletedEventHandler(object sender, GetSuppliesByFilterCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSuppliesByFilterCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSuppliesByFilterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCustomersByFilterCompletedEventHandler(object sender, GetCustomersByFilterCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCustomersByFilterCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCustomersByFilterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveDoSheetCompletedEventHandler(object sender, SaveDoSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveDoSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveDoSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPackageRatioListCompletedEventHandler(object sender, GetPackageRatioListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPackageRatioListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPackageRatioListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavePiSheetCompletedEventHandler(object sender, SavePiSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavePiSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavePiSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPurchasePriceCompletedEventHandler(object sender, GetPurchasePriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPurchasePriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPurchasePriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetDeliveryPriceCompletedEventHandler(object sender, GetDeliveryPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetDeliveryPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetDeliveryPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPdjSaleflowCompletedEventHandler(object sender, GetPdjSaleflowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPdjSaleflowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPdjSaleflowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdatePdjSaleflowFlagCompletedEventHandler(object sender, UpdatePdjSaleflowFlagCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdatePdjSaleflowFlagCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdatePdjSaleflowFlagCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCheckNoListCompletedEventHandler(object sender, GetCheckNoListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCheckNoListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCheckNoListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveDiSheetCompletedEventHandler(object sender, SaveDiSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveDiSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveDiSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveCRSheetCompletedEventHandler(object sender, SaveCRSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveCRSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveCRSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPriceCompletedEventHandler(object sender, GetPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpDYSheetCompletedEventHandler(object sender, UpDYSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpDYSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpDYSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpAPSheetCompletedEventHandler(object sender, UpAPSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpAPSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpAPSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ApproveSheetCompletedEventHandler(object sender, ApproveSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ApproveSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal ApproveSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void DelSheetCompletedEventHandler(object sender, DelSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class DelSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal DelSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AddDYSheetCompletedEventHandler(object sender, AddDYSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AddDYSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddDYSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AddAPSheetCompletedEventHandler(object sender, AddAPSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AddAPSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddAPSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InFillTendInfoCompletedEventHandler(object sender, InFillTendInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InFillTendInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal InFillTendInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpFillTendInfoCompletedEventHandler(object sender, UpFillTendInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpFillTendInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpFillTendInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AppTendSheetCompletedEventHandler(object sender, AppTendSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AppTendSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal AppTendSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetTendVipInfoListCompletedEventHandler(object sender, GetTendVipInfoListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetTendVipInfoListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTendVipInfoListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetTendVipInfoListOfSearchCompletedEventHandler(object sender, GetTendVipInfoListOfSearchCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetTendVipInfoListOfSearchCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTendVipInfoListOfSearchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCXItemCompletedEventHandler(object sender, GetCXItemCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCXItemCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCXItemCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateCXItemCompletedEventHandler(object sender, UpdateCXItemCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateCXItemCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateCXItemCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosWOrderCompletedEventHandler(object sender, GetPosWOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosWOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosWOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetWOrderByWhereCompletedEventHandler(object sender, GetWOrderByWhereCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetWOrderByWhereCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetWOrderByWhereCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void DealWOrderCompletedEventHandler(object sender, DealWOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class DealWOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal DealWOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckNewWOrderCompletedEventHandler(object sender, CheckNewWOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckNewWOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckNewWOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckPriceCompletedEventHandler(object sender, CheckPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckPromotionProjectCompletedEventHandler(object sender, CheckPromotionProjectCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckPromotionProjectCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckPromotionProjectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateWorderStateCompletedEventHandler(object sender, UpdateWorderStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateWorderStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateWorderStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void checkWOrderNewStateCompletedEventHandler(object sender, checkWOrderNewStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class checkWOrderNewStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal checkWOrderNewStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void checkCHOrderNewStateCompletedEventHandler(object sender, checkCHOrderNewStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class checkCHOrderNewStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal checkCHOrderNewStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void checkOrderRetStatusCompletedEventHandler(object sender, checkOrderRetStatusCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class checkOrderRetStatusCompletedEventArgs : AsyncCompletedEventArgs {
        internal checkOrderRetStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void getFlowNoCompletedEventHandler(object sender, getFlowNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class getFlowNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal getFlowNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetWOrderNewByWhereCompletedEventHandler(object sender, GetWOrderNewByWhereCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetWOrderNewByWhereCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetWOrderNewByWhereCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckNewWOrderNewCompletedEventHandler(object sender, CheckNewWOrderNewCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckNewWOrderNewCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckNewWOrderNewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetWOrderNewDetailCompletedEventHandler(object sender, GetWOrderNewDetailCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetWOrderNewDetailCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetWOrderNewDetailCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateWOrderNewStateCompletedEventHandler(object sender, UpdateWOrderNewStateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateWOrderNewStateCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateWOrderNewStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSOrderByWhereCompletedEventHandler(object sender, GetSOrderByWhereCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSOrderByWhereCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSOrderByWhereCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void DealSOrderCompletedEventHandler(object sender, DealSOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class DealSOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal DealSOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ScanShopingNeedRefundFullCompletedEventHandler(object sender, ScanShopingNeedRefundFullCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ScanShopingNeedRefundFullCompletedEventArgs : AsyncCompletedEventArgs {
        internal ScanShopingNeedRefundFullCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ScanShopingNeedRefundPartCompletedEventHandler(object sender, ScanShopingNeedRefundPartCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ScanShopingNeedRefundPartCompletedEventArgs : AsyncCompletedEventArgs {
        internal ScanShopingNeedRefundPartCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ScanShopingBeforeRefundPartCompletedEventHandler(object sender, ScanShopingBeforeRefundPartCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ScanShopingBeforeRefundPartCompletedEventArgs : AsyncCompletedEventArgs {
        internal ScanShopingBeforeRefundPartCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ScanShopingRefundOrderCompletedEventHandler(object sender, ScanShopingRefundOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ScanShopingRefundOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal ScanShopingRefundOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InsertGZFlowCompletedEventHandler(object sender, InsertGZFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InsertGZFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal InsertGZFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGZFlowCompletedEventHandler(object sender, UpdateGZFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGZFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGZFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InsertGZCustomerCompletedEventHandler(object sender, InsertGZCustomerCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InsertGZCustomerCompletedEventArgs : AsyncCompletedEventArgs {
        internal InsertGZCustomerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGZCustomerCompletedEventHandler(object sender, GetGZCustomerCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGZCustomerCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGZCustomerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGZCustomerNoCompletedEventHandler(object sender, GetGZCustomerNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGZCustomerNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGZCustomerNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGZCustomerFlowCompletedEventHandler(object sender, GetGZCustomerFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGZCustomerFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGZCustomerFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGZHCustomerCompletedEventHandler(object sender, GetGZHCustomerCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGZHCustomerCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGZHCustomerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGZVipAllAmtCompletedEventHandler(object sender, GetGZVipAllAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGZVipAllAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGZVipAllAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsCloseStoreCompletedEventHandler(object sender, IsCloseStoreCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsCloseStoreCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsCloseStoreCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipGiftGoodsInfoCompletedEventHandler(object sender, GetVipGiftGoodsInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipGiftGoodsInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipGiftGoodsInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateVipGiftGoodsStatusCompletedEventHandler(object sender, UpdateVipGiftGoodsStatusCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateVipGiftGoodsStatusCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateVipGiftGoodsStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipCumalativeFullGiftGoodsDicCompletedEventHandler(object sender, GetVipCumalativeFullGiftGoodsDicCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipCumalativeFullGiftGoodsDicCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipCumalativeFullGiftGoodsDicCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipCumalativeFullGiftGoodsInfoCompletedEventHandler(object sender, GetVipCumalativeFullGiftGoodsInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipCumalativeFullGiftGoodsInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipCumalativeFullGiftGoodsInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveVipCumalativeFullGiftGoodsCompletedEventHandler(object sender, SaveVipCumalativeFullGiftGoodsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveVipCumalativeFullGiftGoodsCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveVipCumalativeFullGiftGoodsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipMultiAccAmtInfoCompletedEventHandler(object sender, GetVipMultiAccAmtInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipMultiAccAmtInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipMultiAccAmtInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipMultiAccCompletedEventHandler(object sender, GetVipMultiAccCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipMultiAccCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipMultiAccCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ChangeCardCompletedEventHandler(object sender, ChangeCardCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ChangeCardCompletedEventArgs : AsyncCompletedEventArgs {
        internal ChangeCardCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCertBaseInfoCompletedEventHandler(object sender, GetCertBaseInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCertBaseInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCertBaseInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCertUseBranchCompletedEventHandler(object sender, GetCertUseBranchCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCertUseBranchCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCertUseBranchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetCertLimitGoodsCompletedEventHandler(object sender, GetCertLimitGoodsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetCertLimitGoodsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetCertLimitGoodsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMemberUsedCertNumsCompletedEventHandler(object sender, GetMemberUsedCertNumsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMemberUsedCertNumsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMemberUsedCertNumsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMemberGotCertNumsForAllCompletedEventHandler(object sender, GetMemberGotCertNumsForAllCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMemberGotCertNumsForAllCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMemberGotCertNumsForAllCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMemberUsedNumFromGiftCompletedEventHandler(object sender, GetMemberUsedNumFromGiftCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMemberUsedNumFromGiftCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMemberUsedNumFromGiftCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosCertficateDataTableCompletedEventHandler(object sender, GetPosCertficateDataTableCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosCertficateDataTableCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosCertficateDataTableCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsExistGiftCertNoCompletedEventHandler(object sender, IsExistGiftCertNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsExistGiftCertNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsExistGiftCertNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveGiftCertNoCompletedEventHandler(object sender, SaveGiftCertNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveGiftCertNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveGiftCertNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void DeleteGiftCertNoCompletedEventHandler(object sender, DeleteGiftCertNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class DeleteGiftCertNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal DeleteGiftCertNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipTypeClsDiscountCompletedEventHandler(object sender, GetVipTypeClsDiscountCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipTypeClsDiscountCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipTypeClsDiscountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSingleAllVipCardCompletedEventHandler(object sender, GetSingleAllVipCardCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSingleAllVipCardCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSingleAllVipCardCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SVPPayCompletedEventHandler(object sender, SVPPayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SVPPayCompletedEventArgs : AsyncCompletedEventArgs {
        internal SVPPayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InTendVipPayFlowCompletedEventHandler(object sender, InTendVipPayFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InTendVipPayFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal InTendVipPayFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListVipCardNotStatusCompletedEventHandler(object sender, GetListVipCardNotStatusCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListVipCardNotStatusCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListVipCardNotStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSingleAllVipCardOtherCompletedEventHandler(object sender, GetSingleAllVipCardOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSingleAllVipCardOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSingleAllVipCardOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSingleVipCardOtherCompletedEventHandler(object sender, GetSingleVipCardOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSingleVipCardOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSingleVipCardOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPayCashCompletedEventHandler(object sender, GetPayCashCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPayCashCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPayCashCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void LockRegisterCompletedEventHandler(object sender, LockRegisterCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class LockRegisterCompletedEventArgs : AsyncCompletedEventArgs {
        internal LockRegisterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void LockRegister1CompletedEventHandler(object sender, LockRegister1CompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class LockRegister1CompletedEventArgs : AsyncCompletedEventArgs {
        internal LockRegister1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipPVpointCompletedEventHandler(object sender, GetVipPVpointCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipPVpointCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipPVpointCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void VipBranchCompletedEventHandler(object sender, VipBranchCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class VipBranchCompletedEventArgs : AsyncCompletedEventArgs {
        internal VipBranchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SendVipInfoCompletedEventHandler(object sender, SendVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SendVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal SendVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateSendVipInfoCompletedEventHandler(object sender, UpdateSendVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateSendVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateSendVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InsertMombabySpecInfoCompletedEventHandler(object sender, InsertMombabySpecInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InsertMombabySpecInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal InsertMombabySpecInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateMombabySpecInfoCompletedEventHandler(object sender, UpdateMombabySpecInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateMombabySpecInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateMombabySpecInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMombabySpecInfoCompletedEventHandler(object sender, GetMombabySpecInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMombabySpecInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMombabySpecInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateComFlagCompletedEventHandler(object sender, UpdateComFlagCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateComFlagCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateComFlagCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void getZJMCodeCompletedEventHandler(object sender, getZJMCodeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class getZJMCodeCompletedEventArgs : AsyncCompletedEventArgs {
        internal getZJMCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetOneVipComflagCompletedEventHandler(object sender, GetOneVipComflagCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetOneVipComflagCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetOneVipComflagCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckVipCardIdCompletedEventHandler(object sender, CheckVipCardIdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckVipCardIdCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckVipCardIdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckSaleManIsValidCompletedEventHandler(object sender, CheckSaleManIsValidCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckSaleManIsValidCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckSaleManIsValidCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSysCardPwdCompletedEventHandler(object sender, GetSysCardPwdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSysCardPwdCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSysCardPwdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetReturnSaleFlowCompletedEventHandler(object sender, GetReturnSaleFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetReturnSaleFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetReturnSaleFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsJCSheetNOCompletedEventHandler(object sender, IsJCSheetNOCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsJCSheetNOCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsJCSheetNOCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetReturnPayCompletedEventHandler(object sender, GetReturnPayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetReturnPayCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetReturnPayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CanalGiftTempNoCompletedEventHandler(object sender, CanalGiftTempNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CanalGiftTempNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal CanalGiftTempNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSaleFlowGatherWebCompletedEventHandler(object sender, GetSaleFlowGatherWebCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSaleFlowGatherWebCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSaleFlowGatherWebCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSaleFlowByAmountCompletedEventHandler(object sender, GetSaleFlowByAmountCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSaleFlowByAmountCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSaleFlowByAmountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListRetSaleFlowCompletedEventHandler(object sender, GetListRetSaleFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListRetSaleFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListRetSaleFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSaleReturnListCompletedEventHandler(object sender, GetSaleReturnListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSaleReturnListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSaleReturnListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListJCSaleFlowCompletedEventHandler(object sender, GetListJCSaleFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListJCSaleFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListJCSaleFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListJCSaleFlowNoNLimitBranchNoCompletedEventHandler(object sender, GetListJCSaleFlowNoNLimitBranchNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListJCSaleFlowNoNLimitBranchNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListJCSaleFlowNoNLimitBranchNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetJCDataCompletedEventHandler(object sender, GetJCDataCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetJCDataCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetJCDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetYJCGoodsCompletedEventHandler(object sender, GetYJCGoodsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetYJCGoodsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetYJCGoodsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPrintJCCompletedEventHandler(object sender, GetPrintJCCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPrintJCCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPrintJCCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckNewMailMsgCompletedEventHandler(object sender, CheckNewMailMsgCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckNewMailMsgCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckNewMailMsgCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void NewCheckNewMailMsgCompletedEventHandler(object sender, NewCheckNewMailMsgCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class NewCheckNewMailMsgCompletedEventArgs : AsyncCompletedEventArgs {
        internal NewCheckNewMailMsgCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMailMsgInfoCompletedEventHandler(object sender, GetMailMsgInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMailMsgInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMailMsgInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetServerProjectsListCompletedEventHandler(object sender, GetServerProjectsListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetServerProjectsListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetServerProjectsListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetJiCiSheetListCompletedEventHandler(object sender, GetJiCiSheetListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetJiCiSheetListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetJiCiSheetListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetJiciSheetList2JiCiConsumeCompletedEventHandler(object sender, GetJiciSheetList2JiCiConsumeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetJiciSheetList2JiCiConsumeCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetJiciSheetList2JiCiConsumeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpJiCiSheetCompletedEventHandler(object sender, UpJiCiSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpJiCiSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpJiCiSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ApproveJiCiSheetCompletedEventHandler(object sender, ApproveJiCiSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ApproveJiCiSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal ApproveJiCiSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ApproveJiCiSheetWithPayCompletedEventHandler(object sender, ApproveJiCiSheetWithPayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ApproveJiCiSheetWithPayCompletedEventArgs : AsyncCompletedEventArgs {
        internal ApproveJiCiSheetWithPayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void DelJiCiSheetCompletedEventHandler(object sender, DelJiCiSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class DelJiCiSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal DelJiCiSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AddJiCiSheetCompletedEventHandler(object sender, AddJiCiSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AddJiCiSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddJiCiSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AddJiCiPlanCompletedEventHandler(object sender, AddJiCiPlanCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AddJiCiPlanCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddJiCiPlanCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void isJiCiPlanExistCompletedEventHandler(object sender, isJiCiPlanExistCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class isJiCiPlanExistCompletedEventArgs : AsyncCompletedEventArgs {
        internal isJiCiPlanExistCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetJiCiPlanListCompletedEventHandler(object sender, GetJiCiPlanListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetJiCiPlanListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetJiCiPlanListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetJiCiTypeCompletedEventHandler(object sender, GetJiCiTypeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetJiCiTypeCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetJiCiTypeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void JiCiConsumeCompletedEventHandler(object sender, JiCiConsumeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class JiCiConsumeCompletedEventArgs : AsyncCompletedEventArgs {
        internal JiCiConsumeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void JiCiRetOrderCompletedEventHandler(object sender, JiCiRetOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class JiCiRetOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal JiCiRetOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpJiCiApprovedSheetCompletedEventHandler(object sender, UpJiCiApprovedSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpJiCiApprovedSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpJiCiApprovedSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSheetListCompletedEventHandler(object sender, GetSheetListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSheetListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSheetListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetAPSheetCompletedEventHandler(object sender, GetAPSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetAPSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetAPSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetDYSheetCompletedEventHandler(object sender, GetDYSheetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetDYSheetCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetDYSheetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetRechargeSetCompletedEventHandler(object sender, GetRechargeSetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetRechargeSetCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetRechargeSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CardSmallAmtByRMBCompletedEventHandler(object sender, CardSmallAmtByRMBCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CardSmallAmtByRMBCompletedEventArgs : AsyncCompletedEventArgs {
        internal CardSmallAmtByRMBCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipBillFlowsCompletedEventHandler(object sender, GetVipBillFlowsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipBillFlowsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipBillFlowsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipBillFlowCompletedEventHandler(object sender, GetVipBillFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipBillFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipBillFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPayFlowCompletedEventHandler(object sender, GetPayFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPayFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPayFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSealFlowCompletedEventHandler(object sender, GetSealFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSealFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSealFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListSaleFlowCompletedEventHandler(object sender, GetListSaleFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListSaleFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListSaleFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListPayFlowCompletedEventHandler(object sender, GetListPayFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListPayFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListPayFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGiftInfoCompletedEventHandler(object sender, GetGiftInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGiftInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGiftInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetAllGiftInfoCompletedEventHandler(object sender, GetAllGiftInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetAllGiftInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetAllGiftInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateVipChangeAmtCompletedEventHandler(object sender, UpdateVipChangeAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateVipChangeAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateVipChangeAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGiftInfoCompletedEventHandler(object sender, UpdateGiftInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGiftInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGiftInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGiftCertCompletedEventHandler(object sender, UpdateGiftCertCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGiftCertCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGiftCertCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGiftInfoRoballCompletedEventHandler(object sender, UpdateGiftInfoRoballCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGiftInfoRoballCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGiftInfoRoballCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateGiftCompletedEventHandler(object sender, UpdateGiftCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateGiftCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateGiftCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateSoldqtyCompletedEventHandler(object sender, UpdateSoldqtyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateSoldqtyCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateSoldqtyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetResidualAmtByVipCompletedEventHandler(object sender, GetResidualAmtByVipCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetResidualAmtByVipCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetResidualAmtByVipCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemStockQtyCompletedEventHandler(object sender, GetItemStockQtyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemStockQtyCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemStockQtyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemBarcodeStockQtyCompletedEventHandler(object sender, GetItemBarcodeStockQtyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemBarcodeStockQtyCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemBarcodeStockQtyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItem_BarcodeStockQtyCompletedEventHandler(object sender, GetItem_BarcodeStockQtyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItem_BarcodeStockQtyCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItem_BarcodeStockQtyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItem_BarcodeStockQty_NewCompletedEventHandler(object sender, GetItem_BarcodeStockQty_NewCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItem_BarcodeStockQty_NewCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItem_BarcodeStockQty_NewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemDaysumCompletedEventHandler(object sender, GetItemDaysumCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemDaysumCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemDaysumCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckVipExistByCardNoCompletedEventHandler(object sender, CheckVipExistByCardNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckVipExistByCardNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckVipExistByCardNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckVipExistByOtherCompletedEventHandler(object sender, CheckVipExistByOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckVipExistByOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckVipExistByOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipIDByOtherCompletedEventHandler(object sender, GetVipIDByOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipIDByOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipIDByOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipListByCardNoCompletedEventHandler(object sender, GetVipListByCardNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipListByCardNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipListByCardNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipListByOtherCompletedEventHandler(object sender, GetVipListByOtherCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipListByOtherCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipListByOtherCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipTypeInfoCompletedEventHandler(object sender, GetVipTypeInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipTypeInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipTypeInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipSaveListByCardNoCompletedEventHandler(object sender, GetVipSaveListByCardNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipSaveListByCardNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipSaveListByCardNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateVipInfoCompletedEventHandler(object sender, UpdateVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetBillSaleAmtCompletedEventHandler(object sender, GetBillSaleAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetBillSaleAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetBillSaleAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetHistoryFlowNoCompletedEventHandler(object sender, GetHistoryFlowNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetHistoryFlowNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetHistoryFlowNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardPlusAmtCompletedEventHandler(object sender, SavCardPlusAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardPlusAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardPlusAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtCompletedEventHandler(object sender, SavCardAddAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckSavPayCompletedEventHandler(object sender, CheckSavPayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckSavPayCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckSavPayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardRerutnAddAmtCompletedEventHandler(object sender, SavCardRerutnAddAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardRerutnAddAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardRerutnAddAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipCurConsumeAccCompletedEventHandler(object sender, GetVipCurConsumeAccCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipCurConsumeAccCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipCurConsumeAccCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetLastVipPriceCompletedEventHandler(object sender, GetLastVipPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetLastVipPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetLastVipPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsTendSheetNOCompletedEventHandler(object sender, IsTendSheetNOCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsTendSheetNOCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsTendSheetNOCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsTendVipSheetNOCompletedEventHandler(object sender, IsTendVipSheetNOCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsTendVipSheetNOCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsTendVipSheetNOCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ReturnTendCompletedEventHandler(object sender, ReturnTendCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ReturnTendCompletedEventArgs : AsyncCompletedEventArgs {
        internal ReturnTendCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSaleTendItemCompletedEventHandler(object sender, GetSaleTendItemCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSaleTendItemCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSaleTendItemCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetFlowNoCompletedEventHandler(object sender, GetFlowNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetFlowNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetFlowNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveFJYBillCompletedEventHandler(object sender, SaveFJYBillCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveFJYBillCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveFJYBillCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SaveDepositCollectCompletedEventHandler(object sender, SaveDepositCollectCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SaveDepositCollectCompletedEventArgs : AsyncCompletedEventArgs {
        internal SaveDepositCollectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetDepositQueryCompletedEventHandler(object sender, GetDepositQueryCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetDepositQueryCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetDepositQueryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateDepositStatusCompletedEventHandler(object sender, UpdateDepositStatusCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateDepositStatusCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateDepositStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavePosLuggageCompletedEventHandler(object sender, SavePosLuggageCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavePosLuggageCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavePosLuggageCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavePosCusOrderCompletedEventHandler(object sender, SavePosCusOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavePosCusOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavePosCusOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavePosCusAmtCompletedEventHandler(object sender, SavePosCusAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavePosCusAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavePosCusAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosCusOrderCompletedEventHandler(object sender, GetPosCusOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosCusOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosCusOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ReturnPosCusOrderCompletedEventHandler(object sender, ReturnPosCusOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ReturnPosCusOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal ReturnPosCusOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void ReturnPosCusOrderWithPayWayCompletedEventHandler(object sender, ReturnPosCusOrderWithPayWayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class ReturnPosCusOrderWithPayWayCompletedEventArgs : AsyncCompletedEventArgs {
        internal ReturnPosCusOrderWithPayWayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateCusOrderCompletedEventHandler(object sender, UpdateCusOrderCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateCusOrderCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateCusOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsExistItemSnCompletedEventHandler(object sender, IsExistItemSnCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsExistItemSnCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsExistItemSnCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void IsExistItemSnForReturnCompletedEventHandler(object sender, IsExistItemSnForReturnCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class IsExistItemSnForReturnCompletedEventArgs : AsyncCompletedEventArgs {
        internal IsExistItemSnForReturnCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetTendVipInfoCompletedEventHandler(object sender, GetTendVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetTendVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTendVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetTendVipInfoOfSearchCompletedEventHandler(object sender, GetTendVipInfoOfSearchCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetTendVipInfoOfSearchCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTendVipInfoOfSearchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetAllTendVipInfoCompletedEventHandler(object sender, GetAllTendVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetAllTendVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetAllTendVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetAllTendItemInfoCompletedEventHandler(object sender, GetAllTendItemInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetAllTendItemInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetAllTendItemInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListVipHealthInfoCompletedEventHandler(object sender, GetListVipHealthInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListVipHealthInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListVipHealthInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetListVipCardCompletedEventHandler(object sender, GetListVipCardCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetListVipCardCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetListVipCardCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AliveVipCardCompletedEventHandler(object sender, AliveVipCardCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AliveVipCardCompletedEventArgs : AsyncCompletedEventArgs {
        internal AliveVipCardCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSingleVipCardCompletedEventHandler(object sender, GetSingleVipCardCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSingleVipCardCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSingleVipCardCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void TestConnectionCompletedEventHandler(object sender, TestConnectionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class TestConnectionCompletedEventArgs : AsyncCompletedEventArgs {
        internal TestConnectionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetServerTimeCompletedEventHandler(object sender, GetServerTimeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetServerTimeCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetServerTimeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetDicSerTimeCompletedEventHandler(object sender, GetDicSerTimeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetDicSerTimeCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetDicSerTimeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdateBranchPriceCompletedEventHandler(object sender, UpdateBranchPriceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdateBranchPriceCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateBranchPriceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadPosSettingCompletedEventHandler(object sender, UploadPosSettingCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadPosSettingCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadPosSettingCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadPosSettingsCompletedEventHandler(object sender, UploadPosSettingsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadPosSettingsCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadPosSettingsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadPosFuncKeysCompletedEventHandler(object sender, UploadPosFuncKeysCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadPosFuncKeysCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadPosFuncKeysCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosSettingsCompletedEventHandler(object sender, GetPosSettingsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosSettingsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosSettingsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosInfoListCompletedEventHandler(object sender, GetPosInfoListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosInfoListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosInfoListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosSettingCompletedEventHandler(object sender, GetPosSettingCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosSettingCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosSettingCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadPosFuncKeyCompletedEventHandler(object sender, UploadPosFuncKeyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadPosFuncKeyCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadPosFuncKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosFuncKeyCompletedEventHandler(object sender, GetPosFuncKeyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosFuncKeyCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosFuncKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosFuncKeysCompletedEventHandler(object sender, GetPosFuncKeysCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosFuncKeysCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosFuncKeysCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadPosPluKeysCompletedEventHandler(object sender, UploadPosPluKeysCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadPosPluKeysCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadPosPluKeysCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UploadPosPluKeyCompletedEventHandler(object sender, UploadPosPluKeyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UploadPosPluKeyCompletedEventArgs : AsyncCompletedEventArgs {
        internal UploadPosPluKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosPluKeysCompletedEventHandler(object sender, GetPosPluKeysCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosPluKeysCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosPluKeysCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosPluKeyCompletedEventHandler(object sender, GetPosPluKeyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosPluKeyCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosPluKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMaxSaleflowCompletedEventHandler(object sender, GetMaxSaleflowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMaxSaleflowCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMaxSaleflowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosListCompletedEventHandler(object sender, GetPosListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetBranchListCompletedEventHandler(object sender, GetBranchListCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetBranchListCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetBranchListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetMacAddrCompletedEventHandler(object sender, GetMacAddrCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetMacAddrCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMacAddrCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetOtherPosMacCompletedEventHandler(object sender, GetOtherPosMacCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetOtherPosMacCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetOtherPosMacCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdatePosMacCompletedEventHandler(object sender, UpdatePosMacCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdatePosMacCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdatePosMacCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckPosInfoCompletedEventHandler(object sender, CheckPosInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckPosInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckPosInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetPosVersionCompletedEventHandler(object sender, GetPosVersionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetPosVersionCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetPosVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckPosInfoByEvmetorWebCompletedEventHandler(object sender, CheckPosInfoByEvmetorWebCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckPosInfoByEvmetorWebCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckPosInfoByEvmetorWebCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpdatePosMacByEvmetorWebCompletedEventHandler(object sender, UpdatePosMacByEvmetorWebCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpdatePosMacByEvmetorWebCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdatePosMacByEvmetorWebCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void PosLoginCompletedEventHandler(object sender, PosLoginCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class PosLoginCompletedEventArgs : AsyncCompletedEventArgs {
        internal PosLoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetIshopVersionCompletedEventHandler(object sender, GetIshopVersionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetIshopVersionCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetIshopVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckBranchCompletedEventHandler(object sender, CheckBranchCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckBranchCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckBranchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SetCashierPwdCompletedEventHandler(object sender, SetCashierPwdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SetCashierPwdCompletedEventArgs : AsyncCompletedEventArgs {
        internal SetCashierPwdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetItemSupSaleWayCompletedEventHandler(object sender, GetItemSupSaleWayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetItemSupSaleWayCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetItemSupSaleWayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetStockQueryCompletedEventHandler(object sender, GetStockQueryCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetStockQueryCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetStockQueryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetStockQueryByKeyCompletedEventHandler(object sender, GetStockQueryByKeyCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetStockQueryByKeyCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetStockQueryByKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetStockQueryByKeyNewCompletedEventHandler(object sender, GetStockQueryByKeyNewCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetStockQueryByKeyNewCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetStockQueryByKeyNewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetBranchAreaCompletedEventHandler(object sender, GetBranchAreaCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetBranchAreaCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetBranchAreaCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipCardInfoCompletedEventHandler(object sender, GetVipCardInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipCardInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipCardInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipCardDataCompletedEventHandler(object sender, GetVipCardDataCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipCardDataCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipCardDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipInfoCompletedEventHandler(object sender, GetVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckVipTypeIsValidCompletedEventHandler(object sender, CheckVipTypeIsValidCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckVipTypeIsValidCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckVipTypeIsValidCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckVipTypeIsValidByCardIdCompletedEventHandler(object sender, CheckVipTypeIsValidByCardIdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckVipTypeIsValidByCardIdCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckVipTypeIsValidByCardIdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipCardInfoByOthersCompletedEventHandler(object sender, GetVipCardInfoByOthersCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipCardInfoByOthersCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipCardInfoByOthersCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardUpdatePassCompletedEventHandler(object sender, SavCardUpdatePassCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardUpdatePassCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardUpdatePassCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetGoodsByVipCompletedEventHandler(object sender, GetGoodsByVipCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetGoodsByVipCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetGoodsByVipCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void AddScoreCompletedEventHandler(object sender, AddScoreCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class AddScoreCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddScoreCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetValueTendByVipNoCompletedEventHandler(object sender, GetValueTendByVipNoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetValueTendByVipNoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetValueTendByVipNoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void CheckDelTendVipCompletedEventHandler(object sender, CheckDelTendVipCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class CheckDelTendVipCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckDelTendVipCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void UpTendVipInfoCompletedEventHandler(object sender, UpTendVipInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class UpTendVipInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpTendVipInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetVipPayPointCompletedEventHandler(object sender, GetVipPayPointCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetVipPayPointCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVipPayPointCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void InserGoodsFlowCompletedEventHandler(object sender, InserGoodsFlowCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class InserGoodsFlowCompletedEventArgs : AsyncCompletedEventArgs {
        internal InserGoodsFlowCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtByRMBCompletedEventHandler(object sender, SavCardAddAmtByRMBCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtByRMBCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtByRMBCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtByRMBForWeightCompletedEventHandler(object sender, SavCardAddAmtByRMBForWeightCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtByRMBForWeightCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtByRMBForWeightCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtByRMB1CompletedEventHandler(object sender, SavCardAddAmtByRMB1CompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtByRMB1CompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtByRMB1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtSPayCompletedEventHandler(object sender, SavCardAddAmtSPayCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtSPayCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtSPayCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtSPayNewCompletedEventHandler(object sender, SavCardAddAmtSPayNewCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtSPayNewCompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtSPayNewCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void PaySendGWQAmtCompletedEventHandler(object sender, PaySendGWQAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class PaySendGWQAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal PaySendGWQAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void SavCardAddAmtByRMB2CompletedEventHandler(object sender, SavCardAddAmtByRMB2CompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class SavCardAddAmtByRMB2CompletedEventArgs : AsyncCompletedEventArgs {
        internal SavCardAddAmtByRMB2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetRechargeSentAmtCompletedEventHandler(object sender, GetRechargeSentAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetRechargeSentAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetRechargeSentAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetRechargeSentAccCompletedEventHandler(object sender, GetRechargeSentAccCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetRechargeSentAccCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetRechargeSentAccCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetRechargeSentCntCompletedEventHandler(object sender, GetRechargeSentCntCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetRechargeSentCntCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetRechargeSentCntCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetRechargeSentAmtAllInfoCompletedEventHandler(object sender, GetRechargeSentAmtAllInfoCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetRechargeSentAmtAllInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetRechargeSentAmtAllInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSavingGrantCompletedEventHandler(object sender, GetSavingGrantCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSavingGrantCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSavingGrantCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    [GeneratedCode("System.Web.Services", "4.0.30319.18408")]
    public delegate void GetSavAmtCompletedEventHandler(object sender, GetSavAmtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.18408"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetSavAmtCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetSavAmtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }
}
