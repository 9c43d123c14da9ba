/*
 * Releases a native memory block by passing its pointer to NativeMemory.Free.
 */
using System.Runtime.InteropServices;

namespace msclr
{
  static class NativeMethods
  {
    public static unsafe void DeleteArray(void* p)
    {
      NativeMemory.Free(p);
    }
  }
}
