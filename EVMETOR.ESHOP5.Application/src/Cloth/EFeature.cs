namespace EVMETOR.ESHOP5.Application.Cloth
{
    /// <summary>
    /// 经营特性：成员名为系统参数 t_sys_system.sys_var_id，值为页面上的特性类型(newItemType 0-2, oosTypeValue 3-4)
    /// </summary>
    public enum EFeature
    {
        /// <summary>新品1：按建档时间查看</summary>
        NewProductFeatureFirst = 0,
        /// <summary>新品2：按商品档案录入时间查看</summary>
        NewProductFeatureSecond = 1,
        /// <summary>新品3：按新品天数查看</summary>
        NewProductFeatureThird = 2,
        /// <summary>商品子码库存低于再订货点时为断色断码</summary>
        OutOfStockNumFeature = 3,
        /// <summary>商品子码库存为0时断色断码</summary>
        OutOfStockPerSetFeature = 4
    }
}
