#region Definitions
// custom exceptions
// must maintain 1:1 mapping with cnException.hpp for 
// exceptions and assertion functions in CLI API to work properly
#endregion


namespace sFndCLIWrapper
{
  /// <summary>
  /// General failure type, built like every other class here as a direct cnException subclass. The
  /// more specific types below are its siblings, not subclasses, so a catch of cliCNErrFail never
  /// intercepts them; catch cnException to handle every error type in this namespace in one clause.
  /// </summary>
  public class cliCNErrFail : cnException
  {
    /// <summary>
    /// Forwards an existing cliCNErrFail unchanged to the cnException constructor. Every other
    /// class in this namespace has the same overload, also typed as cliCNErrFail, so a general
    /// failure object is the one common input from which any specific type can be built.
    /// </summary>
    public cliCNErrFail(cliCNErrFail p)
      :base(p)
    { }

    /// <summary>
    /// cliCNErrCode and _cnErrCode are separate parameter types, so the caller passes whichever
    /// code form it holds. The overload is chosen at compile time by the argument's static type.
    /// </summary>
    public cliCNErrFail(cliCNErrCode errCode)
        : base(errCode)
    { }

    /// <summary>
    /// No message is supplied on this path, so any text the exception carries is left entirely to
    /// cnException.
    /// </summary>
    public cliCNErrFail(_cnErrCode errCode)
        : base(errCode)
    { }

