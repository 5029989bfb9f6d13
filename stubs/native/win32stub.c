/*
 * Stand-in for the Windows advapi32 registry and credential functions the project calls;
 * keeps data in files under $HOME/.solvatra-win32.
 *
 * Build: gcc -shared -fPIC -O2 -o libsolvatrawin32.so win32stub.c
 *
 * Layout (HOME is read on every call, never cached):
 *   registry/HKCU/, registry/HKLM/  one directory per key. A subkey is a directory named
 *       "k_" + encoded name, a value is a file named "v_" + encoded name ("v_" alone is the
 *       default value) holding a 4-byte native-endian type followed by the raw data bytes.
 *       Encoding keeps [A-Za-z0-9._-] and writes any other byte as %XX, so the name keeps the
 *       case it was created with; lookups compare decoded names ASCII case-insensitively.
 *       Enumeration is sorted by name (case-insensitive).
 *   credentials/  one file per credential, named "t<type>_" + target folded to lower case,
 *       [a-z0-9._-] kept and other UTF-16 units written as %XXXX (a long target is cut and
 *       ends in "~" + FNV-1a hash). Content: CredHdr below, then the UTF-16 strings with their
 *       terminators (target, comment, alias, user name), then the blob.
 * Files are written through a temp file and rename(); directories are 0700, files 0600.
 * Failing Cred* calls set errno to the Win32 code, which Mono reports as GetLastWin32Error.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

/* Win32 error codes */
#define ERR_NOT_FOUND 2
#define ERR_DENIED 5
#define ERR_BAD_HANDLE 6
#define ERR_PARAM 87
#define ERR_MORE_DATA 234
#define ERR_NO_MORE 259
#define ERR_CRED_NOT_FOUND 1168 /* ERROR_NOT_FOUND */

#define HKCU ((uintptr_t)0x80000001u)
#define HKLM ((uintptr_t)0x80000002u)
#define KEY_MAGIC 0x4B455953u
#define NAME_LIMIT 240 /* longest file name we produce, below NAME_MAX */

typedef struct { uint32_t magic; int root; char rel[]; } Key; /* rel: encoded path below the hive */
static const char *HIVES[] = { "HKCU", "HKLM" };

/* ---------- helpers ---------- */

static int lower(int c) { return (c >= 'A' && c <= 'Z') ? c + 32 : c; }
static int safe_char(int c)
{
    return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') ||
           c == '.' || c == '-' || c == '_';
}

static int icmp(const char *a, const char *b)
{
    for (;; a++, b++) {
        int ca = lower((unsigned char)*a), cb = lower((unsigned char)*b);
        if (ca != cb || !ca) return ca - cb;
    }
}

/* out = $HOME/.solvatra-win32/sub */
static int home_path(char *out, const char *sub)
{
    const char *home = getenv("HOME");
    if (!home || !*home) return -1;
    int n = snprintf(out, PATH_MAX, "%s/.solvatra-win32/%s", home, sub);
    return (n < 0 || n >= PATH_MAX) ? -1 : 0;
}

/* Appends "/name" (no slash when buf is empty). */
static int append(char *buf, const char *name)
{
    size_t n = strlen(buf);
    int w = snprintf(buf + n, PATH_MAX - n, "%s%s", n ? "/" : "", name);
    return (w < 0 || (size_t)w >= PATH_MAX - n) ? -1 : 0;
}

/* out = dir/name; fails when it does not fit. */
static int join(char *out, const char *dir, const char *name)
{
    int n = snprintf(out, PATH_MAX, "%s/%s", dir, name);
    return (n < 0 || n >= PATH_MAX) ? -1 : 0;
}

static int mkdirs(const char *path)
{
    char buf[PATH_MAX];
    snprintf(buf, sizeof buf, "%s", path);
    for (char *p = buf + 1;; p++) {
        if (*p != '/' && *p) continue;
        char c = *p;
        *p = 0;
        if (mkdir(buf, 0700) && errno != EEXIST) return -1;
        if (!c) return 0;
        *p = c;
    }
}

