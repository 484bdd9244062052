namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    using System.Net.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Rpt;
    using EVMETOR.ESHOP5.WebApi;

    /// <summary>
    /// 业务员计划执行对比接口
    /// </summary>
    public class MRptSaleManPlanAnalysisController : BasePhoneReportController<MRptSaleManPlanAnalysissDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptSaleManPlanAnalysisController() : base(new MRptSaleManPlanAnalysisAppservice())
        {
        }
    }
}
