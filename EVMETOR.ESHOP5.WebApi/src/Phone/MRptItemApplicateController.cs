namespace EVMETOR.ESHOP5.WebApi.Phone
{
    using System.Net.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Phone;

    /// <summary>
    /// 商品申购获赠统计首页
    /// </summary>
    public class MRptItemApplicateController : BasePhoneReportController<MRptItemApplicateDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptItemApplicateController() : base(new MRptItemApplicateAppService())
        {
        }
    }
}
