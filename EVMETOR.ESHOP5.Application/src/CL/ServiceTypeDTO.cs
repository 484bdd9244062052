/*
 * Part of the partial service type DTO, holding its type number.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.CL
{
    public partial class ServiceTypeDTO
    {
        public string type_no { get; set; }
    }
}