    /// <summary>
    /// Only the _cnErrCode form accepts a caller message; no class in this namespace has a
    /// constructor taking a cliCNErrCode together with a message.
    /// </summary>
    public cliCNErrFail(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Adds no fields or members of its own. Its only role is to be a distinct type that a catch
  /// clause can select, with the code and any message passed straight through to cnException.
  /// </summary>
  public class cliCNErrTimeout : cnException
  {
    /// <summary>
    /// The parameter is a cliCNErrFail, not a cliCNErrTimeout. A caught general failure can
    /// therefore be wrapped into this type, but there is no overload that takes another
    /// cliCNErrTimeout, and the same holds for every class below.
    /// </summary>
    public cliCNErrTimeout(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrTimeout(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTimeout(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTimeout(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Shares no base with cliCNErrFrame or cliCNErrPktErr beyond cnException, so a handler that
  /// wants all three must name each type or catch cnException.
  /// </summary>
  public class cliCNErrChecksum : cnException
  {
    public cliCNErrChecksum(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrChecksum(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrChecksum(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrChecksum(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Unrelated by type to cliCNErrAddrRange, cliCNErrRespAddr and cliCNErrAddrLock despite the
  /// similar names; each stands alone under cnException.
  /// </summary>
  public class cliCNErrDevAddr : cnException
  {
    public cliCNErrDevAddr(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrDevAddr(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDevAddr(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDevAddr(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Follows the same four-overload shape as every sibling. Copying an existing class when adding a
  /// type keeps that constructor set uniform across the namespace.
  /// </summary>
  public class cliCNErrTooMany : cnException
  {
    public cliCNErrTooMany(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrTooMany(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTooMany(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTooMany(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// One of four Resp-named types, with cliCNErrRespAddr, cliCNErrRespFailed and
  /// cliCNErrRespTimeout. They share only cnException, so a catch for one never sees the others.
  /// </summary>
  public class cliCNErrRespFmt : cnException
  {
    public cliCNErrRespFmt(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrRespFmt(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespFmt(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespFmt(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Plain cnException subclass; it carries only what its chosen constructor passes to the base.
  /// </summary>
  public class cliCNErrRespAddr : cnException
  {
    public cliCNErrRespAddr(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrRespAddr(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespAddr(_cnErrCode errCode)
        : base(errCode)
    { }

    /// <summary>
    /// The message goes straight to cnException with no check here, so whether a null or empty
    /// string is accepted is decided by the base class.
    /// </summary>
    public cliCNErrRespAddr(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Separate from cliCNErrCmdOffline. Handling both offline-named types together needs two catch
  /// clauses or one for cnException.
  /// </summary>
  public class cliCNErrOffline : cnException
  {
    public cliCNErrOffline(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrOffline(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Unrelated by type to cliCNErrParamNotInit and cliCNErrBadArg, so argument-related handling
  /// that covers all three must list each one.
  /// </summary>
  public class cliCNErrParamRange : cnException
  {
    public cliCNErrParamRange(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrParamRange(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrParamRange(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrParamRange(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Stateless; the only data it holds comes from the constructor argument handed to cnException.
  /// </summary>
  public class cliCNErrMemLow : cnException
  {
    public cliCNErrMemLow(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrMemLow(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrMemLow(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrMemLow(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOS : cnException
  {
    /// <summary>
    /// This overload is the only way to build this type from an existing exception object rather
    /// than from a code.
    /// </summary>
    public cliCNErrOS(cliCNErrFail p)
        : base(p)
    { }
    public cliCNErrOS(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOS(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOS(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Distinct from cliCNErrPortProblem and cliCNErrInSerialPort. Because none of these siblings
  /// derives from another, the order of their catch clauses does not matter.
  /// </summary>
  public class cliCNErrClosed : cnException
  {
    public cliCNErrClosed(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrClosed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrClosed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrClosed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// A catch for cnException placed before this type, or any sibling, in the same try statement
  /// makes the later clause unreachable, which is a compile error in C#. Specific catches must come
  /// first.
  /// </summary>
  public class cliCNErrValue : cnException
  {
    public cliCNErrValue(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrValue(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrValue(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrValue(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// No constructor checks its code argument. Whatever cliCNErrCode or _cnErrCode value is given is
  /// forwarded, even one that matches a different error type.
  /// </summary>
  public class cliCNErrFrame : cnException
  {
    public cliCNErrFrame(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrFrame(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFrame(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFrame(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Distinct from cliCNErrWrongNodeType; both are direct cnException subclasses.
  /// </summary>
  public class cliCNErrUnknDevice : cnException
  {
    public cliCNErrUnknDevice(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrUnknDevice(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrUnknDevice(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrUnknDevice(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// One of several timeout-named types, with cliCNErrTimeout, cliCNErrRespTimeout,
  /// cliCNErrCmdTimeout, cliCNErrDefRespTO and the two P2P types. None inherits from another, so
  /// one handler for all of them needs cnException or a when filter that tests each type.
  /// </summary>
  public class cliCNErrDevWaitTo : cnException
  {
    public cliCNErrDevWaitTo(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrDevWaitTo(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDevWaitTo(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDevWaitTo(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Every constructor body is empty; all the exception carries is set by the cnException
  /// constructor it calls.
  /// </summary>
  public class cliCNErrPktErr : cnException
  {
    public cliCNErrPktErr(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrPktErr(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrPktErr(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrPktErr(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Unrelated by type to the Overrun-named classes such as cliCNErrAttnOverrun and
  /// cliCNErrDataAcqOverrun.
  /// </summary>
  public class cliCNErrBufOverflow : cnException
  {
    public cliCNErrBufOverflow(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrBufOverflow(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrBufOverflow(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrBufOverflow(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Paired in name with cliCNErrTxBusy but not in type; each derives from cnException alone.
  /// </summary>
  public class cliCNErrRxAccess : cnException
  {
    public cliCNErrRxAccess(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrRxAccess(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRxAccess(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRxAccess(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// There is no static factory, only public constructors, so any code that raises this type
  /// creates it with new and one of these four overloads.
  /// </summary>
  public class cliCNErrNotImpl : cnException
  {
    public cliCNErrNotImpl(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrNotImpl(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNotImpl(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNotImpl(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Another standalone cnException subclass, selected in catch clauses by its exact type.
  /// </summary>
  public class cliCNErrPortProblem : cnException
  {
    public cliCNErrPortProblem(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrPortProblem(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrPortProblem(_cnErrCode errCode)
        : base(errCode)
    { }

    /// <summary>
    /// The argument order is code first, then message, matching the base call; swapping them would
    /// not match any overload.
    /// </summary>
    public cliCNErrPortProblem(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Distinct from cliCNErrResourceBusy. A handler meant for both Busy-named types must name each
  /// or catch cnException.
  /// </summary>
  public class cliCNErrTxBusy : cnException
  {
    public cliCNErrTxBusy(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrTxBusy(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTxBusy(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTxBusy(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrInSerialPort : cnException
  {
    /// <summary>
    /// The cliCNErrFail argument is passed as it is; a null reference reaches the cnException
    /// constructor without being checked here.
    /// </summary>
    public cliCNErrInSerialPort(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrInSerialPort(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrInSerialPort(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrInSerialPort(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Unrelated by type to cliCNErrParamRange, despite the shared Param prefix.
  /// </summary>
  public class cliCNErrParamNotInit : cnException
  {
    public cliCNErrParamNotInit(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrParamNotInit(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrParamNotInit(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrParamNotInit(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Separate from cliCNErrNoTestInitErr despite the shared word in their names; neither derives
  /// from the other.
  /// </summary>
  public class cliCNErrTestIncomplete : cnException
  {
    public cliCNErrTestIncomplete(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrTestIncomplete(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTestIncomplete(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrTestIncomplete(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Unrelated by type to cliCNErrRdCommIrq.
  /// </summary>
  public class cliCNErrIrqFailed : cnException
  {
    public cliCNErrIrqFailed(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrIrqFailed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrIrqFailed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrIrqFailed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Distinct from both cliCNErrOffline and cliCNErrCmdTimeout; it is caught only by its own type
  /// or by cnException.
  /// </summary>
  public class cliCNErrCmdOffline : cnException
  {
    public cliCNErrCmdOffline(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrCmdOffline(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdOffline(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdOffline(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Shares nothing beyond cnException with cliCNErrSendLocked or cliCNErrSendUnlock.
  /// </summary>
  public class cliCNErrAddrLock : cnException
  {
    public cliCNErrAddrLock(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrAddrLock(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAddrLock(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAddrLock(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Sibling of cliCNErrTxBusy, with no common base between them other than cnException.
  /// </summary>
  public class cliCNErrResourceBusy : cnException
  {
    public cliCNErrResourceBusy(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrResourceBusy(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrResourceBusy(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrResourceBusy(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// One of four Overrun-named types, with cliCNErrDataAcqOverrun, cliCNErrHostAppOverrun and
  /// cliCNErrHostDiagOverrun, none of which derives from another.
  /// </summary>
  public class cliCNErrAttnOverrun : cnException
  {
    public cliCNErrAttnOverrun(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrAttnOverrun(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAttnOverrun(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAttnOverrun(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrNoTestInitErr : cnException
  {
    public cliCNErrNoTestInitErr(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrNoTestInitErr(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNoTestInitErr(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNoTestInitErr(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Sibling of cliCNErrP2PDelayTimeout, not its base or subclass, so catching one leaves the other
  /// uncaught.
  /// </summary>
  public class cliCNErrP2PMoveTimeout : cnException
  {
    public cliCNErrP2PMoveTimeout(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrP2PMoveTimeout(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrP2PMoveTimeout(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrP2PMoveTimeout(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Standalone timeout-named type; see cliCNErrP2PMoveTimeout for its nearest sibling.
  /// </summary>
  public class cliCNErrP2PDelayTimeout : cnException
  {
    public cliCNErrP2PDelayTimeout(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrP2PDelayTimeout(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrP2PDelayTimeout(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrP2PDelayTimeout(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Built like any other error type. The class carries no ObsoleteAttribute, so using it produces
  /// no compile-time warning.
  /// </summary>
  public class cliCNErrDeprecated : cnException
  {
    public cliCNErrDeprecated(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrDeprecated(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDeprecated(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDeprecated(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Distinct from cliCNErrNetDiagFailed and cliCNErrNoNodesDetected.
  /// </summary>
  public class cliCNErrNetErrsDetect : cnException
  {
    public cliCNErrNetErrsDetect(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrNetErrsDetect(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetErrsDetect(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetErrsDetect(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass; code holding a cnException can test for it with is or a type
  /// pattern.
  /// </summary>
  public class cliCNErrNoNodesDetected : cnException
  {
    public cliCNErrNoNodesDetected(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrNoNodesDetected(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNoNodesDetected(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNoNodesDetected(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// One of three DataAcq-named types, with cliCNErrDataAcqEmpty and cliCNErrDataAcqOverrun; each
  /// must be caught separately or through cnException.
  /// </summary>
  public class cliCNErrDataAcqInvalid : cnException
  {
    public cliCNErrDataAcqInvalid(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrDataAcqInvalid(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDataAcqInvalid(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDataAcqInvalid(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// DataAcq-named sibling with no type link to the other two.
  /// </summary>
  public class cliCNErrDataAcqEmpty : cnException
  {
    public cliCNErrDataAcqEmpty(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrDataAcqEmpty(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDataAcqEmpty(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDataAcqEmpty(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrBadArg : cnException
  {
    public cliCNErrBadArg(cliCNErrFail p)
        : base(p)
    { }

    /// <summary>
    /// Passing a cliCNErrCode selects this overload and a _cnErrCode the next one; the choice is
    /// fixed at compile time by the argument's static type.
    /// </summary>
    public cliCNErrBadArg(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrBadArg(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrBadArg(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Sibling of cliCNErrUnknDevice, unrelated to it beyond cnException.
  /// </summary>
  public class cliCNErrWrongNodeType : cnException
  {
    public cliCNErrWrongNodeType(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrWrongNodeType(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrWrongNodeType(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrWrongNodeType(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrBaudNotSupported : cnException
  {
    public cliCNErrBaudNotSupported(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrBaudNotSupported(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrBaudNotSupported(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrBaudNotSupported(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// First of three Send-named types, with cliCNErrSendLocked and cliCNErrSendUnlock. Each is a
  /// direct cnException subclass.
  /// </summary>
  public class cliCNErrSendFailed : cnException
  {
    public cliCNErrSendFailed(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrSendFailed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrSendFailed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrSendFailed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Send-named sibling, independent of cliCNErrAddrLock.
  /// </summary>
  public class cliCNErrSendLocked : cnException
  {
    public cliCNErrSendLocked(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrSendLocked(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrSendLocked(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrSendLocked(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Send-named sibling with the same four constructors.
  /// </summary>
  public class cliCNErrSendUnlock : cnException
  {
    public cliCNErrSendUnlock(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrSendUnlock(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrSendUnlock(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrSendUnlock(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Resp-named sibling; see cliCNErrRespFmt for the group.
  /// </summary>
  public class cliCNErrRespFailed : cnException
  {
    public cliCNErrRespFailed(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrRespFailed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespFailed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespFailed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Unrelated by type to cliCNErrTimeout and cliCNErrDefRespTO, so each needs its own catch.
  /// </summary>
  public class cliCNErrRespTimeout : cnException
  {
    public cliCNErrRespTimeout(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrRespTimeout(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespTimeout(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRespTimeout(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Timeout-named type distinct from cliCNErrCmdOffline and the other timeout types.
  /// </summary>
  public class cliCNErrCmdTimeout : cnException
  {
    public cliCNErrCmdTimeout(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrCmdTimeout(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdTimeout(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdTimeout(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass, caught by its own name or through cnException.
  /// </summary>
  public class cliCNErrCanceled : cnException
  {
    public cliCNErrCanceled(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrCanceled(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCanceled(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCanceled(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrThreadCreate : cnException
  {
    public cliCNErrThreadCreate(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrThreadCreate(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrThreadCreate(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrThreadCreate(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrUnsolicited : cnException
  {
    public cliCNErrUnsolicited(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrUnsolicited(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrUnsolicited(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrUnsolicited(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Timeout-named type under an abbreviated name; like the others it has no shared timeout base.
  /// </summary>
  public class cliCNErrDefRespTO : cnException
  {
    public cliCNErrDefRespTO(cliCNErrFail p)
        : base(p)
    { }

    public cliCNErrDefRespTO(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDefRespTO(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDefRespTO(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Sibling of cliCNErrDevAddr and cliCNErrRespAddr, unrelated to them by type.
  /// </summary>
  public class cliCNErrAddrRange : cnException
  {
    public cliCNErrAddrRange(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrAddrRange(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAddrRange(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAddrRange(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrWrongSrc : cnException
  {
    public cliCNErrWrongSrc(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrWrongSrc(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrWrongSrc(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrWrongSrc(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrFlushMany : cnException
  {
    public cliCNErrFlushMany(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrFlushMany(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFlushMany(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFlushMany(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrPrioFailed : cnException
  {
    public cliCNErrPrioFailed(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrPrioFailed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrPrioFailed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrPrioFailed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Distinct from cliCNErrNetErrsDetect despite the shared Net prefix.
  /// </summary>
  public class cliCNErrNetDiagFailed : cnException
  {
    public cliCNErrNetDiagFailed(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrNetDiagFailed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetDiagFailed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetDiagFailed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Irq-named sibling of cliCNErrIrqFailed with no shared base between them beyond cnException.
  /// </summary>
  public class cliCNErrRdCommIrq : cnException
  {
    public cliCNErrRdCommIrq(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrRdCommIrq(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRdCommIrq(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrRdCommIrq(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrNullReturn : cnException
  {
    public cliCNErrNullReturn(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrNullReturn(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNullReturn(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNullReturn(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrResetFailed : cnException
  {
    public cliCNErrResetFailed(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrResetFailed(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrResetFailed(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrResetFailed(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Direct cnException subclass with the standard constructor set.
  /// </summary>
  public class cliCNErrLogChanged : cnException
  {
    public cliCNErrLogChanged(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrLogChanged(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrLogChanged(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrLogChanged(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// DataAcq-named and Overrun-named at once, yet it belongs to neither group by type; only
  /// cnException links it to them.
  /// </summary>
  public class cliCNErrDataAcqOverrun : cnException
  {
    public cliCNErrDataAcqOverrun(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrDataAcqOverrun(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDataAcqOverrun(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDataAcqOverrun(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Overrun-named sibling of cliCNErrHostDiagOverrun, unrelated to it by type.
  /// </summary>
  public class cliCNErrHostAppOverrun : cnException
  {
    public cliCNErrHostAppOverrun(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrHostAppOverrun(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrHostAppOverrun(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrHostAppOverrun(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// Overrun-named sibling of cliCNErrHostAppOverrun.
  /// </summary>
  public class cliCNErrHostDiagOverrun : cnException
  {
    public cliCNErrHostDiagOverrun(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrHostDiagOverrun(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrHostDiagOverrun(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrHostDiagOverrun(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  /// <summary>
  /// A type added for a new error needs cnException as its direct base and all four constructor
  /// overloads, matching the pattern every class here follows.
  /// </summary>
  public class cliCNErrFileWrite : cnException
  {
    public cliCNErrFileWrite(cliCNErrFail p)
      : base(p)
    { }

    public cliCNErrFileWrite(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFileWrite(_cnErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFileWrite(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErr24vOff : cnException
  {
    public cliCNErr24vOff(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErr24vOff(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrAppNetOnly : cnException
  {
    public cliCNErrAppNetOnly(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrAppNetOnly(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdAccessLvl : cnException
  {
    public cliCNErrCmdAccessLvl(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdAccessLvl(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdArgs : cnException
  {
    public cliCNErrCmdArgs(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdArgs(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdCmdUnk : cnException
  {
    public cliCNErrCmdCmdUnk(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdCmdUnk(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdEeHw : cnException
  {
    public cliCNErrCmdEeHw(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdEeHw(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdIexError : cnException
  {
    public cliCNErrCmdIexError(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdIexError(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdInAttn : cnException
  {
    public cliCNErrCmdInAttn(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdInAttn(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdInternal : cnException
  {
    public cliCNErrCmdInternal(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdInternal(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdMvBlocked : cnException
  {
    public cliCNErrCmdMvBlocked(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdMvBlocked(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdMvEstopped : cnException
  {
    public cliCNErrCmdMvEstopped(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdMvEstopped(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdMvFull : cnException
  {
    public cliCNErrCmdMvFull(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdMvFull(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdMvRange : cnException
  {
    public cliCNErrCmdMvRange(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdMvRange(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdMvShutdown : cnException
  {
    public cliCNErrCmdMvShutdown(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdMvShutdown(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdMvSpec : cnException
  {
    public cliCNErrCmdMvSpec(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdMvSpec(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrCmdWrFail : cnException
  {
    public cliCNErrCmdWrFail(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrCmdWrFail(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrDictCreation : cnException
  {
    public cliCNErrDictCreation(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrDictCreation(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrFileBad : cnException
  {
    public cliCNErrFileBad(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFileBad(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrFileEnabled : cnException
  {
    public cliCNErrFileEnabled(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFileEnabled(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrFileOpen : cnException
  {
    public cliCNErrFileOpen(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFileOpen(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrFileWrong : cnException
  {
    public cliCNErrFileWrong(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrFileWrong(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNetChksum : cnException
  {
    public cliCNErrNetChksum(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetChksum(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNetFrag : cnException
  {
    public cliCNErrNetFrag(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetFrag(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNetPortOverrun : cnException
  {
    public cliCNErrNetPortOverrun(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetPortOverrun(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNetStray : cnException
  {
    public cliCNErrNetStray(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNetStray(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNoSettings : cnException
  {
    public cliCNErrNoSettings(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNoSettings(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNodeAttn : cnException
  {
    public cliCNErrNodeAttn(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNodeAttn(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrNodeInMotion : cnException
  {
    public cliCNErrNodeInMotion(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrNodeInMotion(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline00 : cnException
  {
    public cliCNErrOffline00(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline00(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline01 : cnException
  {
    public cliCNErrOffline01(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline01(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline02 : cnException
  {
    public cliCNErrOffline02(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline02(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline03 : cnException
  {
    public cliCNErrOffline03(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline03(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline04 : cnException
  {
    public cliCNErrOffline04(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline04(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline05 : cnException
  {
    public cliCNErrOffline05(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline05(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline06 : cnException
  {
    public cliCNErrOffline06(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline06(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline07 : cnException
  {
    public cliCNErrOffline07(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline07(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline08 : cnException
  {
    public cliCNErrOffline08(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline08(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline09 : cnException
  {
    public cliCNErrOffline09(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline09(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline10 : cnException
  {
    public cliCNErrOffline10(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline10(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline11 : cnException
  {
    public cliCNErrOffline11(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline11(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline12 : cnException
  {
    public cliCNErrOffline12(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline12(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline13 : cnException
  {
    public cliCNErrOffline13(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline13(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline14 : cnException
  {
    public cliCNErrOffline14(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline14(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrOffline15 : cnException
  {
    public cliCNErrOffline15(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrOffline15(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrPortAttn : cnException
  {
    public cliCNErrPortAttn(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrPortAttn(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrXmlAdvCfg : cnException
  {
    public cliCNErrXmlAdvCfg(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrXmlAdvCfg(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrXmlCommon : cnException
  {
    public cliCNErrXmlCommon(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrXmlCommon(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrXmlCoreCfg : cnException
  {
    public cliCNErrXmlCoreCfg(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrXmlCoreCfg(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrXmlEnhCfg : cnException
  {
    public cliCNErrXmlEnhCfg(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrXmlEnhCfg(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrXmlModelCfg : cnException
  {
    public cliCNErrXmlModelCfg(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrXmlModelCfg(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }

  public class cliCNErrXmlPwrCfg : cnException
  {
    public cliCNErrXmlPwrCfg(cliCNErrCode errCode)
        : base(errCode)
    { }

    public cliCNErrXmlPwrCfg(_cnErrCode errCode, string message)
        : base(errCode, message)
    { }
  }
}
