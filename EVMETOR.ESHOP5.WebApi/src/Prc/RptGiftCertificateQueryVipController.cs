/*
 * Serves the gift voucher statistics grouped by member; every action comes from
 * BaseReportController working over a new RptGiftCertificateQueryVipAppService.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Prc;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Prc
{
    /// <summary>
    /// 赠送购物券统计表(按会员)
    /// </summary>
    public class RptGiftCertificateQueryVipController : BaseReportController<RptGiftCertificateQueryVipDTO>
    {
        public RptGiftCertificateQueryVipController() : base(new RptGiftCertificateQueryVipAppService()) { }


    }
}