static int encode(char *out, char prefix, const char *name)
{
    size_t o = 0;
    out[o++] = prefix;
    out[o++] = '_';
    for (const unsigned char *p = (const unsigned char *)name; *p; p++) {
        if (o + 4 > NAME_LIMIT) return -1;
        if (safe_char(*p)) out[o++] = (char)*p;
        else o += sprintf(out + o, "%%%02X", *p);
    }
    out[o] = 0;
    return 0;
}

static void decode(char *out, const char *enc)
{
    const char *p = enc + 2; /* skip prefix */
    while (*p) {
        unsigned v;
        if (*p == '%' && p[1] && p[2] && sscanf(p + 1, "%2x", &v) == 1) { *out++ = (char)v; p += 3; }
        else *out++ = *p++;
    }
    *out = 0;
}

static int has_prefix(const char *fname, char prefix) { return fname[0] == prefix && fname[1] == '_'; }

/* Finds the entry of dir whose decoded name matches name case-insensitively. */
static int find_entry(const char *dir, char prefix, const char *name, char *found)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    char dec[NAME_LIMIT + 1];
    int ok = 0;
    if (!d) return 0;
    while (!ok && (e = readdir(d))) {
        if (!has_prefix(e->d_name, prefix) || strlen(e->d_name) > NAME_LIMIT) continue;
        decode(dec, e->d_name);
        if (icmp(dec, name) == 0) { strcpy(found, e->d_name); ok = 1; }
    }
    closedir(d);
    return ok;
}

static int cmp_entries(const void *a, const void *b)
{
    char da[NAME_LIMIT + 1], db[NAME_LIMIT + 1];
    const char *ea = *(const char *const *)a, *eb = *(const char *const *)b;
    decode(da, ea);
    decode(db, eb);
    int c = icmp(da, db);
    return c ? c : strcmp(ea, eb);
}

/* Sorted list of the entries of dir with the prefix; returns the count. */
static int list_entries(const char *dir, char prefix, char ***out)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    int n = 0, cap = 0;
    *out = NULL;
    if (!d) return 0;
    while ((e = readdir(d))) {
        if (!has_prefix(e->d_name, prefix) || strlen(e->d_name) > NAME_LIMIT) continue;
        if (n == cap) {
            char **grown = realloc(*out, (cap = cap ? cap * 2 : 16) * sizeof(char *));
            if (!grown) break;
            *out = grown;
        }
        (*out)[n++] = strdup(e->d_name);
    }
    closedir(d);
    qsort(*out, n, sizeof(char *), cmp_entries);
    return n;
}

static void free_list(char **list, int n)
{
    for (int i = 0; i < n; i++) free(list[i]);
    free(list);
}

static uint8_t *read_all(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    uint8_t *buf = NULL;
    long n;
    if (!f) return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0 &&
        (buf = malloc(n ? n : 1)) && fread(buf, 1, n, f) != (size_t)n) {
        free(buf);
        buf = NULL;
    }
    fclose(f);
    *len = buf ? (size_t)n : 0;
    return buf;
}

/* Writes a then b to dir/name through a temp file and rename(). */
static int write_atomic(const char *dir, const char *name, const void *a, size_t na, const void *b, size_t nb)
{
    char tmp[PATH_MAX], dst[PATH_MAX];
    if (join(tmp, dir, ".tmpXXXXXX") || join(dst, dir, name)) return -1;
    int fd = mkstemp(tmp);
    if (fd < 0) return -1;
    int ok = write(fd, a, na) == (ssize_t)na && (!nb || write(fd, b, nb) == (ssize_t)nb);
    ok = (close(fd) == 0) && ok && rename(tmp, dst) == 0;
    if (!ok) unlink(tmp);
    return ok ? 0 : -1;
}

static int64_t to_filetime(time_t t) { return ((int64_t)t + 11644473600LL) * 10000000LL; }

