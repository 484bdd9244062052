namespace EVMETOR.ESHOP5.Entity.Code
{
    /// <summary>
    /// 商品当前价格(本地)
    /// </summary>
    public partial class t_im_itempricenow_local
    {
        public string item_no { get; set; }
        public decimal? retail_price { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? nocontax_cost_price { get; set; }
        public string unit { get; set; }
    }
}
