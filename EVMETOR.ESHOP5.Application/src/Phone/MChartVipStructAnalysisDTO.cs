/*
 * One chart entry: a label name with its integer value.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MChartVipStructAnalysisDTO : BaseChartDTO
    {

        public string name { get; set; }
        public int value { get; set; }



    }
}
