/*
 * Row shape for the auto-upgrade report, named after the query's column aliases. oper_date is a
 * string because the query already returns it as yyyy-mm-dd text.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipAutoUpgrateQueryDTO : BaseReportDTO
    { 
         public string card_id{ get ; set ; } 
 
         public string vip_name{ get ; set ; } 
 
         public string branch_no{ get ; set ; } 
 
         public string branch_name{ get ; set ; } 
 
         public string OldTypeName{ get ; set ; } 
 
         public string NewTypeName{ get ; set ; } 
 
         public string upgradeName{ get ; set ; } 
 
         public string oper_date{ get ; set ; } 
    }
}
