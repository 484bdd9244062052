namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 商品查询的返回值：查到的商品个数，0 为没有数据（msg 给出原因），1 为唯一商品
    /// </summary>
    public static class QueryReturnCode
    {
        public const int NoData = 0;
        public const int SuccessSingle = 1;
    }
}
