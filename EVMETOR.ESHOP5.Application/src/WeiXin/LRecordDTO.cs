/*
 * Report row holding a card id, a remark, and the created time as raw and display strings.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class LRecordDTO : Core.BaseReportDTO
    {
        public string cardId { get; set; }
        public string createdTime { get; set; }
        public string remark { get; set; }
        public string CreatedTimeString { get; set; }
    }
}
