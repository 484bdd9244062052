/*
 * Holds one SMS recipient: mobile number, card id and member name.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SMSVipInfo
    {
        public string Mobile { get; set; }
        public string CardId { get; set; }

        public string VipName { get; set; }
    }
}
