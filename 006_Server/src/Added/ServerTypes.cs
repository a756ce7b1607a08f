using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JalvaVel;

namespace Server
{
    /// <summary>
    /// The services the Server starts as child processes (keys of Server.servicesProcesses)
    /// </summary>
    public enum StandaloneApps
    {
        LordaliaWeb = 0,
        LordaliaAPI = 1,
        WebHost = 2,
        POSAPI = 3,
        ChatHost = 4,
        LordaliaHost = 5,
    }

    /// <summary>
    /// The services of the standalone POS (POS sync) environment, by their StandaloneApps key
    /// </summary>
    public enum POSSyncServices
    {
        POSAPI = StandaloneApps.POSAPI,
    }

    /// <summary>
    /// The Server's environments as the environment radio buttons name them (values of LordaliaConfig.ServerEnvironment)
    /// </summary>
    public enum ServerEnvironments
    {
        Test = Infrastructure.Common.Enums.ServerEnvironment.FullHosted,
        Primary = Infrastructure.Common.Enums.ServerEnvironment.SelfHosted,
        Secondary = Infrastructure.Common.Enums.ServerEnvironment.StandalonePOS,
    }

    /// <summary>
    /// The Server's environments as the older Server code names them (values of LordaliaConfig.ServerEnvironment)
    /// </summary>
    public enum ShServerEnvironment
    {
        LiveServer = Infrastructure.Common.Enums.ServerEnvironment.FullHosted,
        SelfHostedServer = Infrastructure.Common.Enums.ServerEnvironment.SelfHosted,
        TestingServer = Infrastructure.Common.Enums.ServerEnvironment.StandalonePOS,
    }

    /// <summary>
    /// The file types of the third party POS interface (POSInteraceInfoModel.FileTypeID)
    /// </summary>
    public enum FileTypes
    {
        File = 0,
        Socket = 1,
    }

    /// <summary>
    /// An interface timer speed of the timer speed list
    /// </summary>
    public struct ServerTimerSpeedStruct
    {
        public double mInterval { get; set; }
        public string mDescription { get; set; }

        public override string ToString()
        {
            return mDescription;
        }
    }

    /// <summary>
    /// Kills the processes that listen on a TCP port
    /// </summary>
    public static class ProcManager
    {
        public static void KillByPort(int pPort)
        {
            foreach (int pid in getProcessIDsByPort(pPort))
            {
                if (pid <= 0 || pid == Process.GetCurrentProcess().Id)
                    continue;

                try
                {
                    Process proc = Process.GetProcessById(pid);
                    if (proc != null && !proc.HasExited)
                        proc.Kill();
                }
                catch
                {
                }
            }
        }

        static int[] getProcessIDsByPort(int pPort)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // netstat -ano: "  TCP    0.0.0.0:8523    0.0.0.0:0    LISTENING    1234"
                ProcessStartInfo info = new ProcessStartInfo("netstat", "-ano -p tcp")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process netstat = Process.Start(info))
                {
                    string output = netstat.StandardOutput.ReadToEnd();
                    netstat.WaitForExit();
                    return output.Split('\n')
                        .Select(l => Regex.Split(l.Trim(), @"\s+"))
                        .Where(c => c.Length >= 5 && c[3] == "LISTENING" && c[1].EndsWith(":" + pPort))
                        .Select(c => int.Parse(c[4]))
                        .Distinct().ToArray();
                }
            }

            // Linux: the sockets listening on the port (/proc/net/tcp*, state 0A), then the processes holding them
            string hexPort = ":" + pPort.ToString("X4");
            var inodes = new[] { "/proc/net/tcp", "/proc/net/tcp6" }
                .Where(File.Exists)
                .SelectMany(f => File.ReadAllLines(f).Skip(1))
                .Select(l => Regex.Split(l.Trim(), @"\s+"))
                .Where(c => c.Length > 9 && c[1].EndsWith(hexPort) && c[3] == "0A")
                .Select(c => "socket:[" + c[9] + "]")
                .ToList();
            if (inodes.Count == 0)
                return new int[0];

            return Directory.GetDirectories("/proc")
                .Select(d => Path.GetFileName(d))
                .Where(n => n.All(char.IsDigit))
                .Where(n =>
                {
                    try
                    {
                        return Directory.GetFiles("/proc/" + n + "/fd")
                            .Any(fd => inodes.Contains(readLink(fd)));
                    }
                    catch
                    {
                        return false;
                    }
                })
                .Select(int.Parse).ToArray();
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        static extern int readlink(string pPath, byte[] pBuffer, int pSize);

        static string readLink(string pPath)
        {
            byte[] buffer = new byte[256];
            int length = readlink(pPath, buffer, buffer.Length);
            return length <= 0 ? string.Empty : System.Text.Encoding.UTF8.GetString(buffer, 0, length);
        }
    }

    /// <summary>
    /// How a service program is started on this host. On Windows the service is its program (folder + name + ".exe");
    /// where SemperConfig.json sets ServiceStartCommand (e.g. "dotnet" on Linux) and the service's assembly
    /// (folder + name + ".dll") exists, that assembly is started with that command; where only the program without
    /// ".exe" exists (a .NET app host on Linux, or a native program such as httpd), that is started.
    /// </summary>
    public static class ServiceStartCommand
    {
        public static void Apply(ProcessStartInfo pStartInfo, string pDirectory, string pFileName)
        {
            string command = SdlDB.ReadLordaliaConfig().ServiceStartCommand;
            string exe = pDirectory + pFileName + ".exe";

            if (!string.IsNullOrWhiteSpace(command) && File.Exists(pDirectory + pFileName + ".dll"))
            {
                pStartInfo.FileName = command.Trim();
                pStartInfo.Arguments = "\"" + pDirectory + pFileName + ".dll\" " + pStartInfo.Arguments;
            }
            else if (!File.Exists(exe) && File.Exists(pDirectory + pFileName))
            {
                pStartInfo.FileName = pDirectory + pFileName;
            }
        }
    }
}

namespace Server
{
    /// <summary>
    /// The applications that open the terminal setup (values of SdlDB.CurrentApp)
    /// </summary>
    public static class Apps
    {
        public const Infrastructure.Common.Enums.ShAppTypes POSAdmin = Infrastructure.Common.Enums.ShAppTypes.POSAdmin;
        public const Infrastructure.Common.Enums.ShAppTypes Server = Infrastructure.Common.Enums.ShAppTypes.ShServer;
    }
}
