using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 单据主表基类
    /// </summary>
    public partial class BaseSheetMaster : BaseEntity
    {
        [Key]
        public string sheet_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
