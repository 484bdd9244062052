namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// 下拉数据的类型（请求的 dataType 按成员名传）
    /// </summary>
    public enum EComboxType
    {
        /// <summary>季节</summary>
        year,
        /// <summary>柜组名称</summary>
        countername,
        /// <summary>大类</summary>
        itembigcls
    }
}
