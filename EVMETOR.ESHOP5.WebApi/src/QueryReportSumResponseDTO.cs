/*
 * Carries a report summary response on BaseResponseDTO: the record count in total and one TReport
 * instance holding the summed values.
 */
namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 报表汇总查询结果
    /// </summary>
    public class QueryReportSumResponseDTO<TReport> : BaseResponseDTO where TReport : new()
    {
        
        public QueryReportSumResponseDTO()
        {   
            // Set at construction, so row is not null unless a caller later assigns null.
            this.row = new TReport();
        }

        /// <summary>
        /// 记录总数
        /// </summary>
        public int total { get; set; }

        /// <summary>
        /// 记录合计
        /// </summary>
        public TReport row { get; set; }
    }
}
