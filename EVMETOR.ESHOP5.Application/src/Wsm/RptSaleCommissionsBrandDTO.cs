using System.Web;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 总店提成数据传输对象
    /// </summary>
    public class RptSaleCommissionsBrandDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 业务员
        /// </summary>
        public string order_man
        {
            // Grouping key; oper_name is derived from it by dbo.fn_get_oper_name.
            get;
            set;
        }

        /// <summary>
        /// 业务员名称
        /// </summary>
        public string oper_name
        {
            get;
            set;
        }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand
        {
            get;
            set;
        }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name
        {
            // Holds the brand code itself when no brand row matches.
            get;
            set;
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sum_money
        {
            // Signed by db_no, so a group with more returns than sales is negative.
            get;
            set;
        }
        
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? dpfm_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? profit_amt
        {
            get;
            set;
        }
    }
}
