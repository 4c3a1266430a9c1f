/* Stand-in for DPLIC.DLL, the outside native licensing library, which can't be had here.
   src/ValteTor.csproj builds it with gcc into a shared object named DPLIC.DLL beside ValteTor.dll.
   The entry string conversion and the messages do real work. Every licence function stands for
   the licence server and always refuses with E_ACCESS_DENIED, handing back nothing.
   Strings are BSTRs as Mono marshals them on Linux: UTF-16 from malloc, with the length in bytes
   in the 4 bytes just before the pointer. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

#define S_SUCCESS 0u
#define E_BadDataFormat 0xC5DF000Au
#define E_ACCESS_DENIED 0xC5DF0147u

static uint32_t BstrLen(const wchar16 *b)
{
  return b ? ((const uint32_t *)b)[-1] / 2 : 0;
}

/* Replaces *pb with a new BSTR holding the n characters at s, and frees the one handed in. */
static void BstrSet(wchar16 **pb, const wchar16 *s, uint32_t n)
{
  uint32_t *p = malloc(4 + 2 * n + 2);
  wchar16 *b = (wchar16 *)(p + 1);
  p[0] = 2 * n;
  memcpy(b, s, 2 * n);
  b[n] = 0;
  if (*pb)
    free((uint32_t *)*pb - 1);
  *pb = b;
}

static wchar16 *PutAscii(wchar16 *d, const char *s)
{
  while (*s)
    *d++ = (unsigned char)*s++;
  return d;
}

/* Reads a decimal number from lo to hi at *ps, followed by sep, or by the end when sep is 0. */
static int ReadNumber(const wchar16 **ps, const wchar16 *end, wchar16 sep, int64_t lo, int64_t hi, int64_t *out)
{
  const wchar16 *s = *ps;
  int negative = (lo < 0 && s < end && *s == '-');
  int digits = 0;
  int64_t v = 0;
  s += negative;
  while (s < end && *s >= '0' && *s <= '9' && digits < 11)
  {
    v = v * 10 + (*s++ - '0');
    digits++;
  }
  v = negative ? -v : v;
  if (0 == digits || v < lo || v > hi)
    return 0;
  if (sep ? (s >= end || *s++ != sep) : (s != end))
    return 0;
  *ps = s;
  *out = v;
  return 1;
}

/* Reads "<length>:<text>;" at *ps. */
static int ReadText(const wchar16 **ps, const wchar16 *end, const wchar16 **text, uint32_t *n)
{
  int64_t len;
  if (!ReadNumber(ps, end, ':', 0, end - *ps, &len) || end - *ps < len + 1 || (*ps)[len] != ';')
    return 0;
  *text = *ps;
  *n = (uint32_t)len;
  *ps += len + 1;
  return 1;
}

/* The entry as "<product ID>;<length>:<licence ID>;<length>:<password>;<enabled>;<version>". */
uint32_t DPEntryToString(int32_t dwProductID, wchar16 *bsLicenseID, wchar16 *bsPassword, int32_t bEnabled, int32_t dwVersion, wchar16 **bsEntry)
{
  uint32_t nLicense = BstrLen(bsLicenseID), nPassword = BstrLen(bsPassword);
  wchar16 *buf = malloc(2 * (nLicense + nPassword + 64)), *d = buf;
  char num[64];

  snprintf(num, sizeof num, "%d;%u:", dwProductID, nLicense);
  d = PutAscii(d, num);
  memcpy(d, bsLicenseID, 2 * nLicense);
  d += nLicense;
  snprintf(num, sizeof num, ";%u:", nPassword);
  d = PutAscii(d, num);
  memcpy(d, bsPassword, 2 * nPassword);
  d += nPassword;
  snprintf(num, sizeof num, ";%d;%d", bEnabled, dwVersion);
  d = PutAscii(d, num);
  BstrSet(bsEntry, buf, (uint32_t)(d - buf));
  free(buf);
  return S_SUCCESS;
}