/* ---------- registry ---------- */

static int handle_info(uintptr_t h, int *root, const char **rel)
{
    if (h == HKCU || h == HKLM) { *root = h == HKCU ? 0 : 1; *rel = ""; return 0; }
    if (h == 0 || (h & ~(uintptr_t)0xFF) == 0x80000000u) return ERR_BAD_HANDLE; /* other roots */
    Key *k = (Key *)h;
    if (k->magic != KEY_MAGIC) return ERR_BAD_HANDLE;
    *root = k->root;
    *rel = k->rel;
    return 0;
}

/* Resolves hKey + subKey to the key directory abs (and rel below the hive); with create,
   the missing parts are made and *created is set. */
static int resolve(uintptr_t h, const char *sub, int create, int *root, char *abs, char *rel, int *created)
{
    const char *hrel;
    char tmp[PATH_MAX], part[NAME_LIMIT + 1], found[NAME_LIMIT + 1];
    struct stat st;
    int rc = handle_info(h, root, &hrel);
    if (rc) return rc;
    snprintf(tmp, sizeof tmp, "registry/%s", HIVES[*root]);
    if (home_path(abs, tmp) || (*hrel && append(abs, hrel))) return ERR_PARAM;
    snprintf(rel, PATH_MAX, "%s", hrel);
    if (create && mkdirs(abs)) return ERR_DENIED;
    for (const char *p = sub ? sub : ""; *p;) {
        size_t n = strcspn(p, "\\");
        if (n > 0) {
            if (n > NAME_LIMIT) return ERR_PARAM;
            memcpy(part, p, n);
            part[n] = 0;
            if (!find_entry(abs, 'k', part, found)) {
                if (!create) return ERR_NOT_FOUND;
                if (encode(found, 'k', part)) return ERR_PARAM;
                if (append(abs, found) || append(rel, found)) return ERR_PARAM;
                if (mkdir(abs, 0700) && errno != EEXIST) return ERR_DENIED;
                *created = 1;
            } else if (append(abs, found) || append(rel, found)) {
                return ERR_PARAM;
            }
        }
        p += n;
        if (*p) p++;
    }
    if (stat(abs, &st) || !S_ISDIR(st.st_mode)) return ERR_NOT_FOUND;
    return 0;
}

static int open_key(uintptr_t h, const char *sub, int create, uintptr_t *result, int64_t *disposition)
{
    char abs[PATH_MAX], rel[PATH_MAX];
    int root, created = 0, rc;
    if (!result) return ERR_PARAM;
    *result = 0;
    if ((rc = resolve(h, sub, create, &root, abs, rel, &created))) return rc;
    Key *k = malloc(sizeof(Key) + strlen(rel) + 1);
    if (!k) return ERR_DENIED;
    k->magic = KEY_MAGIC;
    k->root = root;
    strcpy(k->rel, rel);
    *result = (uintptr_t)k;
    if (disposition) *disposition = created ? 1 : 2;
    return 0;
}

int RegOpenKeyExA(uintptr_t hKey, const char *subKey, int ulOptions, int samDesired, uintptr_t *hkResult)
{
    return open_key(hKey, subKey, 0, hkResult, NULL);
}

int RegCreateKeyExA(uintptr_t hKey, const char *subKey, int reserved, const char *lpClass, int dwOptions,
                    int samDesired, uintptr_t lpSecurityAttributes, uintptr_t *phkResult, int64_t *lpdwDisposition)
{
    return open_key(hKey, subKey, 1, phkResult, lpdwDisposition);
}

int RegCloseKey(uintptr_t hKey)
{
    int root;
    const char *rel;
    if (hKey == HKCU || hKey == HKLM) return 0;
    if (handle_info(hKey, &root, &rel)) return ERR_BAD_HANDLE;
    ((Key *)hKey)->magic = 0;
    free((void *)hKey);
    return 0;
}

