// Example: builds the POS database (SQLite) of one branch through 004's download, reading the
// head-office SQL Server named in the config. Compiled and run by branch-download-example.sh.
using System;
using EVMETOR.Common;
using EVMETOR.Common.ComFun;

class BranchDownloadExample
{
    static int Main(string[] args)
    {
        try
        {
            DBCommon.DbConnect();
            new AutoDoBranchDownDataBll().DoBranchDownData(args[0], args[1]);
        }
        catch (Exception e)
        {
            // as the library's own caller (DoAllBranchDownData, run by the monitor service) reports a failed branch
            Console.Error.WriteLine("门店[" + args[0] + "]预处理前台数据出现错误：" + e.Message);
            return 1;
        }
        Console.WriteLine("branch " + args[0] + " -> " + args[1]);
        return 0;
    }
}
