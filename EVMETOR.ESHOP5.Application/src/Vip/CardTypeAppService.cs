/*
 * Part of CardTypeAppService, built on BaseAppService, that holds a SysSettingService. That
 * service is created once per app service instance.
 */
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
   public partial class CardTypeAppService:BaseAppService
    {
        private SysSettingService _sysSetting = new SysSettingService();
    }
}
