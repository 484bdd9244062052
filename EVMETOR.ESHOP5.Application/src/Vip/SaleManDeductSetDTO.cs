using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One tier of a commission plan: the deduct_rate is applied between start_goal and end_goal.
    /// </summary>
    public class SaleManDeductDetailDTO
    {
        public decimal flow_id { get; set; }
        /// <summary>
        /// 业务人员
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 提成方案工号
        /// </summary>
        public string deduct_no { get; set; }
        /// <summary>
        /// 起始目标值
        /// </summary>
        public decimal? start_goal { get; set; }
        /// <summary>
        /// 截至目标值
        /// </summary>
        public decimal? end_goal { get; set; }
        /// <summary>
        /// 提成比例
        /// </summary>
        public decimal? deduct_rate { get; set; }
    }

    public class SaleManDeductDTO : BaseEntityDTO
    {
        public SaleManDeductDTO()
            : base()
        {
            // Both lists start empty rather than null, so callers can add rows to a new object
            // without checking.
            this.deduct_master = new List<SaleManDeductSetDTO>();
            this.deduct_detail = new List<SaleManDeductDetailDTO>();
        }
        /// <summary>
        /// 销售人员工号
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 营业点
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 激励方案
        /// </summary>
        public List<SaleManDeductSetDTO> deduct_master { get; set; }
        /// <summary>
        /// These are the tier rows. Each one carries its own sale_id and deduct_no.
        /// </summary>
        public List<SaleManDeductDetailDTO> deduct_detail { get; set; }

    }

    public class SaleManDeductSetDTO
    {
        public decimal flow_id { get; set; }
        /// <summary>
        /// 工号
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 提成方案工号
        /// </summary>
        public string deduct_no { get; set; }
        /// <summary>
        /// 提成方案名称
        /// </summary>
        public string deduct_name { get; set; }
        /// <summary>
        /// 取值方式
        /// </summary>
        public string deduct_way { get; set; }
        /// <summary>
        /// 是否分阶段
        /// </summary>
        public string ladder_flag { get; set; }
        /// <summary>
        /// 方案备注
        /// </summary>
        public string memo { get; set; }

    }

}
