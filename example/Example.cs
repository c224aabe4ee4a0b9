#:project ../src/IISUtil.csproj
// A caller of the library: list | create SITE NAME PATH [exec] | delete SITE NAME
using System;
using IIS;

IIIS7Util iis = new IISUtil();

if (args[0] == "list")
{
    iis.GetWebSiteInfo(out string[] ids, out string[] names);
    for (int i = 0; i < ids.Length; i++)
        Console.WriteLine(ids[i] + " " + names[i]);
}
else if (args[0] == "create")
    Console.WriteLine(iis.CreateVirtualDirectory(args[1], args[2], args[3], null, args.Length > 4 && args[4] == "exec"));
else if (args[0] == "delete")
    Console.WriteLine(iis.DeleteVirtualDirectory(args[1], args[2]));
