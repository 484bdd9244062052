using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// 应付抵消单 数据传输明细
	/// </summary>
	public class PBDetailDTO : BaseSheetDetailDTO
	{
		/// <summary>
		/// 会员卡扣款的时候设置
		/// </summary>
		public string charge_no { get; set; }
		/// <summary>
		/// 会员卡扣款的时候设置
		/// </summary>
		public string charge_name { get; set; }
		/// <summary>
		/// 抵消金额  对应：t_fm_charge_detail 里面的 sub_amt
		/// </summary>
		public decimal? sub_amt { get; set; }

		/// <summary>
		/// Free-text line note. On edit it is written back together with sub_amt.
		/// </summary>
		public string remark { get; set; }
	}
}
