/*
 * Each test starts with canInitializeLibrary and mostly checks a tuple of results. C# evaluates
 * tuple elements left to right, so a later element sees what earlier calls did. The helpers open a
 * channel and put it on the bus, send a one-byte frame, and return the identifier of the oldest
 * received frame.
 */
using Xunit;
using static Module;

// One test a job, calling Module against the stand-in stubs/canlib32.c.
public unsafe class ModuleTests
{
  static int Open(int channel)
  {
    int handle = canOpenChannel(channel, 0);
    canBusOn(handle);
    return handle;
  }

  /// <summary>
  /// The single data byte is the first byte of id, which on a little-endian machine is its lowest
  /// byte.
  /// </summary>
  static int Write(int handle, int id, uint flag = 2) => canWrite(handle, id, &id, 1, flag);

  // The identifier of the oldest frame, or the status when there is none.
  static int Read(int handle)
  {
    int id;
    uint dlc, flag, time;
    long data;
    int status = canRead(handle, &id, &data, &dlc, &flag, &time);
    return status < 0 ? status : id;
  }

  [Fact]
  public void LoadsTheLibrary()
  {
    canInitializeLibrary();
    int handle = canOpenChannel(0, 0), version = canGetVersion(), count;
    Assert.Equal(1, canProbeVersion(handle, version >> 8, version & 0xFF, 0, 0));
    Assert.Equal((0, -8, -10), (canUnloadLibrary(), canGetNumberOfChannels(&count), canClose(handle)));
  }

  [Fact]
  public void FindsTheChannels()
  {
    canInitializeLibrary();
    int count;
    sbyte* name = stackalloc sbyte[32];
    // count is read only after the call has filled it. With two channels, index 2 gives -3.
    Assert.Equal((0, 2, -3), (canGetNumberOfChannels(&count), count, canGetChannelData(2, 13, name, 32)));
    canGetChannelData(1, 13, name, 32);
    Assert.Equal("Virtual channel 1", new string(name));
  }

  [Fact]
  public void SetsAChannelUp()
  {
    canInitializeLibrary();
    int handle = canOpenChannel(0, 0), freq;
    uint tseg1, tseg2, sjw, samples, sync;
    // A bitrate of -10 is refused with -1. The two register bytes are accepted and read back as
    // 500000 with segments 13 and 2.
    Assert.Equal((-1, 0), (canSetBusParams(handle, -10, 0, 0, 0, 0, 0), canSetBusParamsC200(handle, 0x00, 0x1C)));
    canGetBusParams(handle, &freq, &tseg1, &tseg2, &sjw, &samples, &sync);
    Assert.Equal((500000, 13u, 2u), (freq, tseg1, tseg2));
    Assert.Equal((0, -10), (canClose(handle), canBusOn(handle)));
  }

  [Fact]
  public void SendsFrames()
  {
    canInitializeLibrary();
    int writer = canOpenChannel(0, 0), reader = Open(1), silent = Open(0);
    long data = 0;
    Assert.Equal((-8, 0, -1), (Write(writer, 1), canBusOn(writer), canWrite(writer, 1, &data, 9, 2)));
    Assert.Equal((0, 0, 0), (canWriteWait(writer, 5, &data, 8, 2, 10), canSetBusOutputControl(silent, 1), Write(silent, 7)));
    // Frame 1, sent before bus on, and the 9-byte frame are refused. Only frame 5 reaches the
    // other handle on channel 0 and channel 1. Channel 1 never reads the silent handle's frame 7,
    // and the writer gets none of its own frames.
    Assert.Equal((5, 5, -2, -2), (Read(silent), Read(reader), Read(reader), Read(writer)));
  }

  [Fact]
  public void ReceivesFrames()
  {
    canInitializeLibrary();
    int writer = Open(0), reader = Open(1), id;
    uint dlc, flag, time, before = canReadTimer(reader);
    long data;
    Assert.Equal((-2, -7), (Read(reader), canReadSync(reader, 10)));
    foreach (int frame in new[] { 1, 2, 3, 4 }) Write(writer, frame, frame == 2 ? 4u : 2u);
    // Frame 2 is taken ahead of the older frame 1, with data byte 2, length 1 and flag 4.
    Assert.Equal((0, 2, 1u, 4u), (canReadSpecific(reader, 2, &data, &dlc, &flag, &time), (byte)data, dlc, flag));
    Assert.InRange(time, before, canReadTimer(reader));
    Assert.Equal(0, canReadSpecificSkip(reader, 3, &data, &dlc, &flag, &time));
    // Frame 4 is next and the queue is then empty, so skipping to frame 3 also dropped frame 1.
    Assert.Equal((0, 4, -2), (canReadWait(reader, &id, &data, &dlc, &flag, &time, 10), id, Read(reader)));
  }

