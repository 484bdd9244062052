using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_yun_report_param : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string ReportId { get; set; }
        [Key, Column(Order = 1)]
        public string Name { get; set; }
        public string DataType { get; set; }
        public string Desc { get; set; }
        public bool IsUserInput { get; set; }
    }
}
