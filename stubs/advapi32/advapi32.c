/*
 * Stand-in for LogonUser of Windows' advapi32.dll (sign-in with a Windows account), built on Linux
 * as libadvapi32.dll.so beside the program. It accepts exactly one account: the user name in the
 * environment variable LOGONUSER_STUB_USER with the password in LOGONUSER_STUB_PASSWORD, whatever
 * the domain. Everything else is refused, and so is every sign-in when either variable is unset or empty.
 * The token of an accepted sign-in is a real handle (a descriptor open on /dev/null) that the caller
 * releases with CloseHandle (stubs/kernel32).
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

int LogonUser(const char *userName, const char *domainName, const char *password,
              int logonType, int logonProvider, void **token)
{
    const char *acceptedUser = getenv("LOGONUSER_STUB_USER");
    const char *acceptedPassword = getenv("LOGONUSER_STUB_PASSWORD");

    (void) domainName;
    (void) logonType;
    (void) logonProvider;

    if (acceptedUser == NULL || acceptedPassword == NULL || *acceptedUser == '\0' || *acceptedPassword == '\0' ||
        userName == NULL || password == NULL)
    {
        return 0;
    }
    if (strcmp(userName, acceptedUser) != 0 || strcmp(password, acceptedPassword) != 0)
    {
        return 0;
    }
    *token = (void *) (intptr_t) open("/dev/null", O_RDONLY);
    return 1;
}
