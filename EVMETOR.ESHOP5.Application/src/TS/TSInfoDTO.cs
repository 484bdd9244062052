/*
 * Carries one TS plan's branch, operator, plan, date/time and memo fields. ts_url is built from
 * the current HTTP request and flow_id on first read, then cached in _ts_url unless a value is
 * set.
 */
using System;
using System.Web;

namespace EVMETOR.ESHOP5.Application.TS
{
    public class TSInfoDTO
    {
        private string _ts_url;
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_id { get; set; }
        public string oper_pw { get; set; }
        public string ts_plan_no { get; set; }
        public string ts_plan_name { get; set; }
        public string ts_url {
            get
            {
                // A null or empty value triggers a rebuild, so setting an empty string still
                // yields the request-derived URL; HttpContext.Current must exist at that point.
                if(string.IsNullOrEmpty(_ts_url)){
                    _ts_url = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + 
                                (HttpContext.Current.Request.Url.Port>0?":" + HttpContext.Current.Request.Url.Port.ToString():"") +
                                (HttpContext.Current.Request.ApplicationPath=="/"?"/":HttpContext.Current.Request.ApplicationPath+"/") + 
                                flow_id.ToString("0").PadLeft(4, '0')+"";

                }
                return _ts_url;
            }
            set
            {
                _ts_url = value;
            }
        }
        public string ts_exp { get; set; }
        public DateTime? begin_date { get; set; }
        public string str_begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public string str_end_date { get; set; }
        public DateTime? begin_time { get; set; }
        public string str_begin_time { get; set; }
        public DateTime? end_time { get; set; }
        public string str_end_time { get; set; }
        public string memo { get; set; }
    }
}
