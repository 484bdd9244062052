/*
 * Plain data holder for a tag id, name and memo, with no logic beyond BaseEntityDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLabelTDTO : BaseEntityDTO
    {
        public string tag_id { get; set; }
        public string tag_name { get; set; }
        public string memo { get; set; }
    }
}
