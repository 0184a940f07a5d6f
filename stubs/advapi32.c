/* Stand-in for the advapi32 registry calls that Comstatic makes (RegOpenKeyA, RegEnumValueA,
 * RegCloseKey), over Mono's registry store instead of Windows' registry: a key of
 * HKEY_LOCAL_MACHINE is the folder $MONO_REGISTRY_PATH (else /etc/mono/registry)/LocalMachine/<key
 * path lower-cased, \ as />, its values in values.xml there. Built into libadvapi32.so by stubs/run. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* a key handle is pointer-sized, as on Windows, and the predefined keys are sign-extended to it */
typedef void *HKEY;
#define HKEY_LOCAL_MACHINE ((HKEY)(intptr_t)(int32_t)0x80000002)
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define MAX_KEYS 64

/* the folder of each open key, its handle its index + 1; Silabsers' watcher threads share it */
static char *keys[MAX_KEYS];

int RegOpenKeyA(HKEY hKey, const char *subKey, HKEY *result)
{
    const char *store = getenv("MONO_REGISTRY_PATH");
    char path[4096];
    struct stat st;
    size_t n = snprintf(path, sizeof path, "%s/LocalMachine/", store ? store : "/etc/mono/registry");
    for (; *subKey && n < sizeof path - 1; subKey++)
        path[n++] = *subKey == '\\' ? '/' : tolower((unsigned char)*subKey);
    path[n] = 0;
    if (hKey != HKEY_LOCAL_MACHINE || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    char *key = strdup(path);
    for (int i = 0; i < MAX_KEYS; i++)
        if (__sync_bool_compare_and_swap(&keys[i], NULL, key)) {
            *result = (HKEY)(intptr_t)(i + 1);
            return ERROR_SUCCESS;
        }
    free(key);
    return ERROR_FILE_NOT_FOUND;
}

int RegCloseKey(HKEY hKey)
{
    intptr_t key = (intptr_t)hKey;
    if (key < 1 || key > MAX_KEYS || !keys[key - 1])
        return ERROR_FILE_NOT_FOUND;
    free(keys[key - 1]);
    keys[key - 1] = NULL;
    return ERROR_SUCCESS;
}

/* Copies the XML text from..to into out, undoing the five entities; returns its length, or -1
 * when it does not fit in size bytes with its NUL. */
static int unescape(const char *from, const char *to, char *out, int size)
{
    static const char *entities[][2] = {{"&amp;", "&"}, {"&lt;", "<"}, {"&gt;", ">"}, {"&quot;", "\""}, {"&apos;", "'"}};
    int n = 0;
    while (from < to) {
        char c = *from++;
        for (int i = 0; c == '&' && i < 5; i++)
            if (strncmp(from - 1, entities[i][0], strlen(entities[i][0])) == 0) {
                c = entities[i][1][0];
                from += strlen(entities[i][0]) - 1;
                break;
            }
        if (n >= size - 1)
            return -1;
        out[n++] = c;
    }
    out[n] = 0;
    return n;
}

/* Gives the index-th value of the key: its name, and its data as a string whose length counts
 * the terminating NUL, as Windows gives for REG_SZ. */
int RegEnumValueA(HKEY hKey, int index, char *name, int *nameLength, int *reserved, int *type, char *data, int *dataLength)
{
    char path[4200], text[65536];
    intptr_t key = (intptr_t)hKey;
    if (key < 1 || key > MAX_KEYS || !keys[key - 1])
        return ERROR_FILE_NOT_FOUND;
    snprintf(path, sizeof path, "%s/values.xml", keys[key - 1]);
    FILE *file = fopen(path, "r");
    if (!file)
        return ERROR_NO_MORE_ITEMS;
    text[fread(text, 1, sizeof text - 1, file)] = 0;
    fclose(file);

    const char *value = text;
    for (int i = 0; i <= index; i++)
        if (!(value = strstr(i ? value + 1 : value, "<value ")))
            return ERROR_NO_MORE_ITEMS;
    const char *nameStart = strstr(value, "name=\"") + 6;
    const char *dataStart = strchr(value, '>') + 1;
    const char *dataEnd = strstr(dataStart, "</value>");
    int nameUsed = unescape(nameStart, strchr(nameStart, '"'), name, *nameLength);
    int dataUsed = unescape(dataStart, dataEnd, data, *dataLength);
    if (nameUsed < 0 || dataUsed < 0)
        return ERROR_MORE_DATA;
    *nameLength = nameUsed;
    *dataLength = dataUsed + 1;
    return ERROR_SUCCESS;
}
