/* Stand-in for Windows' COM library (ole32.dll), which Linux doesn't have: a class table that
 * CoRegisterClassObject fills and CoCreateInstance reads, as the registry and COM's class
 * factories do on Windows. Mono calls CoCreateInstance here for [ComImport] classes. */
#include <dlfcn.h>
#include <string.h>

typedef struct { unsigned char bytes[16]; } GUID;
typedef struct Unknown Unknown;
struct Unknown {
    struct {
        int (*QueryInterface)(Unknown *self, const GUID *iid, void **object);
        unsigned (*AddRef)(Unknown *self);
        unsigned (*Release)(Unknown *self);
        int (*CreateInstance)(Unknown *self, Unknown *outer, const GUID *iid, void **object);
    } *vtable;
};

static const GUID IID_IClassFactory = {{1, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static struct { GUID clsid; Unknown *factory; } classes[16];
static int class_count;

int CoRegisterClassObject(const GUID *clsid, Unknown *unknown, unsigned context, unsigned flags, unsigned *cookie)
{
    if (class_count == 16)
        return 0x80004005; /* E_FAIL */
    int hr = unknown->vtable->QueryInterface(unknown, &IID_IClassFactory, (void **)&classes[class_count].factory);
    if (hr < 0)
        return hr;
    classes[class_count].clsid = *clsid;
    *cookie = ++class_count;
    return 0;
}

int CoCreateInstance(const GUID *clsid, Unknown *outer, unsigned context, const GUID *iid, void **object)
{
    for (int i = 0; i < class_count; i++)
        if (!memcmp(&classes[i].clsid, clsid, sizeof(GUID)))
            return classes[i].factory->vtable->CreateInstance(classes[i].factory, outer, iid, object);
    *object = 0;
    return 0x80040154; /* REGDB_E_CLASSNOTREG */
}

static void constructor(void *self) { }

/* Not part of ole32: the constructor of a [ComImport] class is an internal call that Mono can't
 * resolve; this gives it one that does nothing, as Windows' runtime has. */
void RegisterComImportConstructor(const char *name)
{
    void (*add_internal_call)(const char *, const void *) = dlsym(RTLD_DEFAULT, "mono_add_internal_call");
    if (add_internal_call)
        add_internal_call(name, constructor);
}
