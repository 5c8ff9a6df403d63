/*
 * Stand-in for CloseHandle of Windows' kernel32.dll, built on Linux as libkernel32.dll.so beside the
 * program. It releases the token handle that the LogonUser stand-in (stubs/advapi32) gives: a descriptor.
 */
#include <stdint.h>
#include <unistd.h>

int CloseHandle(void *handle)
{
    return close((int) (intptr_t) handle) == 0;
}
