namespace EVMETOR.ESHOP5.Application.Cloth.Feature
{
    /// <summary>
    /// 描述：页面特色设置 数据传输对象
    /// 表名：t_cl_page_feature_set
    /// 创建时间：2019-09-25 11:41:11
    /// </summary>
   public partial class PageFeatureSetDTO
    {
        /// <summary>
        /// These settings are carried as plain strings and are not parsed here.
        /// </summary>
        public string newItemType { get; set; }
    }
}
