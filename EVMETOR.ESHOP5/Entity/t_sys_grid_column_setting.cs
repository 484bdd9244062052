using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_grid_column_setting : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string flag { get; set; }
        [Key, Column(Order = 1)]
        public string field { get; set; }
        [Key, Column(Order = 2)]
        public string operId { get; set; }
        public string align { get; set; }
        public string checkbox { get; set; }
        [NotMapped]
        public int? colspan { get; set; }
        public string editable { get; set; }
        public string editor { get; set; }
        public string formatter { get; set; }
        public string halign { get; set; }
        public string hidden { get; set; }
        public string isPrint { get; set; }
        public int? orderIndex { get; set; }
        [NotMapped]
        public int? rowspan { get; set; }
        public string sortable { get; set; }
        public string styler { get; set; }
        public string title { get; set; }
        public int? width { get; set; }
        public const string flag_value_RptSaleSummaryAndStockHorizontal = "RptSaleSummaryAndStockHorizontal";
        public const string flag_value_RptSaleSummaryAndStockBranchHorizontal = "RptSaleSummaryAndStockBranchHorizontal";

        /// <summary>
        /// 浅拷贝一列设置
        /// </summary>
        public t_sys_grid_column_setting Clone()
        {
            return (t_sys_grid_column_setting)MemberwiseClone();
        }
    }
}
