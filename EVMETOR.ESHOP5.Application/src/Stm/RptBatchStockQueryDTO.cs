/*
 * Row shape of the batch stock report built by RptBatchStockQueryAppService; its stock_qty
 * property is the column named in that service's SUM(stock_qty) summary.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBatchStockQueryDTO : BaseReportDTO
    {

        public string item_no
        {
            get;
            set;
        }

        public string branch_no { get; set; }

        public string branch_name { get; set; }


        public string sheet_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        /// <summary>
        /// The service matches the barcode filter with wildcards on both sides.
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 当前库存量
        /// </summary>
        public decimal? stock_qty { get; set; }


        /// <summary>
        /// 生产日期
        /// </summary>
        public string produce_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public string valid_date { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

    }
}
