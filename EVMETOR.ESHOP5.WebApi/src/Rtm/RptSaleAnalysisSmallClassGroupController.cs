using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 小类销售分析（按品牌分组）
    /// </summary>
    public class RptSaleAnalysisSmallClassGroupController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// RptSaleAnalysisSmallClassGroupAppService 与门店小类报表的服务成员相同而缺行查询，用其全者。
        /// </summary>
        public RptSaleAnalysisSmallClassGroupController() : base(new RptSaleAnalysisSmallClassAppService()) { }
    }
}
