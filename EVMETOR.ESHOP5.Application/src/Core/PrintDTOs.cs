namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 打印模板（表 t_sys_print_template）
    /// </summary>
    public class PrintTemplateDTO
    {
        public decimal? temp_no { get; set; }
        public string page_id { get; set; }
        public string temp_name { get; set; }
        public string paper_id { get; set; }
        /// <summary>模板内容（版式）</summary>
        public string content { get; set; }
        public bool isDefault { get; set; }
        public string oper_id { get; set; }
    }

    /// <summary>
    /// 打印纸张（表 t_sys_print_paper）
    /// </summary>
    public class PrintPaperDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>宽（毫米）</summary>
        public decimal width { get; set; }
        /// <summary>高（毫米）</summary>
        public decimal height { get; set; }
    }

    /// <summary>
    /// 打印列（表 t_sys_print_column）
    /// </summary>
    public class PrintGridColumnDTO
    {
        public decimal? temp_no { get; set; }
        public string page_id { get; set; }
        public string field { get; set; }
        public string title { get; set; }
        public int? width { get; set; }
        public bool hidden { get; set; }
        public int? orderIndex { get; set; }
        public string align { get; set; }
        public string halign { get; set; }
        public string formatter { get; set; }

        /// <summary>复制一份（默认列表被修改时不影响共享的默认值）</summary>
        public PrintGridColumnDTO DeepClone()
        {
            return (PrintGridColumnDTO)MemberwiseClone();
        }
    }

    /// <summary>
    /// 小票打印内容
    /// </summary>
    public class PosPrintDTO
    {
        public string branchNo { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string fontSize { get; set; }
        public string fontFamily { get; set; }
        public string tbWidth { get; set; }
        public string titleHeight { get; set; }
    }

    /// <summary>
    /// 门店（选择门店、调入调出门店）
    /// </summary>
    public class BranchDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string man { get; set; }
        public string tel { get; set; }
        public string apply_branch_no { get; set; }
        public string apply_branch_name { get; set; }
    }

    /// <summary>
    /// 门店区域
    /// </summary>
    public class BranchAreaDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pid { get; set; }
    }
}
