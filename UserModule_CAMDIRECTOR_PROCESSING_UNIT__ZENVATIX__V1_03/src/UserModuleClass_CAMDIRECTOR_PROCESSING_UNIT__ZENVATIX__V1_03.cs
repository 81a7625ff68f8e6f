/*
 * Bridges control-system signals to a CamDirector device object held in G_DEVICE.
 * LogosSplusInitialize builds and registers the inputs, outputs and parameters and attaches their
 * handlers, and LogosSimplSharpInitialize creates the device. FunctionMain then hooks the status
 * callback, initialises the device from the four string parameters and applies debug mode if that
 * input is already high. After that, each input event forwards exactly one call to G_DEVICE.
 * Results come back through ONCOMMANDSTATUS, which copies the reason text to the status output and
 * raises one of two result flags.
 */
using System;
using Crestron;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusHelpers;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp; 
using Zenvatix.SimplSharp.CamDirector;

namespace UserModule_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03
{
    /// <summary>
    /// Module class whose instance owns every signal object and the single device; all handlers
    /// share G_DEVICE and the output signals as instance state.
    /// </summary>
    public class UserModuleClass_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03 : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        /// <summary>
        /// Each constant is the key under which its signal is constructed and added to the matching
        /// signal list in LogosSplusInitialize, so each value must stay unique within its own kind.
        /// </summary>
        const uint LIVEMODE__DigitalInput__ = 0;
        const uint EDITMODE__DigitalInput__ = 1;
        const uint DEBUGMODE__DigitalInput__ = 2;
        const uint COMMANDSENT__DigitalOutput__ = 0;
        const uint COMMANDFAILED__DigitalOutput__ = 1;
        const uint SWITCHSCENARIO__DOLLAR____AnalogSerialInput__ = 0;
        const uint SWITCHPRESET__DOLLAR____AnalogSerialInput__ = 1;
        const uint SWITCHCAMERA__DOLLAR____AnalogSerialInput__ = 2;
        const uint CUSTOMCMD__DOLLAR____AnalogSerialInput__ = 3;
        const uint STATUS__DOLLAR____AnalogSerialOutput__ = 0;
        const uint IPADDRESS__Parameter__ = 10;
        const uint USERNAME__Parameter__ = 11;
        const uint PASSWORD__Parameter__ = 12;
        const uint OPTIONALOFFLINEKEY__Parameter__ = 13;
        
        DigitalInput LIVEMODE;
        DigitalInput EDITMODE;
        DigitalInput DEBUGMODE;
        DigitalOutput COMMANDSENT;
        DigitalOutput COMMANDFAILED;
        StringInput SWITCHSCENARIO__DOLLAR__;
        StringInput SWITCHPRESET__DOLLAR__;
        StringInput SWITCHCAMERA__DOLLAR__;
        StringInput CUSTOMCMD__DOLLAR__;
        StringOutput STATUS__DOLLAR__;
        StringParameter IPADDRESS;
        StringParameter USERNAME;
        StringParameter PASSWORD;
        StringParameter OPTIONALOFFLINEKEY;
        /// <summary>
        /// Created in LogosSimplSharpInitialize and used by every handler and by FunctionMain
        /// without a null check.
        /// </summary>
        CamDirector G_DEVICE;
        SplusNVRAM _SplusNVRAM;
        
        /// <summary>
        /// Runs on each rising edge of LIVEMODE and forwards it as a LiveMode call; any exception
        /// goes to ObjectCatchHandler, and ObjectFinallyHandler runs on every path with the same
        /// event args.
        /// </summary>
        object LIVEMODE_OnPush_0 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                __context__.SourceCodeLine = 136;
                G_DEVICE . LiveMode ( ) ; 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
            return this;
            
        }
        
    /// <summary>
    /// Runs on each rising edge of EDITMODE and asks the device to enter edit mode, with the same
    /// catch and finally handling as the other handlers.
    /// </summary>
    private object EDITMODE_OnPush_1 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            __context__.SourceCodeLine = 141;
            G_DEVICE . EditMode ( ) ; 
            
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
        return this;
        
    }
    
