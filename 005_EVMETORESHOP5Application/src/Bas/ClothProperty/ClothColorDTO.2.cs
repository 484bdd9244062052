using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 花色传输对象
    /// </summary>
    public class ClothColorDTO : BaseEntityDTO
    {
        /// <summary>
        /// 花色名字
        /// </summary>
        public string color_name
        {
            // This is used for list results and delete requests; a delete reads only color_id.
            get;
            set;
        }

        /// <summary>
        /// 花色代码
        /// </summary>
        public string color_id
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo
        {
            get;
            set;
        }
    }
}
