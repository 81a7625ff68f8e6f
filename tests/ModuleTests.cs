/*
 * The module is driven as example/SimplProgram.cs drives it: Start loads it with the address,
 * user, password and key, records outputs into a dictionary, and runs FunctionMain. Set passes
 * each input through SetInput, and the assertions read the unit's held values and the outputs as
 * soon as Set returns. Console output is captured, so the processor's log lines and the unit's
 * request lines can be searched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using UserModule_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03;
using Xunit;

/// <summary>
/// Each test starts the module as example/ does, against the unit stand-in on a free loopback port, with a
/// fresh program folder. The tests share static state, so they stay in this one class and run in turn.
/// </summary>
public sealed class ModuleTests : IDisposable
{
    private const string User = "admin";
    private const string Password = "secret";
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _log = new StringWriter();
    /// <summary>
    /// Both digital outputs start at "0" because a DigitalOutput reports only changes of level, and
    /// one never raised would otherwise be missing here. STATUS$ has no entry until the module
    /// sends one.
    /// </summary>
    private readonly Dictionary<string, string> _outputs = new Dictionary<string, string> { ["COMMANDSENT"] = "0", ["COMMANDFAILED"] = "0" };
    private CamDirectorDevice _unit = new CamDirectorDevice(FreePort(), User, Password);
    private UserModuleClass_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03 _module;

    public ModuleTests()
    {
        // A fresh folder means no trial start date from an earlier test is read here, since
        // GetRemainingDays keeps it in this folder.
        InitialParametersClass.ProgramDirectory = Directory.CreateTempSubdirectory().FullName;
        _unit.Start();
        // Redirected after Start, so the unit's request lines, written from its own thread, also
        // land in the log.
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        _unit.Stop();
    }

    [Fact]
    public void LiveAndEditModeReachTheUnit()
    {
        Start();
        Set("LIVEMODE", "1");
        Assert.Equal(("live", "1", "0", "Command succeeded"), (_unit.Mode, _outputs["COMMANDSENT"], _outputs["COMMANDFAILED"], _outputs["STATUS$"]));
        Set("EDITMODE", "1");
        Assert.Equal("edit", _unit.Mode);
    }

    [Fact]
    public void SwitchesReachTheUnitByNameAndAnEmptyNameFails()
    {
        Start();
        Set("SWITCHSCENARIO$", "Wide Shot");
        Set("SWITCHPRESET$", "Stage");
        Set("SWITCHCAMERA$", "2");
        Assert.Equal(("Wide Shot", "Stage", "2", "1"), (_unit.Scenario, _unit.Preset, _unit.Camera, _outputs["COMMANDSENT"]));
        foreach (var input in new[] { "SWITCHSCENARIO$", "SWITCHPRESET$", "SWITCHCAMERA$" })
        {
            // After each empty name COMMANDFAILED reads "1", and the check after the loop shows
            // that none of them reached the unit.
            Set(input, "");
            Assert.Equal(("1", "Command failed"), (_outputs["COMMANDFAILED"], _outputs["STATUS$"]));
        }

        Assert.Equal(("Wide Shot", "Stage", "2"), (_unit.Scenario, _unit.Preset, _unit.Camera));
    }

    [Fact]
    public void CustomCommandWorksOnARouteTheUnitHasAndFailsOnOneItLacks()
    {
        Start();
        // The unit has this route but not "no/such/route", which its Handle answers with 404.
        Set("CUSTOMCMD$", "switch/camera/3");
        Assert.Equal(("3", "1"), (_unit.Camera, _outputs["COMMANDSENT"]));
        Set("CUSTOMCMD$", "no/such/route");
        Assert.Equal("1", _outputs["COMMANDFAILED"]);
    }

    [Fact]
    public void DebugLinesFollowDebugModeFromTheStartOn()
    {
        // DEBUGMODE is set high before FunctionMain, which Load leaves to Start for this reason.
        Start(debugAtStart: true);
        Set("LIVEMODE", "1");
        Assert.Contains("Zenvatix Debug:", TakeLog());
        Set("DEBUGMODE", "0");
        Set("EDITMODE", "1");
        Assert.DoesNotContain("Zenvatix Debug:", TakeLog());
        Set("DEBUGMODE", "1");
        // EDITMODE goes low and then high again, because a DigitalInput runs its push handlers
        // only on a change from low to high.
        Set("EDITMODE", "0");
        Set("EDITMODE", "1");
        Assert.Contains("Zenvatix Debug:", TakeLog());
    }

    [Fact]
    public void AWrongPasswordFails()
    {
        Start(password: "wrong");
        Set("LIVEMODE", "1");
        // Mode stays null because the unit never accepted a command.
        Assert.Equal(("1", null), (_outputs["COMMANDFAILED"], _unit.Mode));
    }

    [Fact]
    public void OneTokenServesSeveralCommandsAndANewOneFollowsARestartOfTheUnit()
    {
        Start();
        Set("LIVEMODE", "1");
        Set("EDITMODE", "1");
        Assert.Equal(1, _unit.TokensIssued);
        _unit.Stop();
        // The new unit on the same port has an empty token set, so the old token earns 401 and the
        // command can succeed only with a new token.
        _unit = new CamDirectorDevice(_unit.Port, User, Password);
        _unit.Start();
        Set("SWITCHCAMERA$", "4");
        Assert.Equal(("4", "1", "0"), (_unit.Camera, _outputs["COMMANDSENT"], _outputs["COMMANDFAILED"]));
    }

    [Fact]
    public void AnUnreachableUnitFailsAfterTheRetries()
    {
        // FreePort has already closed its listener, so nothing answers on this port.
        Start(port: FreePort());
        Set("LIVEMODE", "1");
        Assert.Equal("1", _outputs["COMMANDFAILED"]);
        Assert.Contains("Unable to send command after multiple attempts", TakeLog());
    }

    [Fact]
    public void AnErrorPageInsteadOfJsonFromTheUnitEndsInFailure()
    {
        int port = FreePort();
        // Every request to this server gets a 500 with an HTML page, which the Http stub throws as
        // HttpException carrying that page.
        var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var context = server.GetContext();
                context.Response.StatusCode = 500;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html><body>Internal Server Error</body></html>"));
                context.Response.Close();
            }
        });
        Start(port: port);
        Set("LIVEMODE", "1");
        server.Close();
        // GetValueOrDefault keeps a missing STATUS$ from throwing, so a missing value fails the
        // assertion instead.
        Assert.Equal(("Command failed", "1"), (_outputs.GetValueOrDefault("STATUS$"), _outputs["COMMANDFAILED"]));
    }

    [Fact]
    public void AnExpiredTrialWithNoValidKeyRefusesEveryCommand()
    {
        // A start 8 days back gives 7 - 8 = -1 remaining days, raised to 0 by Math.Max, so the
        // trial is over. TokensIssued of 0 then shows that no login was attempted.
        File.WriteAllText(Path.Combine(InitialParametersClass.ProgramDirectory, "UCMCAMDIRECTOR.trial"), DateTime.UtcNow.AddDays(-8).ToString("o"));
        Start();
        Set("LIVEMODE", "1");
        Set("CUSTOMCMD$", "on");
        Assert.Equal(("Inhibiting event - Licence has expired!", "1"), (_outputs["STATUS$"], _outputs["COMMANDFAILED"]));
        Assert.Equal((null, 0), (_unit.Mode, _unit.TokensIssued));
    }

    [Fact]
    public void AnInvalidOfflineKeyIsLoggedAndTheTrialRunsOn()
    {
        Start(key: "ABCD-1234");
        // The logged key has no dash, as RemoveInvalidChars keeps letters and digits only.
        Assert.Contains("Invalid offline key entered [ABCD1234] for MAC Address : ", TakeLog());
        Set("LIVEMODE", "1");
        Assert.Equal("live", _unit.Mode);
    }

    private void Start(string password = Password, string key = "", int? port = null, bool debugAtStart = false)
    {
        // Four parameters are always passed, with an empty key by default, and Load places them at
        // indexes 10 to 13.
        _module = SimplProgram.Load(new[] { "127.0.0.1:" + (port ?? _unit.Port), User, password, key }, (name, value) => _outputs[name] = value);
        if (debugAtStart)
            Set("DEBUGMODE", "1");
        _module.FunctionMain(null);
    }

    /// <summary>
    /// The test fails at once on a name the module lacks, or on a digital level that is not a
    /// number.
    /// </summary>
    private void Set(string input, string value) => Assert.True(SimplProgram.SetInput(_module, input, value));

    private string TakeLog()
    {
        string text = _log.ToString();
        // Clearing the log makes the next TakeLog return only the lines written since this one.
        _log.GetStringBuilder().Clear();
        return text;
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free port, which is read back and released for the
        // caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
