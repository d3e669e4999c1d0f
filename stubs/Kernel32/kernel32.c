/*
 * Stand-in for the Windows API's ini-file functions of kernel32 (the "private profile" calls),
 * written for this project: 001's IniFile calls them through [DllImport("kernel32")], which has no
 * counterpart on Linux. Mono loads this library instead: De.Torderel.CPWS.Framework.Utils.dll.config
 * maps "kernel32" to libkernel32standin.so (Kernel32.targets builds it with cc and ships both beside
 * every program).
 *
 * Windows semantics, as far as the project needs them:
 *   - sections "[name]", entries "key=value", lines starting with ';' are comments; section and key
 *     names compare case-insensitively; blanks around names and values are dropped; a value in
 *     matching quotes ("..." or '...') is read without them.
 *   - WritePrivateProfileString: key NULL deletes the section, value NULL deletes the key, otherwise
 *     the key is set (a missing section is appended, a missing file created).
 *   - GetPrivateProfileString: section NULL lists the section names, key NULL the keys of the
 *     section, each ended by NUL and the list by a second NUL; a missing key gives the default.
 *     Too small a buffer truncates and returns size-1 (value) or size-2 (list).
 *   - the A-functions work in the ANSI code page: the file holds Windows-1252 text (as the writer of
 *     the LODAS import file appends it); Mono passes strings as UTF-8, so texts are converted.
 *   - a path may use '\' as separator.
 * Lines are kept as they stand otherwise; a changed file is written back with CR LF line ends.
 */
#include <ctype.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **line; int count; } Ini;

/* text converted between code pages; the result is malloc'ed */
static char *convert(const char *text, const char *to, const char *from)
{
    size_t inLeft = strlen(text), outLeft = inLeft * 4 + 1;
    char *out = malloc(outLeft), *in = (char *)text, *dst = out;
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1) { strcpy(out, text); return out; }
    while (inLeft > 0 && iconv(cd, &in, &inLeft, &dst, &outLeft) == (size_t)-1) {
        /* a character the target cannot hold becomes '?' */
        in++; inLeft--; *dst++ = '?'; outLeft--;
    }
    *dst = 0;
    iconv_close(cd);
    return out;
}

static char *to_ansi(const char *utf8) { return utf8 ? convert(utf8, "CP1252", "UTF-8") : NULL; }
static char *to_utf8(const char *ansi) { return convert(ansi, "UTF-8", "CP1252"); }

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static void ini_add(Ini *ini, int at, const char *text)
{
    ini->line = realloc(ini->line, sizeof(char *) * (ini->count + 1));
    memmove(ini->line + at + 1, ini->line + at, sizeof(char *) * (ini->count - at));
    ini->line[at] = strdup(text);
    ini->count++;
}

static void ini_remove(Ini *ini, int at)
{
    free(ini->line[at]);
    memmove(ini->line + at, ini->line + at + 1, sizeof(char *) * (ini->count - at - 1));
    ini->count--;
}

static int ini_load(Ini *ini, const char *path)
{
    char *file = unix_path(path), buf[65536];
    FILE *f = fopen(file, "rb");
    ini->line = NULL; ini->count = 0;
    free(file);
    if (!f) return 0;
    while (fgets(buf, sizeof buf, f)) {
        size_t n = strlen(buf);
        while (n > 0 && (buf[n - 1] == '\n' || buf[n - 1] == '\r')) buf[--n] = 0;
        ini_add(ini, ini->count, buf);
    }
    fclose(f);
    return 1;
}

static int ini_save(Ini *ini, const char *path)
{
    char *file = unix_path(path);
    FILE *f = fopen(file, "wb");
    int i;
    free(file);
    if (!f) return 0;
    for (i = 0; i < ini->count; i++) fprintf(f, "%s\r\n", ini->line[i]);
    return fclose(f) == 0;
}

static void ini_free(Ini *ini)
{
    int i;
    for (i = 0; i < ini->count; i++) free(ini->line[i]);
    free(ini->line);
}

/* start and length of the text without surrounding blanks */
static const char *trim(const char *s, size_t len, size_t *outLen)
{
    while (len > 0 && isspace((unsigned char)*s)) { s++; len--; }
    while (len > 0 && isspace((unsigned char)s[len - 1])) len--;
    *outLen = len;
    return s;
}

