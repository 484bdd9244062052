namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 业务单据列表行基类
    /// </summary>
    public class BaseBusinessOrderDTO
    {
        public string sheet_no { get; set; }
        public decimal? sheet_amt { get; set; }
    }
}
