// Plays the desktop caller's part. Arguments: server, port, user, password, sql, then its params.
using System;
using System.Linq;
using KNmIncolBD;

class Program
{
    static void Main(string[] args)
    {
        KNmIncol bridge = new KNmIncol();
        bridge.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int result = bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + error);
        // With no service listening, ProgramLogin returns 0 and puts the failure in error, so
        // success needs both checks.
        if (result == 0 && error == "")
        {
            object rows;
            // The SQL text goes first and the remaining arguments follow as its parameters, each
            // of them a string.
            result = bridge.EjecutarSQL(args.Skip(4).ToArray<object>(), out rows, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + error);
            foreach (object[] row in (object[])rows)
            {
                Console.WriteLine(string.Join(" | ", row));
            }
        }
        bridge.Dispose();
    }
}