  [Fact]
  public void FiltersWhatIsReceived()
  {
    canInitializeLibrary();
    int writer = Open(0), reader = Open(1);
    Assert.Equal(-1, canAccept(reader, 0, 7));
    canAccept(reader, 0x100, 3);
    canAccept(reader, 0x700, 4);
    canAccept(reader, 0x10000, 5);
    canAccept(reader, 0xF0000, 6);
    foreach (int frame in new[] { 0x123, 0x223, 0x10423, 0x20423 }) Write(writer, frame, frame > 0x7FF ? 4u : 2u);
    // Only 0x123 and 0x10423 arrive. 0x123 & 0x700 is 0x100, but 0x223 gives 0x200. Likewise
    // 0x10423 & 0xF0000 is 0x10000, but 0x20423 gives 0x20000.
    Assert.Equal((0x123, 0x10423, -2), (Read(reader), Read(reader), Read(reader)));
  }

  [Fact]
  public void WatchesStatusAndErrors()
  {
    canInitializeLibrary();
    int writer = Open(0), reader = Open(1);
    uint status, tx, rx, overruns, level;
    sbyte* text = stackalloc sbyte[8];
    for (int frame = 0; frame <= 64; frame++) Write(writer, frame);
    canReadStatus(reader, &status);
    canReadErrorCounters(reader, &tx, &rx, &overruns);
    canIoCtl(reader, 8, &level, 4);
    // The 65 frames leave 64 queued and one overrun.
    Assert.Equal((0x428u, 1u, 64u), (status, overruns, level));
    // Request 10 empties the receive queue, so the read after it finds nothing.
    Assert.Equal((0, -2, -32), (canIoCtl(reader, 10, null, 0), Read(reader), canIoCtl(reader, 9, &level, 4)));
    canGetErrorText(-4, text, 8);
    Assert.Equal("Unknown", new string(text));
  }

  [Fact]
  public void NotifiesAWindow()
  {
    canInitializeLibrary();
    int writer = Open(0), reader = Open(1);
    HWND__ received, sent;
    canSetNotify(reader, &received, 1);
    canSetNotify(writer, &sent, 2);
    Write(writer, 1);
    // One frame sets the unused field of the reader's structure to 32000 and the writer's to
    // 32001.
    Assert.Equal((32000, 32001), (received.unused, sent.unused));
    received.unused = 0;
    canSetNotify(reader, &received, 0);
    Write(writer, 2);
    Assert.Equal(0, received.unused);
  }

  [Fact]
  public void RunsObjectBuffers()
  {
    canInitializeLibrary();
    int host = Open(0), peer = Open(1), reply = canObjBufAllocate(host, 1), periodic = canObjBufAllocate(host, 2);
    canObjBufWrite(host, reply, 0x300, &host, 1, 2);
    canObjBufSetFilter(host, reply, 0x10, 0x7FF);
    canObjBufSetFlags(host, reply, 1);
    canObjBufEnable(host, reply);
    // Only id 0x10 sent with flag 3 draws the 0x300 reply. Plain 0x10, and 0x11 with flag 3, draw
    // nothing.
    Assert.Equal((0, 0, -2, 0, 0x300), (Write(peer, 0x10), Write(peer, 0x11, 3), Read(peer), Write(peer, 0x10, 3), Read(peer)));
    Assert.Equal((0, 0x300, 0x300, -2), (canObjBufSendBurst(host, reply, 2), Read(peer), Read(peer), Read(peer)));
    canObjBufWrite(host, periodic, 0x400, &host, 1, 2);
    canObjBufSetPeriod(host, periodic, 5000);
    canObjBufEnable(host, periodic);
    // The periodic frame arrives within 100 ms. Buffer type 3 and buffer 7 are refused.
    Assert.Equal((0, -1, -1), (canReadSyncSpecific(peer, 0x400, 100), canObjBufAllocate(host, 3), canObjBufEnable(host, 7)));
  }

  [Fact]
  public void KeepsTheParameterTable()
  {
    canInitializeLibrary();
    int first = canParamCreateNewEntry(), second = canParamCreateNewEntry();
    // Each name ends in an explicit zero byte so it can be passed as a C string.
    fixed (byte* motor = "motor\0"u8, brake = "brake\0"u8)
    {
      canParamSetName(first, (sbyte*)motor);
      canParamSetName(second, (sbyte*)brake);
      canParamSwapEntries(first, second);
      Assert.Equal(first, canParamFindByName((sbyte*)brake));
      Assert.Equal((0, -3), (canParamDeleteEntry(first), canParamFindByName((sbyte*)brake)));
      canParamCommitChanges();
      canParamCreateNewEntry();
      canUnloadLibrary();
      canInitializeLibrary();
      // Only the committed table survives unloading. Motor, now at index first, is the single
      // entry left after the delete, so the count equals second when the indices are 0 and 1. The
      // entry created after the commit is gone.
      Assert.Equal((second, first), (canParamGetCount(), canParamFindByName((sbyte*)motor)));
    }
  }
}
