// Example: builds the POS database (SQLite) of one branch through 004's download, reading the
// head-office SQL Server named in the config. Compiled and run by branch-download-example.sh.
using System;
using EVMETOR.Common;
using EVMETOR.Common.ComFun;

class BranchDownloadExample
{
    static void Main(string[] args)
    {
        DBCommon.DbConnect();
        new AutoDoBranchDownDataBll().DoBranchDownData(args[0], args[1]);
        Console.WriteLine("branch " + args[0] + " -> " + args[1]);
    }
}
