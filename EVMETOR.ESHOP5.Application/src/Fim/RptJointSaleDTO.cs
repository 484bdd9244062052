using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One consignment sales line per branch, supplier and item, with its commission.
    /// </summary>
    public class RptJointSaleDTO : BaseReportDTO
    {
        /// <summary>
        /// 分店
        /// </summary>
        public  string branch_no { get; set; }	

        /// <summary>
        /// 厂商编号
        /// </summary>
        public  string  supcust_no { get; set; }	

        /// <summary>
        /// 厂商名称
        /// </summary>
        public  string supcust_name { get; set; }	
	  
        /// <summary>
        /// 商品编号
        /// </summary>
        public  string item_no { get; set; }	

        /// <summary>
        /// 商品名称
        /// </summary>
        public  string item_name { get; set; }	

       /// <summary>
        /// 条形码
        /// </summary>
        public  string item_subno { get; set; }	

       /// <summary>
        /// 规格
        /// </summary>
        public  string item_size { get; set; }	

       /// <summary>
        /// 销售数量
        /// </summary>
        public  decimal? sale_qty { get; set; }	
	
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal?  sale_amt { get; set; }	

	    /// <summary>
        /// 厂家销售
        /// </summary>
        public decimal? sup_ly_rate { get; set; }

        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? rate_amt { get; set; }

        /// <summary>
        /// Not included in any of the sums shown here.
        /// </summary>
        public string pay_flag { get; set; }
    }
}
