namespace EVMETOR.ESHOP5.WebApi.Phone
{
    using System.Net.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Phone;

    /// <summary>
    /// 月销售汇总
    /// </summary>
    public class MRptMonthSaleSumController : BasePhoneReportController<MRptMonthSaleSumDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptMonthSaleSumController()
            : base(new MMRptMonthSaleSumAppservice())
        {
        }
    }
}
