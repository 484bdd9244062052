namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 云报表查询的系统控制字段：分页、排序与登录信息，对应存储过程的系统参数
    /// </summary>
    public class ReportQueryParam
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        /// <summary>起始行号（@begin）</summary>
        public int BeginIndex { get; set; }
        /// <summary>结束行号（@end）</summary>
        public int EndIndex { get; set; }
        /// <summary>排序字段（@sort）</summary>
        public string SortField { get; set; }
        /// <summary>排序方向（@order）</summary>
        public string OrderType { get; set; }
        public string LoginOperId { get; set; }
        public string LoginBranchNo { get; set; }
        public string LoginBranchTradeType { get; set; }
        public string LoginBranchArea { get; set; }
        public bool IsAreaManager { get; set; }
    }
}
