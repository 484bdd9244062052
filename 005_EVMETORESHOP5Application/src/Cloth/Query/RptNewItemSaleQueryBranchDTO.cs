namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    // 商品销售分析报表dto（包括特殊的门店）
    public class RptNewItemSaleQueryBranchDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// Per-store row of the new-item sales report. It has the same item, barcode, colour, size
        /// and quantity fields as RptNewItemSaleQueryDTO, plus the branch columns.
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public string item_brandCode { get; set; }
        public string item_brand { get; set; }
        public string item_clsno { get; set; }

        public string item_barcode { get; set; }

        public string color_code { get; set; }

        public string size_code { get; set; }

        public decimal pos_qty { get; set; }

        /// <summary>
        /// The grid column control removes pos_amt and wm_amt for operators without the sale-amount
        /// price right.
        /// </summary>
        public decimal pos_amt { get; set; }

        public decimal wm_qty { get; set; }

        public decimal wm_amt { get; set; }

        public decimal stock_qty { get; set; }


    }
}
