/*
 * Report row for one lottery win. It holds the activity, record and card ids, the prize, and the
 * cash-out and delivery fields, all as strings except the numeric cashStatus. Three read-only
 * properties turn these raw codes into display text.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class LWinningRecordDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string id { get; set; }

        public string activityId { get; set; }
        public string lotteryActivityId { get; set; }
        public string lotteryRecordId { get; set; }

        public string cardId { get; set; }
        public int cashStatus { get; set; }
        public string cashTime { get; set; }
        public string prizeItemName { get; set; }
        public string prizeValue { get; set; }
        public string userPhone { get; set; }
        public string createdTime { get; set; }
        public string deliveryType { get; set; }
        public string receiverName { get; set; }
        public string receiverPhone { get; set; }
        public string receiverAddresss { get; set; }

        /// <summary>
        /// Maps cashStatus 1 and 2 to fixed labels; 0 or any other value shows as an empty string.
        /// </summary>
        public string CashStatusName
        {
            get
            {
                switch (cashStatus)
                {
                    case 1:
                        return "已兑奖";
                    case 2:
                        return "未兑奖";
                    default:
                        return String.Empty;
                }
            }
        }
        /// <summary>
        /// Compares deliveryType as a string, so only exactly "2", "3" or "4" get their labels;
        /// null, empty or any other code, such as "1", gets the default label.
        /// </summary>
        public string DeliveryTypeName
        {
            get
            {
                switch (deliveryType)
                {
                    case "2":
                        return "门店自提";
                    case "3":
                        return "送货上门";
                    case "4":
                        return "门店自提+送货上门";
                    default:
                        return "无";
                }
            }
        }

        /// <summary>
        /// Joins name and phone with a space, then puts the address on a new line. Null parts
        /// become empty text, so with no name or phone the first line is a single space.
        /// </summary>
        public string ReceiverInfo
        {
            get
            {
                return string.Format("{0} {1}{2}{3}", receiverName, receiverPhone, Environment.NewLine, receiverAddresss);
            }
        }

        public string CashTimeString { get; set; }
        public string CreatedTimeString { get; set; }
    }
}
