namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 报表类型
    /// 
    /// 一级类型  easyui
    /// </summary>
    public class YunRptTypeDTO
    {
        /// <summary>
        /// Lower-case id and text are the field names the easyui tree reads.
        /// </summary>
        public string id { set; get; }
        public string text { set; get; }
    }
}
