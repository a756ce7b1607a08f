global using Environment = System.Environment;

using System;
using System.Windows.Forms;

namespace Server
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Server(args));
        }
    }
}
