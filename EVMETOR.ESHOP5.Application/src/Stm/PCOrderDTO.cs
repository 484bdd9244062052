namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘赢单
    /// </summary>
    public class PCOrderDTO
    {
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 盘赢时间
        /// </summary>        
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public System.DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核标志
        /// </summary>
        public string approved { get; set; }
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 总店验收标识
        /// </summary>
        public string branch_flag { get; set; }
        /// <summary>
        /// 总店验收标识名称
        /// </summary>
        public string flag_name { get; set; }
        /// <summary>
        /// 盘赢方式
        /// </summary>
        public string import_flag { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

    }
}
