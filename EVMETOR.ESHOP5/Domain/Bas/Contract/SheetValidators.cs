using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// 商品在门店的现行价格
    /// </summary>
    public class PXPriceDTO
    {
        public string item_no { get; set; }
        public decimal? price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
    }

    /// <summary>
    /// PX 单据校验
    /// </summary>
    public interface IPXValidator : ISheetValidator<t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>商品在门店的现行价格：门店价格(t_pc_branch_price)优先，否则取商品档案价格；批发价 1-8 取商品档案</summary>
        List<PXPriceDTO> GetPXPriceList(List<string> itemNos, string branchNo);
    }
}
