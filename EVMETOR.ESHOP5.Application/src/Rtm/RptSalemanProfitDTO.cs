using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanProfitDTO:BaseReportDTO
    {
        /// <summary>
        ///门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        ///门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 仓库编号
        /// </summary>
        public string ck_branch_no { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string ck_branch_name { get; set; }
        
        /// <summary>
        ///导购编码
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        ///导购名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        ///销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        ///销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        ///毛利
        /// </summary>
        public decimal? sale_profit { get; set; }
        /// <summary>
        ///毛利率
        /// </summary>
        public decimal? avg_pre
        {
            // Profit divided by sales amount. For 30 / 200 it gives 0.15. A zero amount returns 0
            // rather than throwing, and a null on either side gives null.
            get
            {
                if (sale_amt==0&&sale_amt.HasValue)
                {
                    return 0;
                }
                else
                {
                   return  sale_profit / sale_amt;
                }
            }
            
        }
}
}
