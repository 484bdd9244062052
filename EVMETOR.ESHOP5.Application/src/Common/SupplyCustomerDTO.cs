/*
 * Plain data holder for an id, a name and a flag string.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Common {
    public class SupplyCustomerDTO {
        public String id { get; set; }
        public String name { get; set; }
        //供应商类
        public String flag { get; set; }
    }
}
