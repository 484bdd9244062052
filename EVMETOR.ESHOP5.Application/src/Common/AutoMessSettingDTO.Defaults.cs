/*
 * Gives default values to the send type, auto time and message supplier fields of the partial
 * message settings DTO.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class AutoMessSettingDTO
    {
        private string _send_type = "0";
        private string _auto_time = "5";
        public string saleSMS_sendbgTitem { get; set; }

        private string _mess_supplier = "NONE";




        /// <summary>
        /// 关怀消息发送时间periodtimeend
        /// </summary>
        public string vipCareSendEndTime { get; set; }

    }
}
