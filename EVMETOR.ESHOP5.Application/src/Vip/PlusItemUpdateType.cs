namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 积分方案商品更新方式(pr_vip_plus_iteminfo_update 的 @update_type，按数值传入)
    /// </summary>
    public enum PlusItemUpdateType
    {
        /// <summary>审核后写入方案商品</summary>
        Insert = 0,
        /// <summary>终止整张方案</summary>
        Stop_Update = 1,
        /// <summary>单个方案商品生效后停止</summary>
        生效后停止 = 2
    }
}
