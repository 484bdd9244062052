using System.Web;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 总店提成数据传输对象
    /// </summary>
    public class RptSaleCommissionsDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 业务员
        /// </summary>
        public string order_man
        {
            // Salesperson code; oper_name is derived from it.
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
        /// 单号
        /// </summary>
        public string sheet_no
        {
            get;
            set;
        }

        /// <summary>
        /// 业务类型
        /// </summary>
        public string trans_no
        {
            // Holds the label from the query, not the SO/RI code, and is empty for any other code.
            get;
            set;
        }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            get;
            set;
        }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            // NULL when no branch row has this branch_no.
            get;
            set;
        }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get;
            set;
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get;
            set;
        }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size
        {
            get;
            set;
        }
        /// <summary>
        /// 明细数量
        /// </summary>
        public decimal? real_qty
        {
            // Signed by db_no, so returns are negative.
            get;
            set;
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sum_money
        {
            get;
            set;
        }
        
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? dpfm_amt
        {
            // Quantity-based or amount-based, according to dpfm_type.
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

        /// <summary>
        /// 零售单价
        /// </summary>
        public decimal? price
        {
            // Part of the grouping key, so it is a single value per row.
            get;
            set;
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        public string work_date
        {
            // The first 10 characters of style 121, which is the date part only.
            get;
            set;
        }
    }
}