static int same(const char *s, size_t len, const char *name)
{
    return strlen(name) == len && strncasecmp(s, name, len) == 0;
}

/* the section name of a "[name]" line, or NULL */
static const char *section_of(const char *line, size_t *len)
{
    size_t n;
    const char *s = trim(line, strlen(line), &n), *end;
    if (n == 0 || *s != '[') return NULL;
    end = memchr(s, ']', n);
    if (!end) return NULL;
    return trim(s + 1, end - s - 1, len);
}

/* the key of a "key=value" line (not a comment), or NULL; *value points behind '=' */
static const char *key_of(const char *line, size_t *len, const char **value)
{
    size_t n;
    const char *s = trim(line, strlen(line), &n), *eq;
    if (n == 0 || *s == ';' || *s == '[') return NULL;
    eq = memchr(s, '=', n);
    if (!eq) { *value = NULL; return trim(s, n, len); }
    *value = eq + 1;
    return trim(s, eq - s, len);
}

/* index of the section's header line, or -1; *end = the index behind its last line */
static int find_section(Ini *ini, const char *section, int *end)
{
    int i, start = -1;
    size_t len;
    for (i = 0; i < ini->count; i++) {
        const char *name = section_of(ini->line[i], &len);
        if (!name) continue;
        if (start >= 0) break;
        if (same(name, len, section)) start = i;
    }
    *end = i;
    return start;
}

static int find_key(Ini *ini, int start, int end, const char *key, const char **value)
{
    int i;
    size_t len;
    for (i = start + 1; i < end; i++) {
        const char *name = key_of(ini->line[i], &len, value);
        if (name && same(name, len, key)) return i;
    }
    return -1;
}

/* appends text with its NUL to a list buffer; returns 0 when it did not fit */
static int list_add(char *buf, unsigned size, unsigned *used, const char *text, size_t len)
{
    if (size < 2) return 0;
    if (*used + len + 2 > size) {
        size_t room = size - 2 - *used;
        memcpy(buf + *used, text, room);
        *used = size - 2;
        buf[size - 2] = 0; buf[size - 1] = 0;
        return 0;
    }
    memcpy(buf + *used, text, len);
    *used += (unsigned)len;
    buf[(*used)++] = 0;
    buf[*used] = 0;
    return 1;
}

