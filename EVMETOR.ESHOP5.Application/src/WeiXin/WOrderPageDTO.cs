/*
 * Two report classes with the same properties hold session and identity data for an order page.
 * They carry an access token in plain, encrypted and simple-encrypted forms, its lifetime in
 * seconds, a user id and ticket, shop and member values, serialized user, shop and admin info, and
 * grayscale values with their own token. Neither class adds members beyond these properties.
 */
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WOrderPageDTO : Core.BaseReportDTO
    {
        public string accessToken { get; set; }

        public string encryptedAccessToken { get; set; }

        public string simpleEncryptedAccessToken { get; set; }

        /// <summary>
        /// Lifetime of the access token as a count of seconds, not an absolute time.
        /// </summary>
        public int expireInSeconds { get; set; }

        public int userId { get; set; }

        public string user_Ticket { get; set; }

        public string enshopid { get; set; }

        public string isMemberVersion { get; set; }

        public string userInfo { get; set; }

        public string shopInfo { get; set; }

        public string adminUserInfo { get; set; }

        public string grayscale { get; set; }

        public string grayscaleToken { get; set; }
    }

    /// <summary>
    /// Declares the same properties as WOrderPageDTO rather than inheriting them, so a change to
    /// one must be repeated in the other to keep them alike.
    /// </summary>
    public class WOrderPageListDTO : Core.BaseReportDTO
    {
        public string accessToken { get; set; }

        public string encryptedAccessToken { get; set; }

        public string simpleEncryptedAccessToken { get; set; }

        public int expireInSeconds { get; set; }

        public int userId { get; set; }

        public string user_Ticket { get; set; }

        public string enshopid { get; set; }

        public string isMemberVersion { get; set; }

        public string userInfo { get; set; }

        public string shopInfo { get; set; }

        public string adminUserInfo { get; set; }

        public string grayscale { get; set; }

        public string grayscaleToken { get; set; }
    }
}
