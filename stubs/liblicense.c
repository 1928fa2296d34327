/* Stand-in for the native liblicense library, which can't be had here.
   It keeps licences in the file at path; its verification always refuses. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

struct instance {
    char *path;
    char *xml;
};

void *CreateInstance(const char *path)
{
    struct instance *inst = calloc(1, sizeof *inst);
    inst->path = strdup(path);
    return inst;
}

void DisposeInstance(void *instance)
{
    struct instance *inst = instance;
    free(inst->path);
    free(inst->xml);
    free(inst);
}

int VerifyLicenseKey(void *instance, const char *key, int *count)
{
    *count = 0;
    return 1;
}

int VerifyLicenseXML(void *instance, const char *xml)
{
    return 1;
}

int AddLicense(void *instance, const char *xml)
{
    struct instance *inst = instance;
    FILE *f = fopen(inst->path, "a");
    if (!f) return 0;
    fprintf(f, "%s\n", xml);
    fclose(f);
    return 1;
}

char *GetLicenseXML(void *instance)
{
    struct instance *inst = instance;
    FILE *f = fopen(inst->path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    rewind(f);
    free(inst->xml);
    inst->xml = calloc(len + 1, 1);
    fread(inst->xml, 1, len, f);
    fclose(f);
    return inst->xml;
}
