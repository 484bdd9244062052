namespace EVMETOR.ESHOP5.WebApi.Phone
{
    using System.Net.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Rpt;
    using EVMETOR.ESHOP5.Application.Phone;

    /// <summary>
    /// 配货报表控制器
    /// </summary>
    public class MRptGoodSalesOrderController : BasePhoneReportController<MRptGoodSalesOrderDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptGoodSalesOrderController()
            : base(new MRptGoodSalesOrderAppservice())
        {
        }
    }
}
