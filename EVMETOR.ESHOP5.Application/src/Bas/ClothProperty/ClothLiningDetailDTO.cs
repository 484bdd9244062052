using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 吊牌厚度详情DTO
    /// </summary>
    public class ClothLiningDetailDTO : BaseEntityDTO
    {
        /// <summary>吊牌厚度编码
        /// 
        /// </summary>
        public string lining_id { get; set; }

        /// <summary>吊牌厚度名称
        /// 
        /// </summary>
        public string lining_name { get; set; }

        /// <summary>备注
        /// 
        /// </summary>
        public string memo { get; set; }

        /// <summary>最后操作人代码
        /// 
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>最后操作人姓名
        /// 
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>操作日期
        /// 
        /// </summary>
        public DateTime oper_date { get; set; }
    }
}
