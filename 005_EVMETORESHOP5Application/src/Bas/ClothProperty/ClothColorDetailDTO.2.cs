using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 花色传输对象
    /// </summary>
    public class ClothColorDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 花色名字
        /// </summary>
        public string color_name
        {
            // This has the same fields as ClothColorDTO and carries create and edit input and
            // detail results.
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