/* Writes nothing unless the whole string is in the form DPEntryToString gives. */
uint32_t DPEntryFromString(wchar16 *bsEntry, int32_t *dwProductID, wchar16 **bsLicenseID, wchar16 **bsPassword, int32_t *bEnabled, int32_t *dwVersion)
{
  const wchar16 *s = bsEntry, *end = bsEntry + BstrLen(bsEntry), *license, *password;
  uint32_t nLicense, nPassword;
  int64_t product, enabled, version;

  if (!ReadNumber(&s, end, ';', INT32_MIN, INT32_MAX, &product) || !ReadText(&s, end, &license, &nLicense) ||
      !ReadText(&s, end, &password, &nPassword) || !ReadNumber(&s, end, ';', INT32_MIN, INT32_MAX, &enabled) ||
      !ReadNumber(&s, end, 0, INT32_MIN, INT32_MAX, &version))
    return E_BadDataFormat;
  *dwProductID = (int32_t)product;
  BstrSet(bsLicenseID, license, nLicense);
  BstrSet(bsPassword, password, nPassword);
  *bEnabled = (int32_t)enabled;
  *dwVersion = (int32_t)version;
  return S_SUCCESS;
}

/* The locale is ignored: every message is in English. */
void ValteTorLoadMessage(uint32_t hrcode, uint32_t LocaleID, wchar16 **bsErrorText)
{
  char text[64];
  wchar16 wide[64];
  (void)LocaleID;
  snprintf(text, sizeof text, "Licensing error 0x%08X (DPLIC.DLL stand-in)", hrcode);
  BstrSet(bsErrorText, wide, (uint32_t)(PutAscii(wide, text) - wide));
}

void DPLicFree(void *pMemory)
{
  free(pMemory);
}

uint32_t DPVerifyLicense(int32_t dwProductID) { return E_ACCESS_DENIED; }
uint32_t DPGetLicensedNumberOfUnits(int32_t dwProductID, int32_t *dwNumberOfUnits) { return E_ACCESS_DENIED; }
uint32_t DPVerifyLicenseOnline(int32_t dwProductID) { return E_ACCESS_DENIED; }
uint32_t DPEnumLicensedProducts(int32_t dwLevel, void **bufptr, int32_t *dwEntriesRead) { return E_ACCESS_DENIED; }
uint32_t DPGetLicensedProductStatus(int32_t dwProductID, int32_t dwLevel, void **bufptr) { return E_ACCESS_DENIED; }
uint32_t DPEnumInstalledLicenses(int32_t dwProductID, int32_t dwLevel, void **bufptr, int32_t *dwEntriesRead) { return E_ACCESS_DENIED; }
uint32_t DPActivateLicenseOnline(int32_t dwProductID, wchar16 *bsLicenseID, wchar16 *bsPassword) { return E_ACCESS_DENIED; }
uint32_t DPDeactivateLicenseOnline(int32_t dwProductID, wchar16 *bsLicenseID, wchar16 *bsPassword) { return E_ACCESS_DENIED; }
uint32_t DPDeactivateAllLicensesOnline(int32_t dwProductID) { return E_ACCESS_DENIED; }
uint32_t DPGetUserCodes(int32_t dwProductID, wchar16 **bsUserCode1, wchar16 **bsUserCode2) { return E_ACCESS_DENIED; }
uint32_t DPGetActivationURL(wchar16 *bsLicenseID, wchar16 *bsPassword, wchar16 *bsUserCode1, wchar16 *bsUserCode2, wchar16 **bsURL) { return E_ACCESS_DENIED; }
uint32_t DPActivateLicenseOffline(int32_t dwProductID, wchar16 *bsLicenseID, wchar16 *bsPassword, wchar16 *bsUserCode1, wchar16 *bsUserCode2, wchar16 *bsActivationCode1, wchar16 *bsActivationCode2) { return E_ACCESS_DENIED; }
uint32_t DPSetupLicenseFile(int32_t dwProductID) { return E_ACCESS_DENIED; }
