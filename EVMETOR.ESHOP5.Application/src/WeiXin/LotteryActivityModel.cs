/*
 * Shapes lottery data: an activity with its named prize items, and a report row for a lottery
 * entry tied to a sale flow, a card and a branch. The report row turns its upload_flag code into a
 * display label through UploadStatus.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class LotteryActivityDTO
    {
        public string activityAgg { get; set; }
        public string activityName { get; set; }
        public List<LItemDTO> prizeItems { get; set; }
    }
    public class LItemDTO
    {
        public string prizeItemAgg { get; set; }
        public string name { get; set; }
    }

    public class LotteryLossDTO : BaseReportDTO
    {
        public decimal flow_id { get; set; }
        public string unique_no { get; set; }
        public string flow_no { get; set; }
        public string card_id { get; set; }
        public string branch_no { get; set; }
        public long lottery_activity_id { get; set; }
        public int git_value { get; set; }
        public decimal order_amount { get; set; }
        public string upload_flag { get; set; }
        public DateTime? created_time { get; set; }
        public DateTime? updated_time { get; set; }

        /// <summary>
        /// Display names carried alongside the card and branch numbers above; nothing in this class
        /// fills them.
        /// </summary>
        public string vip_name { get; set; }
        public string branch_name { get; set; }

        /// <summary>
        /// Only the exact codes "0", "1" and "2" get labels; null or any other value returns an
        /// empty string.
        /// </summary>
        public string UploadStatus
        {
            get
            {
                switch (upload_flag)
                {
                    case "0":
                        return "未上传";
                    case "1":
                        return "已上传";
                    case "2":
                        return "已失效";
                    default:
                        return string.Empty;
                }
            }
        }

    }
}
