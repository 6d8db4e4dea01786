/*
 * Stand-in for jbsrvz30.dll, the zlib build that ships with the Windows program. It exports the
 * three functions that Module.cs imports, with their 32-bit lengths, and hands each call on to
 * the machine's zlib (libz.so.1), widening the length for the call and narrowing it back.
 */
#include <dlfcn.h>

typedef int (*compress2_fn)(unsigned char *, unsigned long *, const unsigned char *, unsigned long, int);
typedef int (*uncompress_fn)(unsigned char *, unsigned long *, const unsigned char *, unsigned long);
typedef unsigned long (*compressBound_fn)(unsigned long);

/* Looks up one function of the machine's zlib, opening the library on first use. */
static void *zlib(const char *name) {
    static void *library;
    if (!library) {
        library = dlopen("libz.so.1", RTLD_NOW);
    }
    return library ? dlsym(library, name) : 0;
}

int compress2(unsigned char *bufOut, unsigned int *pOutLen, const unsigned char *bufIn, unsigned int inLen, int level) {
    unsigned long outLen = *pOutLen;
    int result = ((compress2_fn)zlib("compress2"))(bufOut, &outLen, bufIn, inLen, level);
    *pOutLen = (unsigned int)outLen;
    return result;
}

int uncompress(unsigned char *bufOut, unsigned int *pOutLen, const unsigned char *bufIn, unsigned int inLen) {
    unsigned long outLen = *pOutLen;
    int result = ((uncompress_fn)zlib("uncompress"))(bufOut, &outLen, bufIn, inLen);
    *pOutLen = (unsigned int)outLen;
    return result;
}

int compressBound(unsigned int length) {
    return (int)((compressBound_fn)zlib("compressBound"))(length);
}
