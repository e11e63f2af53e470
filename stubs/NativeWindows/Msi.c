/* Stand-in for the Windows Installer's Msi.dll: only MsiExtractPatchXMLDataA. The stand-in patch
 * (.msp) files hold their patch XML as plain text, which is returned with the two-call protocol:
 * a call without a buffer gives the length, a call whose buffer size counts the data and its
 * terminating null gives the data. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_OPEN_FAILED 110
#define ERROR_MORE_DATA 234

unsigned int MsiExtractPatchXMLDataA(const char *patchPath, unsigned int reserved, char *xmlData, int *xmlLength)
{
    FILE *file = fopen(patchPath, "rb");
    if (file == NULL)
        return ERROR_OPEN_FAILED;
    fseek(file, 0, SEEK_END);
    long length = ftell(file);
    fseek(file, 0, SEEK_SET);

    if (xmlData == NULL || *xmlLength <= length) {
        fclose(file);
        *xmlLength = (int)length;
        return xmlData == NULL ? ERROR_SUCCESS : ERROR_MORE_DATA;
    }

    size_t read = fread(xmlData, 1, (size_t)length, file);
    fclose(file);
    xmlData[read] = '\0';
    *xmlLength = (int)read;
    return ERROR_SUCCESS;
}
