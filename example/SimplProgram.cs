// The SIMPL program's part of a control processor, and no more: creates the module as the processor does,
// sets its parameters, starts it, then sets its inputs by their SIMPL+ names from standard input
// ("NAME VALUE" lines) and prints every output change as "NAME VALUE".
// Run: dotnet run --project example -- <ip:port> <username> <password> [offline key]
using System;
using Crestron.Logos.SplusObjects;
using UserModule_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03;

public static class SimplProgram
{
    private static readonly string[] DigitalInputs = { "LIVEMODE", "EDITMODE", "DEBUGMODE" };
    private static readonly string[] SerialInputs = { "SWITCHSCENARIO$", "SWITCHPRESET$", "SWITCHCAMERA$", "CUSTOMCMD$" };
    private static readonly string[] DigitalOutputs = { "COMMANDSENT", "COMMANDFAILED" };
    private const uint FirstParameter = 10;

    public static int Main(string[] args)
    {
        if (args.Length < 3 || args.Length > 4)
        {
            Console.Error.WriteLine("usage: example <ip:port> <username> <password> [offline key]");
            return 1;
        }

        var module = Load(args, (name, value) => Console.WriteLine(name + " " + value));
        module.FunctionMain(null);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            int space = line.IndexOf(' ');
            if (!SetInput(module, space < 0 ? line : line.Substring(0, space), space < 0 ? "" : line.Substring(space + 1)))
                Console.Error.WriteLine("not an input of the module: " + line);
        }

        return 0;
    }

    /// <summary>
    /// Creates the module, fills its parameters in order from index 10, joins its outputs to onOutput and
    /// makes its device; FunctionMain is left to the caller, so that input levels can be set before it.
    /// </summary>
    public static UserModuleClass_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03 Load(string[] parameters, Action<string, string> onOutput)
    {
        var module = new UserModuleClass_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03("CAMDIRECTOR", "1", CrestronStringEncoding.eEncodingASCII);
        module.LogosSplusInitialize();
        for (uint i = 0; i < parameters.Length; i++)
            module.m_ParameterList[FirstParameter + i].Value = parameters[i];
        for (uint i = 0; i < DigitalOutputs.Length; i++)
        {
            string name = DigitalOutputs[i];
            module.m_DigitalOutputList[i].Changed += value => onOutput(name, value.ToString());
        }

        module.m_StringOutputList[0].Changed += value => onOutput("STATUS$", value);
        module.LogosSimplSharpInitialize();
        return module;
    }

    /// <summary>
    /// Sets the input of that SIMPL+ name; false when the module has no such input or the level is no number.
    /// </summary>
    public static bool SetInput(SplusObject module, string name, string value)
    {
        int digital = Array.IndexOf(DigitalInputs, name);
        int serial = Array.IndexOf(SerialInputs, name);
        ushort level;
        if (digital >= 0 && ushort.TryParse(value, out level))
            module.m_DigitalInputList[(uint) digital].Value = level;
        else if (serial >= 0)
            module.m_StringInputList[(uint) serial].Value = value;
        else
            return false;
        return true;
    }
}
