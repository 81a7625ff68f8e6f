// Stand-in for the Crestron SIMPL# runtime of a control processor (Crestron.SimplSharp and
// Crestron.SimplSharp.Cryptography): only the members that the module and the library call, each
// handing on to .NET. Not Crestron's code.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// The processor's error log: one line on the console for each entry, with its level.
    /// </summary>
    public static class ErrorLog
    {
        public static void Notice(string message) => Console.WriteLine("Notice: " + message);
        public static void Warn(string message) => Console.WriteLine("Warning: " + message);
        public static void Error(string message) => Console.WriteLine("Error: " + message);
    }

    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value) { _value = value; }

        public override string ToString() => _value;
    }

    public class CCriticalSection
    {
    }

    public class CEvent
    {
        private readonly AutoResetEvent _event = new AutoResetEvent(false);

        public void Close() => _event.Close();
        public bool Reset() => _event.Reset();
        public bool Set() => _event.Set();
        public bool Wait(int timeOutInMs) => _event.WaitOne(timeOutInMs);
    }

    public class CMutex
    {
        private readonly Mutex _mutex = new Mutex();

        public void Close() => _mutex.Close();
        public void ReleaseMutex() => _mutex.ReleaseMutex();
        public bool WaitForMutex() => _mutex.WaitOne();
    }

    public static class InitialParametersClass
    {
        public static Func<string, string> ResolveHostName;

        /// <summary>
        /// The processor's program folder; here the running program's own folder unless the host sets another.
        /// </summary>
        public static string ProgramDirectory = AppContext.BaseDirectory;
    }

    /// <summary>
    /// The processor's Ethernet adapter: this machine's first adapter that is not a loopback.
    /// </summary>
    public static class CrestronEthernetHelper
    {
        public static event EventHandler LinkChanged;

        static CrestronEthernetHelper()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => LinkChanged?.Invoke(null, EventArgs.Empty);
        }

        public static string GetMacAddress() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ?.GetPhysicalAddress().ToString() ?? "";
    }
}

namespace Crestron.SimplSharp.Cryptography
{
    public static class MD5
    {
        public static System.Security.Cryptography.MD5 Create() => System.Security.Cryptography.MD5.Create();
    }
}
