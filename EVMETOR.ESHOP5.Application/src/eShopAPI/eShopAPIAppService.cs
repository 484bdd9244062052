/*
 * Declares an API application service with no members beyond BaseAppService.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class eShopAPIAppService : BaseAppService
    {
    }
}
