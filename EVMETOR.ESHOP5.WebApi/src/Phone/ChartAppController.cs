/*
 * Declares three phone chart controllers that add no logic of their own: each constructor passes a
 * new application service for its report type to a generic base controller, which does all the
 * handling. The structure-analysis one derives from a different base than the other two.
 */
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi.Rpt;
using System.Web;


namespace EVMETOR.ESHOP5.WebApi.Phone
{
    /// <summary>
    /// 报表数据处理层
    /// </summary>
    public class MChartVipStructAnalysisController : BaseChartController<MChartVipStructAnalysisDTO>
    {
        public MChartVipStructAnalysisController()
            : base(new MChartVipStructAnalysisAppService())
        {

        }
    }


    /// <summary>
    /// Same pattern as the structure-analysis controller, but its base is the phone report
    /// controller.
    /// </summary>
    public class MChartTodaySalesController : BasePhoneReportController<MChartTodaySalesDTO>
    {
        public MChartTodaySalesController()
            : base(new MChartTodaySalesAppService())
        { 
        
        }
    }


    public class MChartCashierBillController : BasePhoneReportController<MChartCashierBillDTO>
    {
        public MChartCashierBillController()
            : base(new MChartCashierBillAppService())
        { 
        
        }
    }
}
