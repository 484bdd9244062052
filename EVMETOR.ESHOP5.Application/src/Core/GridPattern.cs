namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 单据明细表格的录入方式（前台以名称传入，各名称按原样往返，故取值各不相同）
    /// </summary>
    public enum GridPattern
    {
        UnKnown = 0,
        /// <summary>标准：一行一个商品</summary>
        Standard = 1,
        /// <summary>横排尺码：一行一个商品颜色，尺码为列</summary>
        Horizontal = 2,
        /// <summary>扫描条码</summary>
        Scan = 3,
        /// <summary>按序列号</summary>
        SerialNumber = 4,
        /// <summary>统一规格</summary>
        UniformSpec = 5,
        /// <summary>按基本商品</summary>
        BaseProduct = 6,
        /// <summary>明细（按条码）</summary>
        Detail = 7,
        /// <summary>内部退货表格</summary>
        GridForInnerReturn = 8,
        /// <summary>合并属性表格</summary>
        MergeAttrGrid = 9,
        /// <summary>多选</summary>
        Multiple = 10,
        /// <summary>竖排尺码</summary>
        Vertical = 11,
        /// <summary>标准表格视图</summary>
        StandardTableView = 12,
        /// <summary>按零售价折让</summary>
        retailPriceRebate = 13,
        /// <summary>条码</summary>
        barCode = 14,
        /// <summary>竖排条码</summary>
        V_BarCode = 15,
        Pattern1 = 16,
        StandardPattern = 17,
        standard = 18,
        HorizontalPattern = 19,
        Horizontally = 20,
        DetailPattern = 21,
        标准模式 = 22,
        横向模式 = 23,
        详细模式 = 24,
        类Excel = 25,
        表格 = 26
    }
}
