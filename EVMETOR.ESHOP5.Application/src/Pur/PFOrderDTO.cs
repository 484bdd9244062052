using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进价订单DTO
    /// </summary>
    public class PFOrderDTO
    {
        /// <summary>
        /// 进价单单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 是否删除
        /// </summary>
        public bool stop_flag { get; set; }
        /// <summary>
        /// 门店信息
        /// </summary>
        public string branch_list { set; get; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 经办人名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
