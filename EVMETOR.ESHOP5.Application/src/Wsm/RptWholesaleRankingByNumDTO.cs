using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// One row per customer, and the same shape carries the sum row. Property names must match the
    /// SQL column aliases.
    /// </summary>
    public class RptWholesaleRankingByNumDTO : BaseReportDTO
    {
        ///<summary>
        ///客户编码
        ///</summary>		
        public string supcust_no
        {
            get;
            set;
        }

        ///<summary>
        ///客户名称
        ///</summary>		
        public string sup_name
        {
            get;
            set;
        }

        ///<summary>
        ///销售数量
        ///</summary>		
        public decimal? sub_qty
        {
            // Net quantity: sales plus delivered minus returns and returned deliveries. This is
            // the ranking key.
            get;
            set;
        }

        ///<summary>
        ///销售额
        ///</summary>		
        public decimal? sml_amt
        {
            get;
            set;
        }

        ///<summary>
        ///销售额（去掉税）
        ///</summary>		
        public decimal? sub_amt_tax
        {
            get;
            set;
        }

        ///<summary>
        ///税额
        ///</summary>		
        public decimal? total_tax
        {
            get;
            set;
        }

        ///<summary>
        ///销售数量
        ///</summary>		
        public decimal? real_qty
        {
            // Counts SO rows only, unlike sub_qty.
            get;
            set;
        }

        ///<summary>
        ///销售金额
        ///</summary>		
        public decimal? sub_amt
        {
            get;
            set;
        }

        ///<summary>
        ///退货数量
        ///</summary>		
        public decimal? return_qty
        {
            get;
            set;
        }

        ///<summary>
        ///退货金额
        ///</summary>		
        public decimal? return_amt
        {
            get;
            set;
        }

        ///<summary>
        ///送货商品数量
        ///</summary>		
        public decimal? send_qty
        {
            get;
            set;
        }

        ///<summary>
        ///送货商品金额
        ///</summary>		
        public decimal? send_amt
        {
            get;
            set;
        }

        ///<summary>
        ///成本金额
        ///</summary>		
        public decimal? cost_amt
        {
            get;
            set;
        }

        ///<summary>
        ///毛利
        ///</summary>		
        public decimal? avg_amt
        {
            // Gross profit: the signed line amount minus the signed cost.
            get;
            set;
        }

        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
    }
}
