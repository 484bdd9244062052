namespace EVMETOR.ESHOP5.WebApi.Phone
{
    using System.Net.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Phone;
    using EVMETOR.ESHOP5.Application.Rpt;

    /// <summary>
    /// 日销售控制器
    /// </summary>
    public class MRptCashierBillController : BasePhoneReportController<MRptCashierBillDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptCashierBillController()
            : base(new MRptCashierBillAppservice())
        {
        }
    }
}
