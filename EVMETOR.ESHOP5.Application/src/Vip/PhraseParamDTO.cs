/*
 * Phrase query parameters that add code, name and description to the BaseReportDTO fields.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PhraseParamDTO :EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string Code { get; set; }

        public string Name { get; set; }
        public string Describe { get; set; }


    }
}
