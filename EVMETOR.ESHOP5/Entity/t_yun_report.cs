using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_yun_report : BaseEntity
    {
        [Key]
        public string Id { get; set; }
        public string Author { get; set; }
        public string Code { get; set; }
        public string DefaultSort { get; set; }
        public string Desc { get; set; }
        public string QueryName { get; set; }
        public int QueryType { get; set; }
        public string RequiredVer { get; set; }
        public string SortOrder { get; set; }
        public string Title { get; set; }
        public string TypeNo { get; set; }
        public string Version { get; set; }
        public string MenuId { get; set; }
    }
}
