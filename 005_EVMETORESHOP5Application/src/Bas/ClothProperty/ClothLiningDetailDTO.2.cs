using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Detail view; oper_name comes from the operator table, not the lining entity.
    /// </summary>
    public class ClothLiningDetailDTO : BaseEntityDTO
    {
        public string lining_id { get; set; }
        public string lining_name { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime oper_date { get; set; }
    }
}
