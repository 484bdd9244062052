/*
 * Chart payload where legend and xAxis hold labels and yAxis holds one T array per series.
 */
using System.Collections.Generic;
using System.Web;

namespace EVMETOR.ESHOP5.Application.TS
{
    public class eChartDTO<T>
    {
         public string title{get;set;}
         public string sub_title { get; set; }
         public string[] legend { get; set; }
         public string[] xAxis{get;set;}
         public List<T[]> yAxis{get;set;}
    }
}
