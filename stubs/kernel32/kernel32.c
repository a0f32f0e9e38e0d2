/*
 * Stand-in for the two profile-string calls of Windows' kernel32 that IniHelper P/Invokes, so
 * YSConfig.ini can be read and written off Windows (Mono loads libkernel32.so beside the
 * assembly). It does the INI work itself on the file at the given path: [section] headers,
 * key=value lines, lines starting with ';' are comments; names match without regard to case.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* Reads the whole file and splits it into lines; returns the line count, 0 for a missing file.
 * The caller frees *text and *lines. */
static int read_lines(const char *path, char **text, char ***lines)
{
    FILE *f = fopen(path, "rb");
    long n;
    int count = 0;
    char *p;
    *text = NULL;
    *lines = NULL;
    if (f == NULL)
        return 0;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    *text = malloc(n + 1);
    n = (long)fread(*text, 1, n, f);
    (*text)[n] = '\0';
    fclose(f);
    *lines = malloc((n + 1) * sizeof(char *));
    for (p = *text; *p != '\0';)
    {
        (*lines)[count++] = p;
        p += strcspn(p, "\n");
        if (*p == '\n')
            *p++ = '\0';
    }
    return count;
}

/* Copies s without its surrounding white space (and a trailing '\r') into out. */
static void trim(const char *s, size_t len, char *out, size_t outsize)
{
    while (len > 0 && isspace((unsigned char)*s))
    {
        s++;
        len--;
    }
    while (len > 0 && isspace((unsigned char)s[len - 1]))
        len--;
    if (len >= outsize)
        len = outsize - 1;
    memcpy(out, s, len);
    out[len] = '\0';
}

/* The name of a [section] line into name; returns 0 when the line is no section header. */
static int section_name(const char *line, char *name, size_t size)
{
    const char *end;
    while (isspace((unsigned char)*line))
        line++;
    if (*line != '[' || (end = strchr(line, ']')) == NULL)
        return 0;
    trim(line + 1, end - line - 1, name, size);
    return 1;
}

/* The key of a key=value line into key, and where its value starts; NULL for any other line. */
static const char *key_value(const char *line, char *key, size_t size)
{
    const char *eq = strchr(line, '=');
    const char *s = line;
    while (isspace((unsigned char)*s))
        s++;
    if (eq == NULL || *s == ';' || *s == '[')
        return NULL;
    trim(line, eq - line, key, size);
    return eq + 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf,
                            int size, const char *path)
{
    char *text, **lines, name[512], value[4096];
    const char *found = def != NULL ? def : "";
    int n = read_lines(path, &text, &lines), in = 0, i, len;
    for (i = 0; i < n && section != NULL && key != NULL; i++)
    {
        const char *v;
        if (section_name(lines[i], name, sizeof name))
            in = strcasecmp(name, section) == 0;
        else if (in && (v = key_value(lines[i], name, sizeof name)) != NULL &&
                 strcasecmp(name, key) == 0)
        {
            trim(v, strlen(v), value, sizeof value);
            found = value;
            break;
        }
    }
    len = (int)strlen(found);
    if (size <= 0)
        len = 0;
    else
    {
        if (len > size - 1)
            len = size - 1;
        memcpy(buf, found, len);
        buf[len] = '\0';
    }
    free(text);
    free(lines);
    return len;
}

long long WritePrivateProfileString(const char *section, const char *key, const char *val,
                                    const char *path)
{
    char *text, **lines, name[512];
    int n, i, in = 0, start = -1, last = -1, hit = -1;
    FILE *f;
    if (section == NULL)
        return 0;
    n = read_lines(path, &text, &lines);
    for (i = 0; i < n; i++)
    {
        if (section_name(lines[i], name, sizeof name))
        {
            in = start < 0 && strcasecmp(name, section) == 0;
            if (in)
                start = last = i;
        }
        else if (in)
        {
            if (lines[i][strspn(lines[i], " \t\r")] != '\0')
                last = i;
            if (hit < 0 && key != NULL && key_value(lines[i], name, sizeof name) != NULL &&
                strcasecmp(name, key) == 0)
                hit = i;
        }
    }
    f = fopen(path, "wb");
    if (f == NULL)
    {
        free(text);
        free(lines);
        return 0;
    }
    for (i = 0; i < n; i++)
    {
        if (key == NULL && start >= 0 && i >= start && i <= last)
            continue; /* a null key deletes the whole section */
        if (i == hit)
        {
            if (val != NULL)
                fprintf(f, "%s=%s\n", key, val);
            continue; /* a null value deletes the key */
        }
        fprintf(f, "%s\n", lines[i]);
        if (i == last && hit < 0 && key != NULL && val != NULL)
            fprintf(f, "%s=%s\n", key, val);
    }
    if (start < 0 && key != NULL && val != NULL)
        fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    fclose(f);
    free(text);
    free(lines);
    return 1;
}
