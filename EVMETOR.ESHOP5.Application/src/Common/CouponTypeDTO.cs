namespace EVMETOR.ESHOP5.Application.Common
{
   /// <summary>
   /// FaceValue and cert_amt are nullable so coupon types without an amount map as null instead of
   /// 0.
   /// </summary>
   public class CouponTypeDTO
    {
        /// <summary>
        /// 券类型
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 面值
        /// </summary>
        public decimal? FaceValue { get; set; }
        /// <summary>
        /// 核销金额
        /// </summary>
        public decimal? cert_amt { get; set; }
    }
}
