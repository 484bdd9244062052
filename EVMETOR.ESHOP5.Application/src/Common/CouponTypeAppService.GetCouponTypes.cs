/*
 * Finds coupon types whose code or memo contains the keyword. Each match becomes a DTO whose name
 * is a label chosen from the trimmed cert_type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;


namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CouponTypeAppService : BaseAppService
    {
        public List<CouponTypeDTO> GetCouponTypes(string keyword)
        {
            return Repository.t_rm_giftcert_baseinfo.Where(u => u.cert_code.Contains(keyword) || u.memo.Contains(keyword)).Select(u => new CouponTypeDTO
            {
                id=u.cert_code,
                memo=u.memo,
                name=u.cert_type.Trim()=="0"?"代金券":u.cert_type.Trim()=="1"?"领用券":u.cert_type.Trim()=="2"?"折扣券":"未知券类型"
                
            }).ToList();
        }
    }
}
