/* Stand-in for the accounting program's native NpsUAput.dll: only GetDrillDownColorsFromStorage.
 * The three level colours (Win32 colour numbers) come from the setting NPS_DRILLDOWN_COLORS, as
 * "level1,level2,level3"; when it is unset nothing is stored and the function answers false. */
#include <stdio.h>
#include <stdlib.h>

int GetDrillDownColorsFromStorage(unsigned int *level1, unsigned int *level2, unsigned int *level3)
{
    const char *value = getenv("NPS_DRILLDOWN_COLORS");
    return value != NULL && sscanf(value, "%u,%u,%u", level1, level2, level3) == 3;
}
