namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 列设置所属的操作员：商品档案导出按操作员读取其保存的列号、列名、是否可见（各以 "&amp;" 分隔）
    /// </summary>
    public partial class t_sys_columns
    {
        public string oper_id { get; set; }
    }
}
