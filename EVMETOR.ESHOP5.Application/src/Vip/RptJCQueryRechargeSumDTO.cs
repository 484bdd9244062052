using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    // 自动生成类
    public class RptJCQueryRechargeSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 顾客卡号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 顾客姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 项目类别
        /// </summary>
        public string server_id { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string server_name { get; set; }
        /// <summary>
        /// 充值次数
        /// </summary>
        public string tot_num { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? tot_money { get; set; }
        /// <summary>
        /// 实际金额
        /// </summary>
        public decimal? real_money { get; set; }
        /// <summary>
        /// 项目类型code
        /// </summary>
        public string server_type_code { get; set; }
    }
}