/* Copies a stored value file out with the RegQueryValueEx conventions. */
static int fill_value(const char *path, int *lpType, void *lpData, uint32_t *lpcbData)
{
    size_t len;
    uint8_t *buf = read_all(path, &len);
    uint32_t type;
    if (!buf) return ERR_NOT_FOUND;
    if (len < 4) { free(buf); return ERR_NOT_FOUND; }
    memcpy(&type, buf, 4);
    const uint8_t *data = buf + 4;
    size_t n = len - 4;
    int add_nul = (type == 1 || type == 2) && (n == 0 || data[n - 1] != 0);
    uint32_t need = (uint32_t)(n + add_nul);
    int rc = 0;
    if (lpType) *lpType = (int)type;
    if (lpData) {
        if (!lpcbData) rc = ERR_PARAM;
        else if (*lpcbData < need) { *lpcbData = need; rc = ERR_MORE_DATA; }
        else {
            memcpy(lpData, data, n);
            if (add_nul) ((uint8_t *)lpData)[n] = 0;
            *lpcbData = need;
        }
    } else if (lpcbData) {
        *lpcbData = need;
    }
    free(buf);
    return rc;
}

/* Finds the value file of hKey; abs receives the key directory, path the value file. */
static int value_path(uintptr_t hKey, const char *name, char *abs, char *path, char *fname)
{
    char rel[PATH_MAX];
    int root, created = 0, rc = resolve(hKey, NULL, 0, &root, abs, rel, &created);
    if (rc) return rc;
    if (!find_entry(abs, 'v', name ? name : "", fname)) return ERR_NOT_FOUND;
    return join(path, abs, fname) ? ERR_PARAM : 0;
}

int RegQueryValueExA(uintptr_t hKey, const char *valueName, int reserved, int *lpType, void *lpData, uint32_t *lpcbData)
{
    char abs[PATH_MAX], path[PATH_MAX], fname[NAME_LIMIT + 1];
    int rc = value_path(hKey, valueName, abs, path, fname);
    return rc ? rc : fill_value(path, lpType, lpData, lpcbData);
}

int RegSetValueExA(uintptr_t hKey, const char *valueName, int reserved, int dwType, const void *lpData, int cbData)
{
    char abs[PATH_MAX], rel[PATH_MAX], fname[NAME_LIMIT + 1];
    const char *name = valueName ? valueName : "";
    uint32_t type = (uint32_t)dwType;
    int root, created = 0, rc;
    if (cbData < 0 || (cbData > 0 && !lpData)) return ERR_PARAM;
    if ((rc = resolve(hKey, NULL, 0, &root, abs, rel, &created))) return rc;
    if (!find_entry(abs, 'v', name, fname) && encode(fname, 'v', name)) return ERR_PARAM;
    return write_atomic(abs, fname, &type, 4, lpData, (size_t)cbData) ? ERR_DENIED : 0;
}

int RegDeleteValueA(uintptr_t hKey, const char *valueName)
{
    char abs[PATH_MAX], path[PATH_MAX], fname[NAME_LIMIT + 1];
    int rc = value_path(hKey, valueName, abs, path, fname);
    return rc ? rc : (unlink(path) ? ERR_DENIED : 0);
}

static int enum_entry(uintptr_t hKey, int index, char prefix, char *name, uint32_t *cch, char *path)
{
    char abs[PATH_MAX], rel[PATH_MAX], dec[NAME_LIMIT + 1], **list;
    int root, created = 0, rc = resolve(hKey, NULL, 0, &root, abs, rel, &created);
    if (rc) return rc;
    if (!name || !cch) return ERR_PARAM;
    int n = list_entries(abs, prefix, &list);
    if (index < 0 || index >= n) rc = ERR_NO_MORE;
    else {
        decode(dec, list[index]);
        size_t len = strlen(dec);
        if (len + 1 > *cch) rc = ERR_MORE_DATA;
        else {
            memcpy(name, dec, len + 1);
            *cch = (uint32_t)len;
            if (join(path, abs, list[index])) rc = ERR_PARAM;
        }
    }
    free_list(list, n);
    return rc;
}

