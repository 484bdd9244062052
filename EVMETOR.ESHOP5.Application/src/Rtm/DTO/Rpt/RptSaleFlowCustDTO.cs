using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt
{
    /// <summary>
    /// 销售往来明细循环进度表 列表传输层对象
    /// </summary>
    public class RptSaleFlowCustDTO : RptSaleFlowDTO
    {
        /// <summary>
        /// 档案售价
        /// </summary>
        public decimal? price { get; set; }
    }
}
