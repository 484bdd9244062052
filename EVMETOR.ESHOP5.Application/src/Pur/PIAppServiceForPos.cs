/*
 * Specializes the purchase-in application service for POS use by giving each instance its own
 * PIValidatorForPos validator.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单应用服务
    /// </summary>
    public partial class PIAppServiceForPos : PIAppService
    {
        private PIValidatorForPos _sheetVal = new PIValidatorForPos();




    }
}
