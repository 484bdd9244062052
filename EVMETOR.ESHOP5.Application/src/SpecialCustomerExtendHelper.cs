/*
 * Lets an optional patch assembly, EVMETOR.ESHOP5.Patch.dll in the application's bin folder,
 * adjust grid and print columns. Each public call looks for the file, loads it and takes the first
 * type implementing IGridColumnCtrlExtend. It then creates a new instance and passes the lists to
 * it to change in place. If the file or such a type is missing, the call returns and the lists
 * stay as they were.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EVMETOR.ESHOP5.Application
{

    public class SpecialCustomerExtendHelper
    {
        /// <summary>
        /// The full path is the application base directory plus "bin\" plus PATCH_DLL, so the base
        /// directory must end with a separator.
        /// </summary>
        private static string PATCH_DLL_PATH { get { return AppDomain.CurrentDomain.BaseDirectory + "bin\\" + PATCH_DLL; } }

        public const string PATCH_DLL = "EVMETOR.ESHOP5.Patch.dll";

        public static void DealColumns2SpecialCustomer(List<t_sys_grid_column_setting> defCols,
            string gridFlag, string sheetType, string operId)
        {
            IGridColumnCtrlExtend ctrl = GetCustomHandler();

            if (ctrl == null)
            {
                return;
            }

            ctrl.DealColumns2SpecialCustomer(defCols, gridFlag, sheetType, operId);
        }

        public static void DealPrintColumns2SpecialCustomer(List<PrintGridColumnDTO> columns, string page_id)
        {
            IGridColumnCtrlExtend ctrl = GetCustomHandler();

            if (ctrl == null)
            {
                return;
            }

            ctrl.DealPrintColumns2SpecialCustomer(columns, page_id);
        }

        /// <summary>
        /// Repeats the file check, assembly load and type scan on every call. The chosen type needs
        /// a public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        private static IGridColumnCtrlExtend GetCustomHandler()
        {
            if (!File.Exists(PATCH_DLL_PATH))
            {
                return null;
            }

            //加载具体实现类的DLL
            Assembly patchAssembly = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "bin\\" + PATCH_DLL);
            //接口的类型
            Type exportType = patchAssembly.GetTypes()
                .Where(t => typeof(IGridColumnCtrlExtend).IsAssignableFrom(t)).FirstOrDefault();

            if (exportType == null)
            {
                return null;
            }

            IGridColumnCtrlExtend ctrl = Activator.CreateInstance(exportType) as IGridColumnCtrlExtend;

            return ctrl;
        }
    }
}
