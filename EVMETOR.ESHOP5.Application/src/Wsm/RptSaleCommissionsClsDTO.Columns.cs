using System.Web;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 总店提成数据传输对象
    /// </summary>
    public class RptSaleCommissionsClsDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 业务员
        /// </summary>
        public string order_man
        {
            // Grouping key together with item_clsno.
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
        /// 大类
        /// </summary>
        public string item_clsno
        {
            get;
            set;
        }
        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_clsname
        {
            // Falls back to the class code when no class row matches.
            get;
            set;
        }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sum_money
        {
            // Net of returns, so it can be negative.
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
