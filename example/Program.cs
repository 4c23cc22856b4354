using System;
using Mimera.Common.Installation.SoftwareSpecific;

namespace Example
{
    /// <summary>
    /// Reads, and given a new value changes, an appSettings key of the client config file that
    /// DeploymentHandler finds under an install folder.
    /// Usage: Example.exe installFolder key [newValue]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Example.exe installFolder key [newValue]");
                return 2;
            }

            try
            {
                string installFolder = args[0];
                string key = args[1];
                Console.WriteLine("Config file: " + DeploymentHandler.GetUNICORNClientConfigFileName(installFolder));
                Console.WriteLine(key + " = " + DeploymentHandler.GetKeyValueFromUNICORNClientConfigFile(key, installFolder));
                if (args.Length > 2)
                {
                    bool changed = DeploymentHandler.ChangeValueInConfigFiles(key, args[2], installFolder);
                    Console.WriteLine(changed ? key + " changed to " + args[2] : "No config file holds " + key);
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
                return 1;
            }
        }
    }
}
