/*
 * Carries the fields used to query maintained phrases: an id and the message title, content and
 * type, on top of the base report DTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 短语维护查询DTO
    /// </summary>
     [Serializable]
     public  class PhraseQueryDTO : BaseReportDTO
     {
        
        public int id { get; set; }
        public string mess_title { get; set; }
        public string mess_content { get; set; }
        public string mess_type { get; set; }
    }
}
