using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_grid_column_setting")]
    public partial class t_sys_grid_column_setting : BaseEntity
    {
        public string Clone { get; set; }
        public string align { get; set; }
        public string checkbox { get; set; }
        public int? colspan { get; set; }
        public string editable { get; set; }
        public string editor { get; set; }
        public string field { get; set; }
        public string flag { get; set; }
        public string flag_value_RptSaleSummaryAndStockBranchHorizontal { get; set; }
        public string flag_value_RptSaleSummaryAndStockHorizontal { get; set; }
        public string formatter { get; set; }
        public string halign { get; set; }
        public string hidden { get; set; }
        public string isPrint { get; set; }
        public string operId { get; set; }
        public int? orderIndex { get; set; }
        public int? rowspan { get; set; }
        public string sortable { get; set; }
        public string styler { get; set; }
        public string title { get; set; }
        public int? width { get; set; }
    }
}
