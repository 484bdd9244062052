using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// List-row shape for member-type setup. Its fields match OLVipInitMemberTypeDTO one for one,
    /// so a field added to one usually belongs in the other.
    /// </summary>
    public class OLVipInitMemberTypeListDTO: BaseEntityDTO
    {

        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string type_id { get; set; }
        public string type_name { get; set; }
        public string memo { get; set; }

    }

    /// <summary>
    /// Single-record shape for member-type setup. It carries the same branch and type fields as the
    /// list row.
    /// </summary>
    public class OLVipInitMemberTypeDTO : BaseEntityDTO
    {

        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string type_id { get; set; }
        public string type_name { get; set; }
        public string memo { get; set; }

    }

}
