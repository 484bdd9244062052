using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_yun_report_param")]
    public partial class t_yun_report_param : BaseEntity
    {
        public string DataType { get; set; }
        public string Desc { get; set; }
        public bool IsUserInput { get; set; }
        public string Name { get; set; }
        public string ReportId { get; set; }
    }
}
