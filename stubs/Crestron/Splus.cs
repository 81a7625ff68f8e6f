// Stand-in for the Crestron SIMPL+ runtime of a control processor (Crestron.Logos.*): the base class of a
// SIMPL+ module, its signals and helpers, with only the members that the module calls. The host (a SIMPL
// program) sets parameters and inputs and reads outputs by index, through the lists the module fills;
// handlers run on the caller's thread. Not Crestron's code.
using System;
using System.Collections.Generic;
using System.Net;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    public enum CrestronStringEncoding
    {
        eEncodingASCII
    }

    public class SignalEventArgs : EventArgs
    {
    }

    public class SplusExecutionContext
    {
        public int SourceCodeLine;
    }

    public class InputChangeHandlerWrapper
    {
        private readonly Func<object, object> _handler;

        public InputChangeHandlerWrapper(Func<object, object> handler, bool unused) { _handler = handler; }

        internal static void RunAll(List<InputChangeHandlerWrapper> handlers)
        {
            foreach (var wrapper in handlers)
                wrapper._handler(new SignalEventArgs());
        }
    }

    public abstract class SplusObject
    {
        public readonly Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
        public readonly Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
        public readonly Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
        public readonly Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
        public readonly Dictionary<uint, StringParameter> m_ParameterList = new Dictionary<uint, StringParameter>();
        protected SplusStructureBase NVRAM;

        protected SplusObject(string instanceName, string referenceId, CrestronStringEncoding encoding) { }

        public abstract object FunctionMain(object obj);
        public abstract void LogosSplusInitialize();
        public abstract void LogosSimplSharpInitialize();

        protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs args) => new SplusExecutionContext();
        protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode() => new SplusExecutionContext();
        protected SplusExecutionContext SplusFunctionMainStartCode() => new SplusExecutionContext();
        protected void ObjectCatchHandler(Exception e) => ErrorLog.Error(e.GetType().Name + " in module: " + e.Message);
        protected void ObjectFinallyHandler(SignalEventArgs args = null) { }

        internal static string Cut(string value, int length) => value.Length > length ? value.Substring(0, length) : value;
    }

    /// <summary>
    /// Runs its push handlers when the host takes it from low to high, its release handlers from high to low.
    /// </summary>
    public class DigitalInput
    {
        public readonly List<InputChangeHandlerWrapper> OnDigitalPush = new List<InputChangeHandlerWrapper>();
        public readonly List<InputChangeHandlerWrapper> OnDigitalRelease = new List<InputChangeHandlerWrapper>();
        private ushort _value;

        public DigitalInput(uint index, SplusObject owner) { }

        public ushort Value
        {
            get => _value;
            set
            {
                bool wasHigh = _value != 0;
                _value = value;
                if (wasHigh != (value != 0))
                    InputChangeHandlerWrapper.RunAll(value != 0 ? OnDigitalPush : OnDigitalRelease);
            }
        }
    }

    /// <summary>
    /// Keeps at most its declared length of what the host sends, and runs its change handlers on every value.
    /// </summary>
    public class StringInput
    {
        public readonly List<InputChangeHandlerWrapper> OnSerialChange = new List<InputChangeHandlerWrapper>();
        private readonly int _maxLength;
        private string _value = "";

        public StringInput(uint index, int maxLength, SplusObject owner) { _maxLength = maxLength; }

        public string Value
        {
            get => _value;
            set
            {
                _value = SplusObject.Cut(value, _maxLength);
                InputChangeHandlerWrapper.RunAll(OnSerialChange);
            }
        }

        public override string ToString() => _value;
    }

    public class DigitalOutput
    {
        private ushort _value;

        public DigitalOutput(uint index, SplusObject owner) { }

        /// <summary>
        /// Reports each change of level to the host.
        /// </summary>
        public event Action<ushort> Changed;

        public ushort Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                Changed?.Invoke(value);
            }
        }
    }

    public class StringOutput
    {
        public StringOutput(uint index, SplusObject owner) { }

        /// <summary>
        /// Reports every value the module sends to the host.
        /// </summary>
        public event Action<string> Changed;

        public void UpdateValue(CrestronString value) => Changed?.Invoke(value.ToString());
    }

    public class StringParameter
    {
        public StringParameter(uint index, SplusObject owner) { }

        public string Value { get; set; } = "";

        public override string ToString() => Value;
    }

    public class CrestronString
    {
        private readonly int _capacity;
        private string _value = "";

        public CrestronString(CrestronStringEncoding encoding, int capacity, SplusObject owner) { _capacity = capacity; }

        public void UpdateValue(string value) => _value = SplusObject.Cut(value, _capacity);

        public override string ToString() => _value;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplusStructAttribute : Attribute
    {
        public SplusStructAttribute(int index, bool first, bool second) { }
    }

    public class SplusStructureBase
    {
        public SplusStructureBase(SplusObject caller) { }

        public void PopulateCustomAttributeList(bool value) { }
    }
}

namespace Crestron.Logos.SplusLibrary
{
    public static class Functions
    {
        public static bool TestForTrue(int value) => value != 0;
        public static int BoolToInt(bool value) => value ? 1 : 0;
    }
}

namespace Crestron.Logos.SplusHelpers
{
    public class SocketInfo
    {
        public SocketInfo(int count, Crestron.Logos.SplusObjects.SplusObject owner) { }

        public string ResolveHostName(string hostName) => Dns.GetHostAddresses(hostName)[0].ToString();
    }
}
