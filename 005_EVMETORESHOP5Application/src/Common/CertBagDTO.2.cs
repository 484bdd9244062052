namespace EVMETOR.ESHOP5.Application.Common
{
    public class CertBagDTO
    {

        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Nullable, so a missing price stays null instead of reading as zero.
        /// </summary>
        public decimal? price { get; set; }

    }
}
