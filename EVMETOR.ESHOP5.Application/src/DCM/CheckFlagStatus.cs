namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 盘点单审核状态
    /// </summary>
    public class CheckFlagStatus
    {
        /// <summary>
        /// 未审核
        /// </summary>
        public static readonly string NotCheck = "0";

        /// <summary>
        /// 已审核
        /// </summary>
        public static readonly string Check = "1";

        /// <summary>
        ///　盘点中
        /// </summary>
        public static readonly string ChCheck = "2";
    }
}
