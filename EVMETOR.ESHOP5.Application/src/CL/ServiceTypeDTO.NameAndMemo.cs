namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// 美容顾问类型Dto
    /// </summary>
    public partial class ServiceTypeDTO
    {

        /// <summary>
        /// 类型名称
        /// </summary>
        public string type_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
