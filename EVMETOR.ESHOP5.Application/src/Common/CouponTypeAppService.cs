/*
 * Maps a coupon type code held in a DTO's name to its display name.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 优惠券应用服务类
    /// </summary>
    public partial class CouponTypeAppService : BaseAppService
    {        
        /// <summary>
        /// 券类型名称转换方法
        /// </summary>
        /// <param name="u"></param>
        private static void FormatDTO(CouponTypeDTO u)
        {
            // The name is trimmed before the compare, so " 1 " becomes "领用券". Any code other than
            // 0, 1 or 2 becomes "未知券类型".
            u.name = (u.name.Trim() == "0" ? "代金券" : (u.name.Trim() == "1" ? "领用券" : (u.name.Trim() == "2" ? "折扣券" : "未知券类型")));
             
        }
    }
}
