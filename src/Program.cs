/*
 * Requires seven arguments or prints usage, then opens Form1 with six database paths and the
 * seventh parsed as an integer.
 */
using System;
using System.Windows.Forms;

namespace DBUpdater
{
  static class Program
  {
    [STAThread]
    static void Main( string[] args )
    {
      if ( args.Length < 7 )
      {
        Console.Error.WriteLine( "usage: DBUpdater.exe master_source master_target storage_source storage_target log_source log_target restoreCheck" );
        return;
      }

      Application.Run( new Form1( args[0], args[1], args[2], args[3], args[4], args[5], int.Parse( args[6] ) ) );
    }
  }
}
