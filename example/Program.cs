/*
 * Lists the CAN channel names, puts channels 0 and 1 on the bus, sends the ASCII bytes of the
 * first argument (or "hello") on channel 0 as standard frame 0x123, and prints what channel 1
 * receives within 1000 ms. Every call goes through Check, so any negative status ends the run.
 */
using System;
using System.Text;
using static Module;

const int canCHANNELDATA_CHANNEL_NAME = 13, canBITRATE_500K = -2, canMSG_STD = 2;
byte[] data = Encoding.ASCII.GetBytes(args.Length > 0 ? args[0] : "hello");
unsafe
{
  // Check and the channel-name loop share this 64-byte buffer.
  sbyte* text = stackalloc sbyte[64];
  // Prints a status below 0 with its text and exits with code 1.
  int Check(int status)
  {
    if (status >= 0) return status;
    canGetErrorText(status, text, 64);
    Console.WriteLine(new string(text));
    Environment.Exit(1);
    return status;
  }

  canInitializeLibrary();
  int channels, id;
  uint length, flags, time;
  long received;
  Check(canGetNumberOfChannels(&channels));
  for (int channel = 0; channel < channels; channel++)
  {
    Check(canGetChannelData(channel, canCHANNELDATA_CHANNEL_NAME, text, 64));
    Console.WriteLine(new string(text));
  }
  // Check passes a nonnegative status through unchanged, so each element is the handle that was
  // opened.
  int[] handles = [Check(canOpenChannel(0, 0)), Check(canOpenChannel(1, 0))];
  foreach (int handle in handles)
  {
    Check(canSetBusParams(handle, canBITRATE_500K, 0, 0, 0, 0, 0));
    Check(canBusOn(handle));
  }
  fixed (byte* bytes = data) Check(canWrite(handles[0], 0x123, bytes, (uint)data.Length, canMSG_STD));
  Check(canReadWait(handles[1], &id, &received, &length, &flags, &time, 1000));
  // The payload is read into the 8-byte long, and its first length bytes are decoded back as
  // ASCII.
  Console.WriteLine($"id 0x{id:X}, length {length}, data {Encoding.ASCII.GetString((byte*)&received, (int)length)}");
  foreach (int handle in handles) Check(canClose(handle));
  Check(canUnloadLibrary());
}
