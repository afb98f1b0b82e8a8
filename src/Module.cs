/*
 * Declares direct P/Invoke entry points into canlib32.dll for CAN channels, message transfer, bus
 * timing, the channel parameter store and object buffers, with no managed logic in between.
 * Callers pass integer handles and raw pointers, and get back an int status code that they must
 * check themselves, because none of these methods throws on a library error. The library expects
 * canInitializeLibrary first, then canOpenChannel to get a handle, bus setup and canBusOn before
 * reading or writing, and canBusOff and canClose before canUnloadLibrary.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Removes the runtime's unmanaged-code permission stack walk for every method in the class, which
/// cuts the cost of high-frequency calls such as canRead and canWrite.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal class Module
{
  /// <summary>
  /// CharSet.Ansi only affects how the entry point is looked up, because text arguments in this
  /// class are raw sbyte pointers that the caller fills with null-terminated bytes. The channel
  /// count is written through the pointer, so pass the address of a local or pinned int.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canGetNumberOfChannels(int* p0);

  /// <summary>
  /// The last argument is the size in bytes of the buffer at the third argument; it must not exceed
  /// the real buffer size, or the library can write past its end.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canGetChannelData(int p0, int p1, void* p2, uint p3);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canGetDriverMode(int p0, int* p1, int* p2);

  /// <summary>
  /// The int argument is the buffer length, so the caller allocates the sbyte buffer and reads back
  /// a null-terminated name.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canParamGetName(int p0, sbyte* p1, int p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canParamSetName(int p0, sbyte* p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canParamFindByName(sbyte* p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canSetBusParams(int p0, int p1, uint p2, uint p3, uint p4, uint p5, uint p6);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canGetBusParams(int p0, int* p1, uint* p2, uint* p3, uint* p4, uint* p5, uint* p6);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canSetBusOutputControl(int p0, uint p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canGetBusOutputControl(int p0, uint* p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canAccept(int p0, int p1, uint p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canReadStatus(int p0, uint* p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canReadErrorCounters(int p0, uint* p1, uint* p2, uint* p3);

  /// <summary>
  /// Arguments are handle, identifier, pointer to the data bytes, data length and flags. The data
  /// pointer must stay valid for the whole call, so pin managed arrays with fixed.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canWrite(int p0, int p1, void* p2, uint p3, uint p4);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canWriteSync(int p0, uint p1);

  /// <summary>
  /// Returns at once with a status instead of blocking when no message is queued. On success it
  /// fills in the identifier, data, length, flags and timestamp, so the data buffer must be large
  /// enough for the longest frame the channel can deliver.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canRead(int p0, int* p1, void* p2, uint* p3, uint* p4, uint* p5);

  /// <summary>
  /// Same outputs as canRead, but the final argument is a timeout during which the call blocks
  /// waiting for a message.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canReadWait(int p0, int* p1, void* p2, uint* p3, uint* p4, uint* p5, uint p6);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canReadSpecific(int p0, int p1, void* p2, uint* p3, uint* p4, uint* p5);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canReadSync(int p0, uint p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canReadSyncSpecific(int p0, int p1, uint p2);

  /// <summary>
  /// Unlike canReadSpecific, this variant discards queued messages ahead of the one with the
  /// requested identifier.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canReadSpecificSkip(int p0, int p1, void* p2, uint* p3, uint* p4, uint* p5);

  /// <summary>
  /// Takes a pointer to a native window handle; the library reports events to that window, filtered
  /// by the flag mask in the last argument.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canSetNotify(int p0, HWND__* p1, uint p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canTranslateBaud(int* p0, uint* p1, uint* p2, uint* p3, uint* p4, uint* p5);

  /// <summary>
  /// Converts a status code returned by any other method into text written into the caller's
  /// buffer, whose size is given by the last argument.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canGetErrorText(int p0, sbyte* p1, uint p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static ushort canGetVersion();

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canIoCtl(int p0, uint p1, void* p2, uint p3);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static uint canReadTimer(int p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static uint canGetVersionEx(uint p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canParamGetBusParams(int p0, int* p1, uint* p2, uint* p3, uint* p4, uint* p5);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamSetBusParams(int p0, int p1, uint p2, uint p3, uint p4, uint p5);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canObjBufWrite(int p0, int p1, int p2, void* p3, uint p4, uint p5);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufSetFilter(int p0, int p1, uint p2, uint p3);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufSetFlags(int p0, int p1, uint p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canProbeVersion(int p0, int p1, int p2, int p3, uint p4);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int canWriteWait(int p0, int p1, void* p2, uint p3, uint p4, uint p5);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufSendBurst(int p0, int p1, uint p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufSetPeriod(int p0, int p1, uint p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  unsafe public extern static int kvReadDeviceCustomerData(int p0, int p1, int p2, void* p3, uint p4);

  /// <summary>
  /// Must run once before any other call in this class.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static void canInitializeLibrary();

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canClose(int p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canBusOn(int p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canBusOff(int p0);

  /// <summary>
  /// Returns a channel handle of zero or more on success and a negative status on failure. That
  /// handle is the first argument of the per-channel methods.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canOpenChannel(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canWaitForEvent(int p0, uint p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canSetBusParamsC200(int p0, byte p1, byte p2);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canSetDriverMode(int p0, int p1, int p2);

  /// <summary>
  /// Parameter entries are addressed by index from zero up to this count minus one.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamGetCount();

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamCommitChanges();

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamDeleteEntry(int p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamCreateNewEntry();

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamSwapEntries(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamGetChannelNumber(int p0);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canParamSetChannelNumber(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufFreeAll(int p0);

  /// <summary>
  /// Returns a buffer index, or a negative status on failure; that index is the second argument to
  /// the other canObjBuf methods for the same handle.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufAllocate(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufFree(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufEnable(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canObjBufDisable(int p0, int p1);

  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canResetBus(int p0);
  
  /// <summary>
  /// After unloading, canInitializeLibrary has to run again before any further call.
  /// </summary>
  [DllImport("canlib32.dll", CharSet = CharSet.Ansi)]
  public extern static int canUnloadLibrary();
}
