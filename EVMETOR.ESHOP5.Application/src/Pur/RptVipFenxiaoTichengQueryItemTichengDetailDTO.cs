/*
 * Detail report row type, declared partial, carrying a child_card_id string beside whatever
 * BaseReportDTO provides.
 */
using System.ComponentModel.DataAnnotations;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptVipFenxiaoTichengQueryItemTichengDetailDTO : BaseReportDTO
    {
        public string child_card_id { get; set; }
    }
}
