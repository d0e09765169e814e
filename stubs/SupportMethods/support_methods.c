/* Stand-in for galverex's native support library (galverex.SupportMethods64.dll), which is not
   part of the sources. It provides the calls galverex's SupportMethods wrapper makes for its
   callers: the version and the sub-array search index_of_8/16/32/64. Built by
   SupportMethods.targets next to the assemblies that load it. */
#include <string.h>

int version(void) { return 1000; }

static int index_of(const char *array, int array_length, const char *value, int value_length, int start, int size)
{
    if (start < 0 || value_length <= 0) return -1;
    for (int i = start; i + value_length <= array_length; i++)
        if (memcmp(array + (long)i * size, value, (size_t)value_length * size) == 0) return i;
    return -1;
}

int index_of_8(const void *a, int al, const void *v, int vl, int s) { return index_of(a, al, v, vl, s, 1); }
int index_of_16(const void *a, int al, const void *v, int vl, int s) { return index_of(a, al, v, vl, s, 2); }
int index_of_32(const void *a, int al, const void *v, int vl, int s) { return index_of(a, al, v, vl, s, 4); }
int index_of_64(const void *a, int al, const void *v, int vl, int s) { return index_of(a, al, v, vl, s, 8); }
