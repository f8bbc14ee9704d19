/* Stand-in for QuickBooks' native FeaturesBridge.DLL (built under that name, which Mono looks for), read from environment variables. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Fingerprints query parameters: FP_QUERY_PARAMS; the caller frees the copy. */
char *GetQueryParamsForFP(void)
{
    const char *value = getenv("FP_QUERY_PARAMS");
    return strdup(value ? value : "");
}

/* QBDATA_<section>_<key>, 0 when unset. */
int GetQBDataPrivateProfileInt(const char *section, const char *key)
{
    char name[256];
    snprintf(name, sizeof name, "QBDATA_%s_%s", section, key);
    const char *value = getenv(name);
    return value ? atoi(value) : 0;
}

void TrackHomeBaseGenSvcsUsage(const char *eventData)
{
    fprintf(stderr, "usage: %s\n", eventData);
}

void TrackHomeBaseFingerprintsUsage(const char *eventData)
{
    fprintf(stderr, "fingerprints usage: %s\n", eventData);
}
