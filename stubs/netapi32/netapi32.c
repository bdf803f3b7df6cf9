/*
 * Stand-in for the Windows network management library netapi32.dll, which no machine here has:
 * Mono loads it for the library's NetServerEnum and NetApiBufferFree declarations. NetServerEnum
 * at level 101 lists the domains that the environment variable NETAPI32_DOMAINS names, separated
 * by commas, as SERVER_INFO_101 records with UTF-16 names in one buffer, which NetApiBufferFree
 * releases. Build: cc -shared -fPIC -o libnetapi32.so netapi32.c
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define NERR_Success 0
#define ERROR_INVALID_LEVEL 124
#define ERROR_NOT_ENOUGH_MEMORY 8

typedef struct {
    uint32_t platform_id;
    uint16_t *name;
    uint32_t version_major;
    uint32_t version_minor;
    uint32_t type;
    uint16_t *comment;
} SERVER_INFO_101;

uint32_t NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}

uint32_t NetServerEnum(const uint16_t *server_name, uint32_t level, void **buffer, uint32_t preferred_length,
                       uint32_t *entries_read, uint32_t *total_entries, uint32_t server_type,
                       const uint16_t *domain, void *resume_handle)
{
    const char *names = getenv("NETAPI32_DOMAINS");
    size_t count = 0, characters = 0, i;
    const char *p;
    char *copy, *name, *save;
    SERVER_INFO_101 *records;
    uint16_t *text;

    (void)server_name; (void)preferred_length; (void)server_type; (void)domain; (void)resume_handle;
    *buffer = NULL;
    *entries_read = *total_entries = 0;
    if (level != 101)
        return ERROR_INVALID_LEVEL;
    if (names == NULL || *names == '\0')
        return NERR_Success;

    for (p = names, count = 1; *p; p++)
        if (*p == ',')
            count++;
    characters = strlen(names) + count;

    records = calloc(1, count * sizeof(SERVER_INFO_101) + characters * sizeof(uint16_t));
    if (records == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;
    text = (uint16_t *)(records + count);

    copy = strdup(names);
    count = 0;
    for (name = strtok_r(copy, ",", &save); name != NULL; name = strtok_r(NULL, ",", &save)) {
        records[count].platform_id = 500;
        records[count].type = server_type;
        records[count].name = text;
        for (i = 0; name[i]; i++)
            *text++ = (uint16_t)(unsigned char)name[i];
        *text++ = 0;
        records[count].comment = text - 1;
        count++;
    }
    free(copy);

    *buffer = records;
    *entries_read = *total_entries = (uint32_t)count;
    return NERR_Success;
}
