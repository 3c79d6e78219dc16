/*
 * Gives each test a fresh server process with providers dsEmple and dsCargo on a free loopback
 * port, and points KBiEmple at it. A test checks what reached the server by waiting for lines on
 * the server's console with Logged. It drops every session by killing and restarting the process,
 * then checks which calls KBiEmple logs in again for and retries, which fail as COMException, and
 * which are never sent again. Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

using KBiEmpleBD;
using Xunit;

/// <summary>
/// Each test talks through KBiEmple to its own application server stand-in, run as its own process
/// so that a test can drop every session by stopping it.
/// </summary>
public class KBiEmpleTests : IDisposable {
    /// <summary>
    /// Kept for every restart, so KBiEmple's address stays valid.
    /// </summary>
    readonly string port;
    /// <summary>
    /// Filled by the output event on another thread and read by Logged, so each access locks it.
    /// </summary>
    readonly List<string> console = new List<string>();
    Process server;
    readonly KBiEmple kbi = new KBiEmple();

    public KBiEmpleTests() {
        // Port 0 lets the system pick a free port, and the listener is stopped so the server can
        // bind it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
        StartServer();
        kbi.Set_Appserver("localhost", port);
    }

    void StartServer() {
        // Clearing it means Logged sees only lines from the new process, so a login logged after a
        // restart was sent again.
        lock (console) console.Clear();
        // The provider names become the server's only accepted providers, so AS_GetProviderNames
        // answers "dsEmple,dsCargo".
        server = Process.Start(new ProcessStartInfo("mono", "KBiEmpleWCF.exe " + port + " dsEmple dsCargo") {
            UseShellExecute = false, RedirectStandardOutput = true,
        });
        // Data is null when the stream ends.
        server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (console) console.Add(e.Data); };
        server.BeginOutputReadLine();
        // The server writes "listening" only after the host opens, so no call goes out before
        // then.
        Assert.True(Logged("listening"));
    }

    void StopServer() {
        server.Kill();
        // Waiting for exit makes sure the sessions are gone before the next step.
        server.WaitForExit();
    }

    /// <summary>Waits for the stand-in to write a line that starts with the given text.</summary>
    bool Logged(string line, int tries = 100) {
        // 100 tries of 100 ms wait up to about 10 s; checks that expect no line pass 10 tries,
        // about 1 s.
        for (int i = 0; i < tries; i++) {
            lock (console) if (console.Any(l => l.StartsWith(line))) return true;
            Thread.Sleep(100);
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when the server takes the user and 1 for an empty name.
    /// </summary>
    int Login(string user) => kbi.ProgramLogin(new object[] { user }, out _, out _);

    public void Dispose() {
        StopServer();
    }

    [Fact]
    public void LogsInWithTheServersAnswer() {
        Assert.Equal(0, kbi.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out string error));
        // The server hands the input back as the output.
        Assert.Equal(new object[] { "ana", "clave" }, (object[])dataOut);
        Assert.Equal("", error);

        Assert.Equal(1, kbi.ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Usuario vacío", error);

        // Mono reports a dropped session as a timeout, and a timed-out login is no login.
        StopServer();
        StartServer();
        // Per the comment above, a failed login gives a nonzero code and some error text.
        Assert.NotEqual(0, kbi.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void GenericSendsDBNullAsOneEmptyString() {
        Assert.Equal(2, kbi.Generic(new object[] { "a", "b" }, out object dataOut));
        Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);

        // DBNull goes as one empty string, so the count is 1.
        Assert.Equal(1, kbi.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, (object[])dataOut);
    }

    [Fact]
    public void ReadsTheServersClock() {
        Assert.InRange(kbi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ServerReceivesProgramExitAndCompany() {
        kbi.ActualizarSalidas("NOM001");
        kbi.AsignaEmpresa(new object[] { "01", "Acme" });

        // These calls return nothing, so the test reads the server's console, where the values are
        // joined with "|".
        Assert.True(Logged("ActualizarSalidas NOM001"));
        Assert.True(Logged("AsignaEmpresa 01|Acme"));
    }

    [Fact]
    public void FindsProgramPathsAndGeneratesRMT() {
        kbi.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "/kactus", "A", "ana", out object paths);
        // Each path is the params text, "/", the program name and ".exe".
        Assert.Equal(new object[] { "/kactus/NOM001.exe", "/kactus/NOM002.exe" }, (object[])paths);

        Assert.Equal(3, kbi.GenerarRMT(new object[] { "2026", "12", "01" }));
    }

    [Fact]
    public void CallsWithCodeArrayAndErrorText() {
        Login("ana");
        Assert.Equal(0, kbi.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
        // "ana" comes first because the server adds the session's user, which shows the SQL ran on
        // the login's session.
        Assert.Equal(new object[] { "ana", "SELECT 1" }, (object[])dataOut);
        Assert.Equal("", error);

        Assert.Equal(2, kbi.Localiza(new object[] { "emple", "42" }, out dataOut, out error));
        Assert.Equal(new object[] { "emple", "42" }, (object[])dataOut);
        Assert.Equal(1, kbi.InvocaDll(new object[] { "nomina.dll" }, out dataOut, out error));
        Assert.Equal(new object[] { "nomina.dll" }, (object[])dataOut);
        Assert.Equal(1, kbi.WsCrepac(new object[] { "consulta" }, out dataOut, out error));
        Assert.Equal(new object[] { "consulta" }, (object[])dataOut);
    }

    [Fact]
    public void LicenceIsRefused() {
        Assert.NotEqual(0, kbi.ValidarLicencia(new object[] { "ana" }, out _, out string error));
        Assert.Contains("Licencia no válida", error);
    }

    [Fact]
    public void ServesTheMidasProviders() {
        object owner = "own";
        Assert.Equal("dsEmple,dsCargo", kbi.AS_GetProviderNames());
        Assert.Equal("dsEmple|own", kbi.AS_GetParams("dsEmple", ref owner));

        // A served provider takes the whole delta, and the null answer comes back as DBNull.
        Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates("dsEmple", new byte[] { 1, 2 }, -1, out int errors, ref owner));
        Assert.Equal(0, errors);

        object parameters = DBNull.Value;
        // DBNull params go as the array [""], which shows as "[]" and gives RecsOut 1 for Count
        // -1; the null command text shows as "".
        Assert.Equal("dsEmple|-1|0||[]|own", kbi.AS_GetRecords("dsEmple", -1, out int recs, 0, null, ref parameters, ref owner));
        Assert.Equal(1, recs);
        Assert.Equal("", parameters);

        Assert.Equal("dsEmple|[]", kbi.AS_DataRequest("dsEmple", DBNull.Value));
        // The server returns the row unchanged.
        Assert.Equal(new byte[] { 7 }, kbi.AS_RowRequest("dsEmple", new byte[] { 7 }, 1, ref owner));

        parameters = "p1";
        kbi.AS_Execute("dsCargo", "DELETE", ref parameters, ref owner);
        // The server writes its log text into OwnerData, which comes back through the ref.
        Assert.Equal("dsCargo|DELETE|p1|own", owner);
    }

    [Fact]
    public void ServerFaultComesBackAsCOMException() {
        var ex = Assert.Throws<COMException>(() => kbi.EjecutarSQL(new object[] { "" }, out _, out _));
        // The server's fault message becomes the COMException message.
        Assert.Equal("Texto SQL vacío", ex.Message);
    }

    [Fact]
    public void DroppedSessionIsRetriedAfterReloginWhereTheCodeRetries() {
        Login("ana");
        StopServer();
        StartServer();
        object parameters = "p1", owner = "own";
        Assert.Equal("dsEmple|5|0|SELECT|[p1]|own", kbi.AS_GetRecords("dsEmple", 5, out _, 0, "SELECT", ref parameters, ref owner));
        // The read works after the restart, and the new server logs a login for the last user, so
        // KBiEmple logged in again before retrying.
        Assert.True(Logged("ProgramLogin ana"));

        StopServer();
        StartServer();
        Assert.Throws<COMException>(() => kbi.AS_Execute("dsEmple", "DELETE", ref parameters, ref owner));
        // AS_Execute fails and no login reaches the new server.
        Assert.False(Logged("ProgramLogin", 10));
    }

    [Fact]
    public void TimedOutWritesAreNotSentAgain() {
        // Mono reports a dropped session as a timeout, after which the server may have done the work.
        Login("ana");
        StopServer();
        StartServer();
        object owner = "own";
        var ex = Assert.Throws<COMException>(() => kbi.AS_ApplyUpdates("dsEmple", new byte[] { 1 }, -1, out _, ref owner));
        // The write fails with the timeout, and the log check shows it was not sent again.
        Assert.Contains("TimeoutException", ex.Message);
        Assert.False(Logged("AS_ApplyUpdates", 10));

        kbi.Set_Appserver("localhost", port);
        Login("ana");
        StopServer();
        StartServer();
        ex = Assert.Throws<COMException>(() => kbi.EjecutarSQL(new object[] { "UPDATE emple" }, out _, out _));
        Assert.Contains("TimeoutException", ex.Message);
        Assert.False(Logged("EjecutarSQL", 10));
    }

    [Fact]
    public void RefusedReloginIsCOMExceptionWithTheLoginsError() {
        Assert.Equal(1, Login(""));
        StopServer();
        StartServer();
        object parameters = "p1", owner = "own";
        var ex = Assert.Throws<COMException>(() => kbi.AS_GetRecords("dsEmple", 5, out _, 0, "SELECT", ref parameters, ref owner));
        // KBiEmple logs in again with the last, refused, user, and the error text of that login
        // becomes the exception message.
        Assert.Equal("Usuario vacío", ex.Message);
    }

    [Fact]
    public void DisposeClosesAnOpenChannel() {
        Login("ana");
        kbi.Dispose();
        // After Dispose a call fails, and its message names ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kbi.Generic(DBNull.Value, out _)).Message);
    }
}
