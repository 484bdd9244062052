/*
 * Adds trade_status and partner strings to what ReturnPayInfo carries.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class ReturnQueryInfo : ReturnPayInfo
    {
        public string trade_status { get; set; }
        public string partner { get; set; }
    }
}
