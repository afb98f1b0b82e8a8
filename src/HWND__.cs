/// <summary>
/// The native window handle type: windows.h declares HWND as a pointer to this struct of one int.
/// </summary>
internal struct HWND__
{
  public int unused;
}
