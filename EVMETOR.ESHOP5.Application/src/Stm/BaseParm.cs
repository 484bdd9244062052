namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 查询商品子码库存的参数：商品与店仓
    /// </summary>
    public class BaseParm
    {
        public string item_no { get; set; }
        public string branch_no { get; set; }
    }
}
