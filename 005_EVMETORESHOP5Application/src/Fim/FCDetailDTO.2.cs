using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// Line row of an FC sheet. sub_amt may be null.
	/// </summary>
	public class FCDetailDTO : BaseSheetDetailDTO
	{
		public string charge_no { get; set; }
		public string charge_name { get; set; }
		public decimal? sub_amt { get; set; }
		public string remark { get; set; }
	}
}
