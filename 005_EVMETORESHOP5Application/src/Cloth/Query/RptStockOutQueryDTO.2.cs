namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    // 门店商品缺货报表dto
    public class RptStockOutQueryDTO : Core.BaseReportDTO
    {
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string color_name { get; set; }
        
        public string size_name { get; set; }

        public string branch_no { get; set; }
        
        public string branch_name { get; set; }

        public string item_name { get; set; }

        public string item_barcode { get; set; }

        public string item_size { get; set; }

        public string item_brand { get; set; }

        /// <summary>
        /// Nullable, so a row without a stock value still maps. The report's summary row totals
        /// this column.
        /// </summary>
        public decimal? stock_qty { get; set; }


    }
}
