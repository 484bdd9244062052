using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Gift settings for one card_type in three parallel blocks: New for card opening, Birth for
    /// birthdays, Recom for referrals. Each block pairs a string switch with a coupon list, an
    /// amount and an account value. The switches are strings, not booleans, so their accepted
    /// values are set by whatever code reads them. Amounts, account values and Birth_send_day are
    /// nullable, so an unset setting stays distinct from 0.
    /// </summary>
    public class VipNormalMarketingsetDTO : BaseEntityDTO
    {
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 开卡赠券设置
        /// </summary>
        public string New_chk_giftcert { get; set; }
        /// <summary>
        /// 开卡赠券类型
        /// </summary>
        public List<VipNormalCertDTO> New_gift_type { get; set; }

        /// <summary>
        /// 赠送金额设置
        /// </summary>
        public string New_chk_amt { get; set; }
        /// <summary>
        /// 赠送智能金额
        /// </summary>
        public decimal? New_amt { get; set; }

        /// <summary>
        /// 赠送账单设置
        /// </summary>
        public string New_chk_acc { get; set; }
        /// <summary>
        /// 赠送账户
        /// </summary>
        public decimal? New_acc_num { get; set; }

        /// <summary>
        /// 生日赠送提前量
        /// </summary>
        public decimal? Birth_send_day { get; set; }

        /// <summary>
        /// 生日赠券设置
        /// </summary>
        public string Birth_chk_giftcert { get; set; }
        /// <summary>
        /// 生日赠券类型
        /// </summary>
        public List<VipNormalCertDTO> Birth_gift_type { get; set; }

        /// <summary>
        /// 赠送金额设置
        /// </summary>
        public string Birth_chk_amt { get; set; }
        /// <summary>
        /// 赠送智能金额
        /// </summary>
        public decimal? Birth_amt { get; set; }
        /// <summary>
        /// 赠送账单设置
        /// </summary>
        public string Birth_chk_acc { get; set; }
        /// <summary>
        /// 赠送账户
        /// </summary>
        public decimal? Birth_acc_num { get; set; }


        /// <summary>
        ///  推荐赠券设置
        /// </summary>
        public string Recom_chk_giftcert { get; set; }
        /// <summary>
        /// 推荐赠券类型
        /// </summary>
        public List<VipNormalCertDTO> Recom_gift_type { get; set; }
        /// <summary>
        /// 赠送金额设置
        /// </summary>
        public string Recom_chk_amt { get; set; }
        /// <summary>
        /// 赠送智能金额
        /// </summary>
        public decimal? Recom_amt { get; set; }
        /// <summary>
        /// 赠送账单设置
        /// </summary>
        public string Recom_chk_acc { get; set; }
        /// <summary>
        /// 赠送账户
        /// </summary>
        public decimal? Recom_acc_num { get; set; }


        /// <summary>
        /// 录入日期
        /// </summary>
        public DateTime? Oper_date { get; set; }
        /// <summary>
        /// 录入人ID
        /// </summary>
        public string Oper_id { get; set; }


    }

    /// <summary>
    /// One coupon entry in a gift list. cert_code identifies the coupon type, and cert_type holds
    /// only its display name. send_num is a nullable decimal, so neither a missing quantity nor a
    /// fractional one is rejected by this type.
    /// </summary>
    public class VipNormalCertDTO: BaseEntityDTO
    {
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 优惠券类型编码
        /// </summary>
        public string cert_code { get; set; }
         /// <summary>
         /// 优惠券类型名称
         /// </summary>
        public string cert_type { get; set; }

        /// <summary>
        ///面额
        /// </summary>
        public decimal? cert_amt { get; set; }

        /// <summary>
        /// 赠送方式
        /// </summary>
        public string send_type { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_num { get; set; }
    }
}
