/*
 * Plan sheet passed to Insert and Modify and returned from them. It carries operator, confirm and
 * stop names, plus the certificate lines to save.
 */
using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class PJPlanDetailDTO : BaseEntityDTO
    {
        public DateTime oper_date { get; set; }
        public string oper_name { get; set; }
        public string oper_man { get; set; }
        public string stop_man_name { get; set; }
        public string confirm_man_name { get; set; }
        public List<PJPlanDetailCodeDTO> detail { get; set; }
    }

}
