namespace EVMETOR.ESHOP5.Application.CL
{
    using Application.Core;
    using Entity;

    /// <summary>
    /// Technician record passed to and from staff screens. Only Search fills type_name. status
    /// holds display text when read, while ToEntity writes it as given.
    /// </summary>
    public partial class BeauticianInfoDTO
    {
        /// <summary>
        /// 技师代码
        /// </summary>
        public string beautician_no { get; set; }

        /// <summary>
        /// 技师姓名
        /// </summary>
        public string beautician_name { get; set; }

        /// <summary>
        /// 类型代码
        /// </summary>
        public string type_no { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 业务公司
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
