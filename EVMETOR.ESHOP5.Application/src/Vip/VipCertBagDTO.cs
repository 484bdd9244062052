/*
 * Plain data carriers for coupon bags, holding no logic. VipCertBagDTO is the bag header,
 * including the operator's display name. VipCertBagDetailDTO repeats that header without the name
 * and adds a list of VipCertBagCodeDTO lines, each giving a coupon code, type, amount and
 * quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipCertBagDTO : BaseEntityDTO
    {
        public string certbags_id { get; set; } // 券包ID
        public string certbags_name { get; set; } // 券包名称
        public decimal? certbags_price { get; set; } // 券包售价
        public string memo { get; set; } // 备注
        public string status { get; set; } // 状态
        public string oper_id { get; set; } // 制单人
        public string oper_name { get; set; } // 制单人名称
        public DateTime? oper_date { get; set; } // 制单日期
    }


    public class VipCertBagDetailDTO : BaseEntityDTO
    {
        public string certbags_id { get; set; } // 券包ID
        public string certbags_name { get; set; } // 券包名称
        public decimal? certbags_price { get; set; } // 券包售价
        public string memo { get; set; } // 备注
        public string status { get; set; } // 状态
        public string oper_id { get; set; } // 制单人
        public DateTime? oper_date { get; set; } // 制单日期
        /// <summary>
        /// Holds the coupon lines of the bag; nothing here sets it, so it stays null unless it is
        /// supplied.
        /// </summary>
        public List<VipCertBagCodeDTO> detail { get; set; }
    }

    /// <summary>
    /// Unlike the two header types, this type does not derive from BaseEntityDTO.
    /// </summary>
    public class VipCertBagCodeDTO
    {
        public string cert_code { get; set; } // 券种代码
        public string cert_type { get; set; } // 券种类型
        public decimal? cert_amt { get; set; } // 金额
     	public decimal? cert_num { get; set; } // 数量
    }

}
