/*
 * Stand-in for LogonUser of Windows' advapi32.dll (sign-in with a Windows account), built on Linux
 * as libadvapi32.dll.so beside the program. It accepts exactly one account: the user name in the
 * environment variable LOGONUSER_STUB_USER with the password in LOGONUSER_STUB_PASSWORD, whatever
 * the domain. Everything else is refused, and so is every sign-in when either variable is unset or empty.
 */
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
    (void) token;

    if (acceptedUser == NULL || acceptedPassword == NULL || *acceptedUser == '\0' || *acceptedPassword == '\0' ||
        userName == NULL || password == NULL)
    {
        return 0;
    }
    return strcmp(userName, acceptedUser) == 0 && strcmp(password, acceptedPassword) == 0;
}
