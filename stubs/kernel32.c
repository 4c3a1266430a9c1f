/* Stand-in for the two kernel32.dll calls of ValteTor's signature check, as Windows isn't here.
   src/ValteTor.csproj builds it with gcc into kernel32.so beside ValteTor.dll, and
   ValteTor.dll.config maps kernel32.dll to it for Mono. As on Windows, a module's handle is the
   address it is loaded at. */
#define _GNU_SOURCE
#include <link.h>
#include <stdint.h>
#include <string.h>
#include <strings.h>

struct ModuleQuery
{
  const char *name;  /* file name to find, or NULL to find by handle */
  uintptr_t handle;
  const char *path;
};

static int FindModule(struct dl_phdr_info *info, size_t size, void *data)
{
  struct ModuleQuery *query = data;
  const char *base = strrchr(info->dlpi_name, '/');
  base = base ? base + 1 : info->dlpi_name;
  (void)size;
  if (0 == info->dlpi_addr || 0 == *base)
    return 0;
  if (query->name ? 0 != strcasecmp(base, query->name) : info->dlpi_addr != query->handle)
    return 0;
  query->handle = info->dlpi_addr;
  query->path = info->dlpi_name;
  return 1;
}

/* The handle of a loaded library whose file name, without its folder, is lpModuleName; 0 if none. */
uintptr_t GetModuleHandleA(const char *lpModuleName)
{
  struct ModuleQuery query = { lpModuleName, 0, NULL };
  dl_iterate_phdr(FindModule, &query);
  return query.handle;
}

/* The full path of the library with handle hModule in lpFileName, cut to nSize - 1 characters;
   returns its length, 0 on failure. */
uint32_t GetModuleFileNameA(uintptr_t hModule, char *lpFileName, uint32_t nSize)
{
  struct ModuleQuery query = { NULL, hModule, NULL };
  size_t len;
  if (0 == nSize || 0 == dl_iterate_phdr(FindModule, &query))
    return 0;
  len = strlen(query.path);
  len = len < nSize - 1 ? len : nSize - 1;
  memcpy(lpFileName, query.path, len);
  lpFileName[len] = 0;
  return (uint32_t)len;
}
