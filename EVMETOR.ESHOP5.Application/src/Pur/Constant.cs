namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单据操作的常量
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// 操作结果：失败为 0（与商品校验返回的个数 0 一致），成功为 1
        /// </summary>
        public enum OpResult
        {
            Fail = 0,
            SUCCESS = 1
        }
    }
}
