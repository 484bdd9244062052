namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Id/name pair for visit subject dropdowns.
    /// </summary>
    public class VisitSubjectDTO
    {
        /// <summary>
        /// ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
    }
}