/* copies a value (UTF-8) into buf; returns the characters copied */
static unsigned copy_value(char *buf, unsigned size, const char *text, size_t len)
{
    char *ansi = malloc(len + 1), *utf8;
    size_t n;
    memcpy(ansi, text, len); ansi[len] = 0;
    utf8 = to_utf8(ansi);
    n = strlen(utf8);
    if (size == 0) n = 0;
    else if (n > size - 1) n = size - 1;
    if (size > 0) { memcpy(buf, utf8, n); buf[n] = 0; }
    free(ansi); free(utf8);
    return (unsigned)n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    Ini ini;
    int start, end, at, ok;
    char *s, *k, *v, *line;
    const char *old;
    if (!path) return 0;
    if (!section) return 1; /* flushes the cache on Windows: nothing to do here */
    ini_load(&ini, path);
    s = to_ansi(section); k = to_ansi(key); v = to_ansi(value);
    start = find_section(&ini, s, &end);
    if (!k) {
        if (start >= 0) while (end > start) ini_remove(&ini, --end);
    } else if (start < 0) {
        if (v) {
            line = malloc(strlen(s) + 3);
            sprintf(line, "[%s]", s);
            ini_add(&ini, ini.count, line);
            free(line);
            line = malloc(strlen(k) + strlen(v) + 2);
            sprintf(line, "%s=%s", k, v);
            ini_add(&ini, ini.count, line);
            free(line);
        }
    } else {
        size_t keyLen = strlen(k);
        const char *keyName = k;
        at = find_key(&ini, start, end, k, &old);
        if (at >= 0) keyName = key_of(ini.line[at], &keyLen, &old); /* the key keeps its spelling */
        if (v) {
            line = malloc(keyLen + strlen(v) + 2);
            sprintf(line, "%.*s=%s", (int)keyLen, keyName, v);
        }
        if (at >= 0) ini_remove(&ini, at);
        if (v) {
            if (at < 0) {
                /* a new key goes behind the section's last entry (blank lines stay behind it) */
                at = end;
                while (at > start + 1 && ini.line[at - 1][0] == 0) at--;
            }
            ini_add(&ini, at, line);
            free(line);
        }
    }
    ok = ini_save(&ini, path);
    ini_free(&ini);
    free(s); free(k); free(v);
    return ok;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, unsigned size, const char *path)
{
    Ini ini;
    int i, start, end, at;
    unsigned used = 0, result;
    size_t len;
    const char *value, *name;
    char *s, *k;
    if (!buf || size == 0) return 0;
    buf[0] = 0;
    if (size > 1) buf[1] = 0;
    ini_load(&ini, path ? path : "win.ini");
    s = to_ansi(section); k = to_ansi(key);
    if (!s) {
        for (i = 0; i < ini.count; i++) {
            name = section_of(ini.line[i], &len);
            if (name && !list_add(buf, size, &used, name, len)) break;
        }
        result = used;
    } else {
        start = find_section(&ini, s, &end);
        if (!k) {
            for (i = start + 1; start >= 0 && i < end; i++) {
                name = key_of(ini.line[i], &len, &value);
                if (name && !list_add(buf, size, &used, name, len)) break;
            }
            result = used;
        } else {
            at = start >= 0 ? find_key(&ini, start, end, k, &value) : -1;
            if (at >= 0 && value) {
                value = trim(value, strlen(value), &len);
                if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
                    value++; len -= 2;
                }
                result = copy_value(buf, size, value, len);
            } else if (at >= 0) {
                result = 0;
            } else {
                char *d = to_ansi(def ? def : "");
                len = strlen(d);
                while (len > 0 && d[len - 1] == ' ') len--;
                result = copy_value(buf, size, d, len);
                free(d);
            }
        }
    }
    ini_free(&ini);
    free(s); free(k);
    return (int)result;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
    char buf[64], *end;
    long value;
    if (GetPrivateProfileString(section, key, "", buf, sizeof buf, path) == 0) return def;
    value = strtol(buf, &end, 10);
    return end == buf ? 0 : (int)value;
}

int GetPrivateProfileSection(const char *section, char *buf, unsigned size, const char *path)
{
    Ini ini;
    int i, start, end;
    unsigned used = 0;
    size_t len;
    const char *text;
    char *s;
    if (!buf || size == 0) return 0;
    buf[0] = 0;
    if (size > 1) buf[1] = 0;
    ini_load(&ini, path);
    s = to_ansi(section);
    start = s ? find_section(&ini, s, &end) : -1;
    for (i = start + 1; start >= 0 && i < end; i++) {
        text = trim(ini.line[i], strlen(ini.line[i]), &len);
        if (len == 0 || *text == ';') continue;
        if (!list_add(buf, size, &used, text, len)) break;
    }
    ini_free(&ini);
    free(s);
    return (int)used;
}

int WritePrivateProfileSection(const char *section, const char *data, const char *path)
{
    Ini ini;
    int start, end, at, ok;
    const char *entry;
    char *s, *line;
    if (!section || !path) return 0;
    ini_load(&ini, path);
    s = to_ansi(section);
    start = find_section(&ini, s, &end);
    if (start < 0) {
        line = malloc(strlen(s) + 3);
        sprintf(line, "[%s]", s);
        ini_add(&ini, ini.count, line);
        free(line);
        start = ini.count - 1;
        end = ini.count;
    } else {
        while (end > start + 1) ini_remove(&ini, --end);
    }
    at = start + 1;
    for (entry = data; entry && *entry; entry += strlen(entry) + 1) {
        /* the section data is passed as bytes: taken as they are */
        ini_add(&ini, at++, entry);
    }
    ok = ini_save(&ini, path);
    ini_free(&ini);
    free(s);
    return ok;
}

int GetPrivateProfileSectionNames(char *buf, unsigned size, const char *path)
{
    return GetPrivateProfileString(NULL, NULL, NULL, buf, size, path);
}
