using System.Linq;
using EVMETOR.ESHOP5.Domain.SendBack.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.SendBack.Implement
{
    /// <summary>
    /// 单据流向：下游单据的 voucher_no 记着上游单号(t_im_sheet_master)
    /// </summary>
    public class SheetLinkInfoService : ISheetLinkInfoService
    {
        public SheetLinkInfo GetChildSheet(string sheetNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                string child = rep.t_im_sheet_master.Where(m => m.voucher_no == sheetNo).OrderBy(m => m.sheet_no)
                    .Select(m => m.sheet_no).FirstOrDefault();
                return child == null ? null : new SheetLinkInfo { sheet_no = sheetNo, other_sheet_no = child };
            }
        }
    }
}
