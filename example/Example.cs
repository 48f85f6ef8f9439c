/*
 * Sets up a site and an application on the default server, applies the configuration file named by
 * the first argument, then prints each application's URL or that it is gone.
 */
#:project ../src/MqIISUtil.csproj
using MqIISUtil;

IISManager iis = new IISManager();
iis.Init();
iis.CreateSite("Web", "/srv/www", 80);
iis.CreateApplication("Web", "OldShop", "/srv/oldshop");
iis.ReadConfigAndCommit(args[0]);
foreach (string name in new[] { "Shop", "Worker1", "Worker2", "OldShop" })
    Console.WriteLine(iis.ApplicationExists("Web", name) ? iis.GetURL(1, name, true) : name + ": gone");
Console.WriteLine(iis.GetURL(1, "Shop/Images", false));
