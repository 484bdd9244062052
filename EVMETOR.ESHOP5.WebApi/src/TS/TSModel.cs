/*
 * Plain transfer shapes with no behavior. One describes a front-end table column by label, bound
 * property, alignment and width, all kept as strings. The other bundles page settings with a list
 * of plan templates.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.TS;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.TS
{
    public class VueColumnDTO
    {
        public string label { get; set; }
        public string prop { get; set; }
        public string align { get; set; }
        public string width { get; set; }
    }

    public class InitializeDTO
    {
        public string LImagePath { get; set; }
        public string Title { get; set; }
        public string ThemeName { get; set; }

        public string Url { get; set; }
        public List<PlanTemplateDTO> Templates { get; set; }
    }
}
