using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.DCM.Implement
{
    /// <summary>
    /// DO 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class DOSetting : BaseSetting, IDOSetting
    {
        public bool DcmInOut()
        {
            return Flag("dcm_in_out");
        }

        public bool TransApprArea()
        {
            return Flag("do_trans_appr_area");
        }

        public bool TransApprHQ()
        {
            return Flag("do_trans_appr_hq");
        }

        public bool IgnoreItemBatch()
        {
            return Flag("do_ignore_item_batch");
        }

        public bool InOnlyOne()
        {
            return Flag("do_in_only_one");
        }

        public bool AreaDcmInOut()
        {
            return Flag("do_area_dcm_in_out");
        }

        public bool DoCheck()
        {
            return Flag("do_check");
        }

        public bool DcmFastIn()
        {
            return Flag("do_dcm_fast_in");
        }

        public bool TransOutBySend()
        {
            return Flag("do_trans_out_by_send");
        }

        public bool TransOutBySheet()
        {
            return Flag("do_trans_out_by_sheet");
        }

        public bool TransOutType()
        {
            return Flag("do_trans_out_type");
        }

        public bool NoPriceWarning()
        {
            return Flag("do_no_price_warning");
        }

        public bool AutoCalcPrice()
        {
            return Flag("do_auto_calc_price");
        }

        public bool DOCanStopSheet()
        {
            return Flag("do_can_stop_sheet");
        }

        public bool TransferInChainStores()
        {
            return Flag("do_transfer_in_chain_stores");
        }

        public bool CurStockDisplay()
        {
            return Flag("do_cur_stock_display");
        }

        public bool TargetStockDisplay()
        {
            return Flag("do_target_stock_display");
        }

        public bool DoSheetVipprice()
        {
            return Flag("do_sheet_vipprice");
        }
    }

    /// <summary>
    /// DI 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class DISetting : BaseSetting, IDISetting
    {
        public bool TransApprArea()
        {
            return Flag("di_trans_appr_area");
        }

        public bool TransApprHQ()
        {
            return Flag("di_trans_appr_hq");
        }

        public bool TransInBySheet()
        {
            return Flag("di_trans_in_by_sheet");
        }

        public bool TransInBySend()
        {
            return Flag("di_trans_in_by_send");
        }

        public bool TransSheetApp()
        {
            return Flag("di_trans_sheet_app");
        }

        public bool TransInProduceDifferenceForOther()
        {
            return Flag("di_trans_in_produce_difference_for_other");
        }
    }

    /// <summary>
    /// AP 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class APSetting : BaseSetting, IAPSetting
    {
        public bool TransApprArea()
        {
            return Flag("ap_trans_appr_area");
        }

        public bool TransApprHQ()
        {
            return Flag("ap_trans_appr_hq");
        }

        public bool OnlyShowAreaBranch()
        {
            return Flag("ap_only_show_area_branch");
        }

        public bool TransferInChainStores()
        {
            return Flag("ap_transfer_in_chain_stores");
        }
    }

    /// <summary>
    /// DY 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class DYSetting : BaseSetting, IDYSetting
    {
        public bool DYqty()
        {
            return Flag("DYqty");
        }

        public bool CurStockDisplay()
        {
            return Flag("dy_cur_stock_display");
        }

        public bool TargetStockDisplay()
        {
            return Flag("dy_target_stock_display");
        }

        public bool ChangeSheetPrice()
        {
            return Flag("dy_change_sheet_price");
        }

        public int QueryDayRange()
        {
            return Number("dy_query_day_range", 31);
        }

        public bool AllowBranchDeliveryHeaderSBuying()
        {
            return Flag("dy_allow_branch_delivery_header_s_buying");
        }

        public bool AllowBranchHeaderSBuying()
        {
            return Flag("dy_allow_branch_header_s_buying");
        }

        public bool OnlyShowAreaBranch()
        {
            return Flag("dy_only_show_area_branch");
        }
    }

    /// <summary>
    /// MD 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class MDSetting : BaseSetting, IMDSetting
    {
        public bool DcmFastIn()
        {
            return Flag("md_dcm_fast_in");
        }

        public bool DcmInOut()
        {
            return Flag("dcm_in_out");
        }

        public bool NoPriceWarning()
        {
            return Flag("md_no_price_warning");
        }

        public bool TransApprArea()
        {
            return Flag("md_trans_appr_area");
        }

        public bool TransApprHQ()
        {
            return Flag("md_trans_appr_hq");
        }
    }

    /// <summary>
    /// TA 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class TASetting : BaseSetting, ITASetting
    {
        public bool SaleToTryApprHQ()
        {
            return Flag("ta_sale_to_try_appr_hq");
        }
    }
}
