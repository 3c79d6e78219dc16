// Plays the legacy caller's part: Example.exe HOST PORT USER SQL
using System;

using KBiEmpleBD;

/// <summary>
/// Logs in as the user from the command line, then runs one SQL text on that session, writing each
/// call's code, output values and error text.
/// </summary>
class Program {
    static void Main(string[] args) {
        using (var kbi = new KBiEmple()) {
            kbi.Set_Appserver(args[0], args[1]);

            int login = kbi.ProgramLogin(new object[] { args[2] }, out object loginOut, out string loginError);
            // The out value is typed object and is cast to an array to join its items.
            Console.WriteLine("ProgramLogin: " + login + " [" + string.Join(", ", (object[])loginOut) + "] " + loginError);

            // On the server shown, the answer starts with the session's user, and an empty SQL
            // text comes back as a fault.
            int sql = kbi.EjecutarSQL(new object[] { args[3] }, out object sqlOut, out string sqlError);
            Console.WriteLine("EjecutarSQL: " + sql + " [" + string.Join(", ", (object[])sqlOut) + "] " + sqlError);
        }
    }
}
