using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_ms_comm_used : BaseEntity
    {
        [Key]
        public int id { get; set; }
        public string mess_content { get; set; }
        public string mess_title { get; set; }
        public string mess_type { get; set; }
    }
}