/// <summary>
/// Paired with DEBUGMODE_OnRelease_3 so that the device's debug state follows the level of the
/// input: a push passes 1 and a release passes 0.
/// </summary>
private object DEBUGMODE_OnPush_2 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 146;
        G_DEVICE . DebugMode ( (int)( 1 )) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
    return this;
    
}

/// <summary>
/// Turns debug mode off when DEBUGMODE falls by passing 0; without this handler, debug mode would
/// stay on after the input went low.
/// </summary>
private object DEBUGMODE_OnRelease_3 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 151;
        G_DEVICE . DebugMode ( (int)( 0 )) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
    return this;
    
}

/// <summary>
/// Callback handed to G_DEVICE as its StatusDelegate in FunctionMain, so it runs when the device
/// reports a result rather than on a signal event. For that reason it starts with the
/// delegate-thread start code, and it has no catch block, so an exception here propagates back to
/// the caller.
/// </summary>
public void ONCOMMANDSTATUS ( ushort CODE , SimplSharpString REASON )
{
    CrestronString RESPONSE;
    // ASCII working string with room for 200 characters that holds the reason text before it is
    // sent to STATUS$.
    RESPONSE  = new CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 200, this );
    
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        
        __context__.SourceCodeLine = 157;
        RESPONSE  .UpdateValue ( REASON .ToString()  ) ; 
        __context__.SourceCodeLine = 158;
        // The status text is updated before the flags, so anything that reacts to a flag change
        // already sees the matching reason.
        STATUS__DOLLAR__  .UpdateValue ( RESPONSE  ) ; 
        __context__.SourceCodeLine = 160;
        // Only a CODE of exactly 1 counts as success; 0, 2 or any other value takes the failure
        // branch. For example, CODE 1 gives COMMANDSENT 1 and COMMANDFAILED 0, while CODE 0 gives
        // COMMANDSENT 0 and COMMANDFAILED 1.
        if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( CODE == 1 ))  ) ) 
            { 
            __context__.SourceCodeLine = 162;
            // The opposite flag is cleared before the new one is raised, so at no step do both
            // outputs read 1.
            COMMANDFAILED  . Value = (ushort) ( 0 ) ; 
            __context__.SourceCodeLine = 163;
            COMMANDSENT  . Value = (ushort) ( 1 ) ; 
            } 
        
        else 
            { 
            __context__.SourceCodeLine = 167;
            COMMANDSENT  . Value = (ushort) ( 0 ) ; 
            __context__.SourceCodeLine = 168;
            COMMANDFAILED  . Value = (ushort) ( 1 ) ; 
            } 
        
        
    }
    finally { ObjectFinallyHandler( ); }
}

/// <summary>
/// Fires each time the SWITCHSCENARIO$ string changes and passes the whole current value to
/// SwitchScenario. The input was created with a length of 100 in LogosSplusInitialize.
/// </summary>
private object SWITCHSCENARIO__DOLLAR___OnChange_4 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 174;
        G_DEVICE . SwitchScenario ( SWITCHSCENARIO__DOLLAR__ .ToString() ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
    return this;
    
}

/// <summary>
/// Forwards the full current text of SWITCHPRESET$ to SwitchPreset on every change.
/// </summary>
private object SWITCHPRESET__DOLLAR___OnChange_5 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 179;
        G_DEVICE . SwitchPreset ( SWITCHPRESET__DOLLAR__ .ToString() ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
    return this;
    
}

/// <summary>
/// Forwards the full current text of SWITCHCAMERA$ to SwitchCamera on every change.
/// </summary>
private object SWITCHCAMERA__DOLLAR___OnChange_6 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 184;
        G_DEVICE . SwitchCamera ( SWITCHCAMERA__DOLLAR__ .ToString() ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
    return this;
    
}

/// <summary>
/// Passes the CUSTOMCMD$ text to CustomCmd as it stands; this method does not check or change it.
/// </summary>
private object CUSTOMCMD__DOLLAR___OnChange_7 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 189;
        G_DEVICE . CustomCmd ( CUSTOMCMD__DOLLAR__ .ToString() ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); } 
    return this;
    
}

