/*
 * Creates a grid column spec for one sheet type, which the constructor stores unchanged in
 * _sheetType.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class BaseSelectSheetNoGridColumnSpec : IGridColumnSpec
    {

        public BaseSelectSheetNoGridColumnSpec(string sheetType)
        {
            _sheetType = sheetType;
        }

    }
}
