using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_ts_plan_template")]
    public partial class t_ts_plan_template : BaseEntity
    {
    }
}