/// <summary>
/// Startup routine. It runs after both initialise methods have created the signals and the device.
/// </summary>
public override object FunctionMain (  object __obj__ )
{
    try
    {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        
        __context__.SourceCodeLine = 200;
        // The callback is assigned before Initialise, so any status the device reports from
        // initialisation onward reaches STATUS$ and the flags.
        G_DEVICE . CommandStatus  =  new StatusDelegate ( ONCOMMANDSTATUS )  ; 
        __context__.SourceCodeLine = 201;
        // The four parameter values are passed as strings in this order: address, user name,
        // password, offline key.
        G_DEVICE . Initialise ( IPADDRESS .ToString() , USERNAME .ToString() , PASSWORD .ToString() , OPTIONALOFFLINEKEY .ToString() ) ; 
        __context__.SourceCodeLine = 202;
        // The push and release handlers only react to transitions, so an input that is already
        // high at startup would not otherwise turn debug mode on.
        if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( DEBUGMODE  .Value == 1 ))  ) ) 
            { 
            __context__.SourceCodeLine = 204;
            G_DEVICE . DebugMode ( (int)( 1 )) ; 
            } 
        
        
    }
    
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( ); }
    // Returns the object it was given, unchanged.
    return __obj__;
    
}

    /// <summary>
    /// Each signal is built with its constant key and added to its list under that same key. The
    /// handlers are attached only after every signal exists.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        // The socket info object is used only to supply ResolveHostName to InitialParametersClass.
        SocketInfo __socketinfo__ = new SocketInfo( 1, this );
        InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName; 
        _SplusNVRAM = new SplusNVRAM( this );
        
        LIVEMODE = new DigitalInput( LIVEMODE__DigitalInput__, this );
        m_DigitalInputList.Add( LIVEMODE__DigitalInput__, LIVEMODE );
        
        EDITMODE = new DigitalInput( EDITMODE__DigitalInput__, this );
        m_DigitalInputList.Add( EDITMODE__DigitalInput__, EDITMODE );
        
        DEBUGMODE = new DigitalInput( DEBUGMODE__DigitalInput__, this );
        m_DigitalInputList.Add( DEBUGMODE__DigitalInput__, DEBUGMODE );
        
        COMMANDSENT = new DigitalOutput( COMMANDSENT__DigitalOutput__, this );
        m_DigitalOutputList.Add( COMMANDSENT__DigitalOutput__, COMMANDSENT );
        
        COMMANDFAILED = new DigitalOutput( COMMANDFAILED__DigitalOutput__, this );
        m_DigitalOutputList.Add( COMMANDFAILED__DigitalOutput__, COMMANDFAILED );
        
        // Each of the four string inputs is created with a length of 100.
        SWITCHSCENARIO__DOLLAR__ = new StringInput( SWITCHSCENARIO__DOLLAR____AnalogSerialInput__, 100, this );
        m_StringInputList.Add( SWITCHSCENARIO__DOLLAR____AnalogSerialInput__, SWITCHSCENARIO__DOLLAR__ );
        
        SWITCHPRESET__DOLLAR__ = new StringInput( SWITCHPRESET__DOLLAR____AnalogSerialInput__, 100, this );
        m_StringInputList.Add( SWITCHPRESET__DOLLAR____AnalogSerialInput__, SWITCHPRESET__DOLLAR__ );
        
        SWITCHCAMERA__DOLLAR__ = new StringInput( SWITCHCAMERA__DOLLAR____AnalogSerialInput__, 100, this );
        m_StringInputList.Add( SWITCHCAMERA__DOLLAR____AnalogSerialInput__, SWITCHCAMERA__DOLLAR__ );
        
        CUSTOMCMD__DOLLAR__ = new StringInput( CUSTOMCMD__DOLLAR____AnalogSerialInput__, 100, this );
        m_StringInputList.Add( CUSTOMCMD__DOLLAR____AnalogSerialInput__, CUSTOMCMD__DOLLAR__ );
        
        STATUS__DOLLAR__ = new StringOutput( STATUS__DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( STATUS__DOLLAR____AnalogSerialOutput__, STATUS__DOLLAR__ );
        
        IPADDRESS = new StringParameter( IPADDRESS__Parameter__, this );
        m_ParameterList.Add( IPADDRESS__Parameter__, IPADDRESS );
        
        USERNAME = new StringParameter( USERNAME__Parameter__, this );
        m_ParameterList.Add( USERNAME__Parameter__, USERNAME );
        
        PASSWORD = new StringParameter( PASSWORD__Parameter__, this );
        m_ParameterList.Add( PASSWORD__Parameter__, PASSWORD );
        
        OPTIONALOFFLINEKEY = new StringParameter( OPTIONALOFFLINEKEY__Parameter__, this );
        m_ParameterList.Add( OPTIONALOFFLINEKEY__Parameter__, OPTIONALOFFLINEKEY );
        
        
        LIVEMODE.OnDigitalPush.Add( new InputChangeHandlerWrapper( LIVEMODE_OnPush_0, false ) );
        EDITMODE.OnDigitalPush.Add( new InputChangeHandlerWrapper( EDITMODE_OnPush_1, false ) );
        DEBUGMODE.OnDigitalPush.Add( new InputChangeHandlerWrapper( DEBUGMODE_OnPush_2, false ) );
        // DEBUGMODE is the only input with both a push handler and a release handler.
        DEBUGMODE.OnDigitalRelease.Add( new InputChangeHandlerWrapper( DEBUGMODE_OnRelease_3, false ) );
        SWITCHSCENARIO__DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( SWITCHSCENARIO__DOLLAR___OnChange_4, false ) );
        SWITCHPRESET__DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( SWITCHPRESET__DOLLAR___OnChange_5, false ) );
        SWITCHCAMERA__DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( SWITCHCAMERA__DOLLAR___OnChange_6, false ) );
        CUSTOMCMD__DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( CUSTOMCMD__DOLLAR___OnChange_7, false ) );
        
        // The NVRAM structure declares no fields, so it holds no persisted values for this module.
        // It is still populated and assigned to NVRAM.
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
        
    }
    
    /// <summary>
    /// Creates the single device instance. The handlers and FunctionMain dereference G_DEVICE
    /// directly, so this must run before any of them.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        
        
        G_DEVICE  = new Zenvatix.SimplSharp.CamDirector.CamDirector();
        
    }
    
    public UserModuleClass_CAMDIRECTOR_PROCESSING_UNIT__ZENVATIX__V1_03 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    
    /// <summary>
    /// Helper in the S+ style: it returns 1 for a null object and 0 for anything else, as an int
    /// rather than a bool.
    /// </summary>
    public int IsNull ( object obj )
    {
        
        if ( obj == null ) 
            { 
            return (int)( 1) ; 
            } 
        
        return (int)( 0) ; 
        
    }
    
    
    /// <summary>
    /// Empty non-volatile structure that LogosSplusInitialize creates and assigns to NVRAM.
    /// </summary>
    [SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
        
        
    }
    
    
    /// <summary>
    /// Wraps CEvent so that Reset, Set and Wait return 1 for true and 0 for false, matching the
    /// integer truth values used elsewhere in this class.
    /// </summary>
    public class __CEvent__ : CEvent
    {
        public __CEvent__() {}
        public void Close() { base.Close(); }
        public int Reset() { return base.Reset() ? 1 : 0; }
        public int Set() { return base.Set() ? 1 : 0; }
        public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
    }
    /// <summary>
    /// Wraps CMutex in the same way; WaitForMutex returns 1 or 0 instead of a bool, and Close and
    /// ReleaseMutex simply pass through.
    /// </summary>
    public class __CMutex__ : CMutex
    {
        public __CMutex__() {}
        public void Close() { base.Close(); }
        public void ReleaseMutex() { base.ReleaseMutex(); }
        public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
    }
}
}
