using System.ComponentModel;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 下拉框与柜组等的约定值
    /// </summary>
    public enum EConstVal
    {
        /// <summary>下拉框“全部”项</summary>
        [Description("全部")]
        DEFAULT_SELECT = -1,
        /// <summary>业务下拉框不选具体项时的“全部”</summary>
        [Description("全部")]
        DefaultNotAllBizCommonId = -1,
        [Description("全部")]
        ALL = -1,
        [Description("全部")]
        QUAN_BU = -1,
        /// <summary>未设置柜组</summary>
        [Description("未设置")]
        DEFAULT_NULL = 0,
        /// <summary>无效柜组（同未设置）</summary>
        [Description("未设置")]
        InvalidCounter = 0,
        /// <summary>按门店查询</summary>
        B = 2,
        /// <summary>零售缺省柜组编码</summary>
        [Description("缺省柜组")]
        零售DefaultCounterNo = 9999,
    }
}