int RegEnumKeyExA(uintptr_t hKey, int dwIndex, char *lpName, uint32_t *lpcchName, int reserved, void *lpClass,
                  void *lpcchClass, int64_t *lpftLastWriteTime)
{
    char path[PATH_MAX];
    struct stat st;
    int rc = enum_entry(hKey, dwIndex, 'k', lpName, lpcchName, path);
    if (rc) return rc;
    if (lpcchClass) {
        if (lpClass && *(uint32_t *)lpcchClass) *(char *)lpClass = 0;
        *(uint32_t *)lpcchClass = 0;
    }
    if (lpftLastWriteTime) *lpftLastWriteTime = stat(path, &st) ? 0 : to_filetime(st.st_mtime);
    return 0;
}

int RegEnumValueA(uintptr_t hKey, int dwIndex, char *lpValueName, uint32_t *lpcchValueName, int reserved,
                  int *lpType, void *lpData, uint32_t *lpcbData)
{
    char path[PATH_MAX];
    int rc = enum_entry(hKey, dwIndex, 'v', lpValueName, lpcchValueName, path);
    return rc ? rc : fill_value(path, lpType, lpData, lpcbData);
}

int RegDeleteKeyExA(uintptr_t hKey, const char *subKey, int samDesired, int reserved)
{
    char abs[PATH_MAX], rel[PATH_MAX], path[PATH_MAX];
    struct dirent *e;
    int root, created = 0, subkeys = 0, rc = resolve(hKey, subKey, 0, &root, abs, rel, &created);
    if (rc) return rc;
    if (!*rel) return ERR_DENIED; /* a hive root */
    DIR *d = opendir(abs);
    if (!d) return ERR_NOT_FOUND;
    while ((e = readdir(d))) subkeys |= has_prefix(e->d_name, 'k');
    if (subkeys) { closedir(d); return ERR_DENIED; }
    rewinddir(d);
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        if (!join(path, abs, e->d_name)) unlink(path);
    }
    closedir(d);
    return rmdir(abs) ? ERR_DENIED : 0;
}

int RegDeleteKeyA(uintptr_t hKey, const char *subKey)
{
    return RegDeleteKeyExA(hKey, subKey, 0, 0);
}

/* ---------- credentials ---------- */

typedef struct {
    uint32_t Flags, Type;
    uint16_t *TargetName, *Comment;
    int64_t LastWritten;
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist, AttributeCount;
    void *Attributes;
    uint16_t *TargetAlias, *UserName;
} CREDENTIALW;

/* File header; len[] = UTF-16 units with terminator of target, comment, alias, user (0 = NULL). */
typedef struct { uint32_t type, flags, persist, blob, len[4]; int64_t written; } CredHdr;

static int fail(int code) { errno = code; return 0; }

static size_t u16len(const uint16_t *s) { size_t n = 0; while (s[n]) n++; return n; }

static int u16icmp(const uint16_t *a, const uint16_t *b)
{
    for (;; a++, b++) {
        int ca = *a < 128 ? lower(*a) : *a, cb = *b < 128 ? lower(*b) : *b;
        if (ca != cb || !ca) return ca - cb;
    }
}

/* dir = credentials folder, name = file name for target + type. */
static int cred_file(const uint16_t *target, uint32_t type, char *dir, char *name)
{
    uint64_t hash = 1469598103934665603ULL;
    int o = sprintf(name, "t%u_", type), cut = 0;
    for (const uint16_t *p = target; *p; p++) {
        int c = *p < 128 ? lower(*p) : *p;
        hash = (hash ^ (uint64_t)c) * 1099511628211ULL;
        if (cut || o + 5 > 200) cut = 1;
        else if (c < 128 && safe_char(c)) name[o++] = (char)c;
        else o += sprintf(name + o, "%%%04X", c);
    }
    if (cut) o += sprintf(name + o, "~%016llx", (unsigned long long)hash);
    name[o] = 0;
    return home_path(dir, "credentials");
}

