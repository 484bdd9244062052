/*
 * Result row of the RT detail report, with property names matching the column aliases of its
 * query. status_type turns the stored order status code into a display label.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurRTQueryDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string order_status { get; set; }

        public string supcust_no { get; set; }
        public string sup_name { get; set; }

        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }

        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

        public string item_brand { get; set; }
        public string item_brandname { get; set; }

        /// <summary>
        /// Nullable amounts; the query returns isnull-wrapped values, and return_rate is 1.0 when
        /// the requested quantity is zero.
        /// </summary>
        public decimal? qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? qty2 { get; set; }
        public decimal? sub_amt2 { get; set; }
        public decimal? remain_qty { get; set; }
        public decimal? remain_amt { get; set; }

        public decimal? return_rate { get; set; }
        /// <summary>
        /// Codes "0" to "3" map to the labels below; any other value, including null, yields an
        /// empty string.
        /// </summary>
        public string status_type
        {
            get
            {
                switch (order_status)
                {
                    case "0": return "未处理";
                    case "1": return "部分处理";
                    case "2": return "已处理";
                    case "3": return "已终止";
                    default: return string.Empty;
                }
            }
        }

    }
}
