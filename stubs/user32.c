/* Stand-in for Windows' user32.dll, built as libuser32.so: Mono's DllImport("user32.dll")
   loads it for ScbdForm's SendMessageW. There is no Windows message loop to send to here;
   it writes its four arguments to stderr on one line and returns 0. */
#include <stdint.h>
#include <stdio.h>

intptr_t SendMessageW(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
  fprintf(stderr, "SendMessageW %p 0x%x %ld %ld\n", hWnd, msg, (long)wParam, (long)lParam);
  return 0;
}
