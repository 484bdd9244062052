namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 营业员DTO
    /// </summary>
    public class OperDTO
    {
        #region 营业员主键
        /// <summary>
        /// 营业员主键
        /// </summary>
        public string id { get; set; }
        #endregion

        #region 营业员姓名
        /// <summary>
        /// 营业员姓名
        /// </summary>
        public string name { get; set; }
        #endregion

        #region 营业员手机
        /// <summary>
        /// 营业员手机
        /// </summary>
        public string mobile { get; set; }
        #endregion
    }
}
