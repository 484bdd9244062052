namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    // 商品销售分析报表dto
    public class RptNewItemSaleQueryDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// Row of the new-item sales report for all stores together.
        /// </summary>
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
        /// pos_amt and wm_amt are dropped from the grid for operators lacking the SaleAmt price
        /// right. The quantity columns are left in place.
        /// </summary>
        public decimal pos_amt { get; set; }

        public decimal wm_qty { get; set; }

        public decimal wm_amt { get; set; }

        public decimal stock_qty { get; set; }


    }
}
