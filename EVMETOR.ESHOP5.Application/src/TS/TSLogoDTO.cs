/*
 * Holds the image path, title and theme name for a TS logo.
 */
using System.Web;

namespace EVMETOR.ESHOP5.Application.TS
{
    public class TSLogoDTO
    {
        public string LImagePath { get; set; }
        public string Title { get; set; }
        public string ThemeName { get; set; }
    }
}
