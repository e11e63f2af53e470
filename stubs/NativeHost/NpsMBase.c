/* Stand-in for the accounting program's native NpsMBase.dll: only the SQL login functions the
 * drill-down windows call. The login comes from the settings NPS_SQL_ADMIN_USER and
 * NPS_SQL_ADMIN_PWD (environment variables), empty when unset. */
#include <stdlib.h>

static const char *setting(const char *name)
{
    const char *value = getenv(name);
    return value != NULL ? value : "";
}

const char *GetNpsSqlAdminUserMC(void)
{
    return setting("NPS_SQL_ADMIN_USER");
}

const char *GetNpsSqlAdminPwdMC(void)
{
    return setting("NPS_SQL_ADMIN_PWD");
}
