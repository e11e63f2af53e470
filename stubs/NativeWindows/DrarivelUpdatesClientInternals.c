/* Stand-in for the Windows-only native DrarivelUpdatesClientInternals.dll: only ValidateSignature,
 * the one function the updates client calls. There is no Authenticode here: a file counts as
 * signed when it exists and is executable. Built as a shared object named like the Windows DLL so
 * that the runtime's own library probing finds it. */
#include <sys/stat.h>
#include <unistd.h>

int ValidateSignature(const char *executablePath)
{
    struct stat info;
    return executablePath != 0 && stat(executablePath, &info) == 0 && S_ISREG(info.st_mode)
        && access(executablePath, X_OK) == 0;
}
