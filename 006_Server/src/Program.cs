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
            //the terminal list of the Terminal Setup button edits a terminal in TerminalSetup
            JalvaVel.SulTablesSetup.RegisterEditor(Infrastructure.Common.Enums.TableType.TERMINAL, pTerminalID => new TerminalSetup(JalvaVel.Cache.ActiveVenueID, pTerminalID));
            Application.Run(new Server(args));
        }
    }
}
