using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// 商品价格服务
    /// </summary>
    public interface IPriceService
    {
        /// <summary>
        /// 门店价格：priceType "0" 进价，"1" 批发价，"2" 售价，"3" 配送价，"4" 会员价；
        /// 门店未设价格时取商品档案价格
        /// </summary>
        List<PriceDTO> GetItemPriceBase(List<string> itemNos, string branchNo, string priceType);
        /// <summary>门店(仓库)的移动加权平均成本</summary>
        List<PriceDTO> GetAvgCost(List<string> itemNos, string stockNo);
        /// <summary>配送价：按收货门店的配送价，未设置时取商品档案配送价</summary>
        List<PriceDTO> GetSchemePriceList(List<string> itemNos, string inBranchNo, string outBranchNo, string currBranchNo);
        /// <summary>商品自定义属性名称</summary>
        List<ProCodeDTO> GetProcodeName(List<string> itemNos);
    }
}