int CredWriteW(const CREDENTIALW *cred, uint32_t flags)
{
    char dir[PATH_MAX], name[256];
    if (!cred || !cred->TargetName || !*cred->TargetName || (cred->CredentialBlobSize && !cred->CredentialBlob))
        return fail(ERR_PARAM);
    const uint16_t *s[4] = { cred->TargetName, cred->Comment, cred->TargetAlias, cred->UserName };
    CredHdr h = { cred->Type, cred->Flags, cred->Persist, cred->CredentialBlobSize, { 0 }, to_filetime(time(NULL)) };
    size_t units = 0, off = 0;
    for (int i = 0; i < 4; i++) units += h.len[i] = s[i] ? (uint32_t)u16len(s[i]) + 1 : 0;
    uint8_t *body = malloc(units * 2 + h.blob + 1);
    if (!body) return fail(ERR_DENIED);
    for (int i = 0; i < 4; off += h.len[i++] * 2) if (h.len[i]) memcpy(body + off, s[i], h.len[i] * 2);
    if (h.blob) memcpy(body + off, cred->CredentialBlob, h.blob);
    int ok = !cred_file(cred->TargetName, cred->Type, dir, name) && !mkdirs(dir) &&
             !write_atomic(dir, name, &h, sizeof h, body, off + h.blob);
    free(body);
    return ok ? 1 : fail(ERR_DENIED);
}

int CredReadW(const uint16_t *target, uint32_t type, uint32_t flags, CREDENTIALW **credential)
{
    char dir[PATH_MAX], name[256], path[PATH_MAX];
    CredHdr h;
    size_t len, units = 0;
    uint8_t *buf;
    if (!target || !credential) return fail(ERR_PARAM);
    *credential = NULL;
    if (cred_file(target, type, dir, name) || join(path, dir, name)) return fail(ERR_CRED_NOT_FOUND);
    if (!(buf = read_all(path, &len))) return fail(ERR_CRED_NOT_FOUND);
    if (len >= sizeof h) {
        memcpy(&h, buf, sizeof h);
        for (int i = 0; i < 4; i++) units += h.len[i];
    }
    CREDENTIALW *c = NULL;
    if (len >= sizeof h && h.len[0] && len == sizeof h + units * 2 + h.blob &&
        (c = calloc(1, sizeof *c + units * 2 + h.blob))) {
        uint16_t **fields[4] = { &c->TargetName, &c->Comment, &c->TargetAlias, &c->UserName };
        uint16_t *s = (uint16_t *)(c + 1);
        const uint8_t *src = buf + sizeof h;
        for (int i = 0; i < 4; i++) {
            if (!h.len[i]) continue;
            *fields[i] = s;
            memcpy(s, src, h.len[i] * 2);
            s[h.len[i] - 1] = 0;
            s += h.len[i];
            src += h.len[i] * 2;
        }
        c->Flags = h.flags;
        c->Type = h.type;
        c->Persist = h.persist;
        c->LastWritten = h.written;
        c->CredentialBlobSize = h.blob;
        c->CredentialBlob = h.blob ? memcpy(s, src, h.blob) : NULL;
        if (u16icmp(c->TargetName, target)) { free(c); c = NULL; } /* hashed-name collision */
    }
    free(buf);
    if (!c) return fail(ERR_CRED_NOT_FOUND);
    *credential = c;
    return 1;
}

int CredDeleteW(const uint16_t *target, uint32_t type, uint32_t flags)
{
    char dir[PATH_MAX], name[256], path[PATH_MAX];
    if (!target) return fail(ERR_PARAM);
    if (cred_file(target, type, dir, name) || join(path, dir, name)) return fail(ERR_CRED_NOT_FOUND);
    return unlink(path) == 0 ? 1 : fail(ERR_CRED_NOT_FOUND);
}

void CredFree(void *buffer)
{
    free(buffer);
}
