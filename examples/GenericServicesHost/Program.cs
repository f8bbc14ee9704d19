// Plays HomeBase's part: loads the Generic Services plug-in, prints its tiles, then launches
// each tile named on the command line.
using System;
using System.Threading;
using System.Windows.Forms;
using HBAttachServices;
using HBServiceEngine;

namespace GenericServicesHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            IQBService service = new ServiceCreator().CreateService();
            // This callback fires from the 500 ms WinForms timer, so it runs only once
            // Application.Run pumps messages. Execute belongs inside it because itemActions is
            // filled only by then.
            service.Init(tiles =>
            {
                foreach (srvMetaData tile in tiles)
                {
                    Console.WriteLine("{0} [{1}] {2} - {3} (icon {4}, {5})", tile.subTypeID,
                        tile.isSubscribed ? "subscribed" : "recommended", tile.srvText4Image,
                        tile.srvTextunderImage, tile.srvIcon, tile.priority);
                }
                foreach (string subTypeId in args)
                {
                    Console.WriteLine(subTypeId + ": " + service.Execute(subTypeId));
                }
                service.UnInit();
                // This ends Application.Run below; without it, Main never returns.
                Application.Exit();
            });
            Application.Run();
            // HomeBase runs on after a launch: give the launches' background posts time to finish
            Thread.Sleep(2000);
        }
    }
}
