/*
 * Stand-in for the maker's native library fpconvert.dll, which is not available here. It exports
 * only what Pdfcore calls, MarioFun and MarioRelease, cdecl, with UTF-16 strings both ways as
 * src/fpconvert/PDF.cs declares them. PDF reading is handed to libqpdf, OFD reading to libzip.
 *
 * MarioFun reads the first entry of "files" and "password" from the request JSON and answers a
 * newly allocated UTF-16 JSON string in outstr, which MarioRelease frees:
 *   code 7 (CODE_GET_FILE_INFO): path, page_count, is_encrypted, is_pwd_correct, is_image_pdf,
 *          img_pdf_type, pdf_canto_cad, max_scale, max_width, max_height, ret
 *   code 4 (CODE_PDF_CANTO_CAD): ret
 *   code 6 (CODE_GET_MAX_SCALE): max_scale
 *   any other code: ret false
 * The rules:
 * - Page sizes are in points from each page's MediaBox, inherited ones included; max_width and
 *   max_height are the largest; max_scale is 14400 divided by the larger of the two, rounded down
 *   (how far the largest page can be scaled within PDF's 14,400-unit page limit).
 * - An image page is one whose resources hold an image XObject and no font. is_image_pdf is 1
 *   when at least half the pages are image pages; img_pdf_type is 0 when no page is an image
 *   page, 1 when all are, 2 when some are. pdf_canto_cad is 1 when the document opens and is not
 *   an image PDF.
 * - is_pwd_correct is -1 for a file that is not encrypted, 0 for a wrong or missing password and
 *   1 for an accepted one.
 * - An OFD file (a zip) gives page_count from the page list of the document that OFD.xml's
 *   DocRoot names, is_encrypted 0 and is_pwd_correct -1.
 * - A value that could not be read is -1, and ret is false for a file that could not be read.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <qpdf/qpdf-c.h>
#include <zip.h>

#define CODE_PDF_CANTO_CAD 4
#define CODE_GET_MAX_SCALE 6
#define CODE_GET_FILE_INFO 7

typedef struct {
    int read, page_count, is_encrypted, is_pwd_correct, is_image_pdf, img_pdf_type, canto_cad,
        max_scale, max_width, max_height;
} file_info;

/* Writes the code point as UTF-8 (at most 4 bytes) and returns the position after it. */
static char *put_utf8(char *out, uint32_t cp)
{
    if (cp < 0x80) {
        *out++ = (char)cp;
    } else if (cp < 0x800) {
        *out++ = (char)(0xC0 | cp >> 6);
        *out++ = (char)(0x80 | (cp & 0x3F));
    } else if (cp < 0x10000) {
        *out++ = (char)(0xE0 | cp >> 12);
        *out++ = (char)(0x80 | (cp >> 6 & 0x3F));
        *out++ = (char)(0x80 | (cp & 0x3F));
    } else {
        *out++ = (char)(0xF0 | cp >> 18);
        *out++ = (char)(0x80 | (cp >> 12 & 0x3F));
        *out++ = (char)(0x80 | (cp >> 6 & 0x3F));
        *out++ = (char)(0x80 | (cp & 0x3F));
    }
    return out;
}

static uint32_t join_surrogates(uint32_t hi, uint32_t lo)
{
    return 0x10000 + ((hi - 0xD800) << 10) + (lo - 0xDC00);
}

static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t cp = s[i];
        if (cp >= 0xD800 && cp < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            cp = join_surrogates(cp, s[++i]);
        o = put_utf8(o, cp);
    }
    *o = 0;
    return out;
}

static uint16_t *utf8_to_utf16(const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    uint16_t *out = malloc((strlen(s) + 1) * sizeof(uint16_t));
    size_t k = 0;
    while (*p) {
        uint32_t cp = *p++;
        int extra = cp >= 0xF0 ? 3 : cp >= 0xE0 ? 2 : cp >= 0xC0 ? 1 : 0;
        if (extra)
            cp &= 0x3F >> extra;
        while (extra-- > 0 && (*p & 0xC0) == 0x80)
            cp = cp << 6 | (*p++ & 0x3F);
        if (cp >= 0x10000) {
            out[k++] = (uint16_t)(0xD800 + ((cp - 0x10000) >> 10));
            out[k++] = (uint16_t)(0xDC00 + ((cp - 0x10000) & 0x3FF));
        } else {
            out[k++] = (uint16_t)cp;
        }
    }
    out[k] = 0;
    return out;
}

/* The string value of the first "key" at or after from, unescaped to UTF-8; NULL when there is
 * none or the value is not a string. */
static char *json_string(const char *from, const char *key)
{
    char pattern[64];
    snprintf(pattern, sizeof pattern, "\"%s\"", key);
    const char *p = strstr(from, pattern);
    if (!p)
        return NULL;
    p += strlen(pattern);
    p += strspn(p, " \t\r\n");
    if (*p++ != ':')
        return NULL;
    p += strspn(p, " \t\r\n");
    if (*p++ != '"')
        return NULL;
    char *out = malloc(strlen(p) + 1), *o = out;
    for (; *p && *p != '"'; p++) {
        if (*p != '\\') {
            *o++ = *p;
            continue;
        }
        unsigned cp = 0, lo = 0;
        switch (*++p) {
        case 'b': *o++ = '\b'; break;
        case 'f': *o++ = '\f'; break;
        case 'n': *o++ = '\n'; break;
        case 'r': *o++ = '\r'; break;
        case 't': *o++ = '\t'; break;
        case 'u':
            sscanf(p + 1, "%4x", &cp);
            p += 4;
            if (cp >= 0xD800 && cp < 0xDC00 && p[1] == '\\' && p[2] == 'u' && sscanf(p + 3, "%4x", &lo) == 1) {
                cp = join_surrogates(cp, lo);
                p += 6;
            }
            o = put_utf8(o, cp);
            break;
        default: *o++ = *p; break;
        }
    }
    *o = 0;
    return out;
}

/* An image page's resources hold an image XObject and no font. */
static int is_image_page(qpdf_data q, qpdf_oh resources)
{
    qpdf_oh xobjects = qpdf_oh_get_key(q, resources, "/XObject");
    int has_image = 0;
    qpdf_oh_begin_dict_key_iter(q, qpdf_oh_get_key(q, resources, "/Font"));
    if (qpdf_oh_dict_more_keys(q))
        return 0;
    qpdf_oh_begin_dict_key_iter(q, xobjects);
    while (!has_image && qpdf_oh_dict_more_keys(q)) {
        qpdf_oh xobject = qpdf_oh_get_key(q, xobjects, qpdf_oh_dict_next_key(q));
        has_image = qpdf_oh_is_stream(q, xobject) && qpdf_oh_is_name_and_equals(q,
            qpdf_oh_get_key(q, qpdf_oh_get_dict(q, xobject), "/Subtype"), "/Image");
    }
    return has_image;
}

static void read_pdf(const char *path, const char *password, file_info *fi)
{
    qpdf_data q = qpdf_init();
    qpdf_set_suppress_warnings(q, QPDF_TRUE);
    if (qpdf_read(q, path, password) & QPDF_ERRORS) {
        if (qpdf_get_error_code(q, qpdf_get_error(q)) == qpdf_e_password) {
            fi->is_encrypted = 1;
            fi->is_pwd_correct = 0;
        }
        qpdf_cleanup(&q);
        return;
    }
    fi->is_encrypted = qpdf_is_encrypted(q) ? 1 : 0;
    fi->is_pwd_correct = !fi->is_encrypted ? -1 : *password ? 1 : 0;
    qpdf_push_inherited_attributes_to_page(q);
    int pages = qpdf_get_num_pages(q), images = 0;
    double width = 0, height = 0;
    for (int i = 0; i < pages; i++) {
        qpdf_oh page = qpdf_get_page_n(q, (size_t)i);
        qpdf_oh box = qpdf_oh_get_key(q, page, "/MediaBox");
        if (qpdf_oh_is_array(q, box) && qpdf_oh_get_array_n_items(q, box) == 4) {
            double v[4];
            for (int k = 0; k < 4; k++)
                v[k] = qpdf_oh_get_numeric_value(q, qpdf_oh_get_array_item(q, box, k));
            width = fmax(width, fabs(v[2] - v[0]));
            height = fmax(height, fabs(v[3] - v[1]));
        }
        images += is_image_page(q, qpdf_oh_get_key(q, page, "/Resources"));
    }
    if (pages >= 0) {
        fi->read = 1;
        fi->page_count = pages;
        fi->max_width = (int)width;
        fi->max_height = (int)height;
        fi->max_scale = fmax(width, height) > 0 ? (int)floor(14400 / fmax(width, height)) : -1;
        fi->is_image_pdf = 2 * images >= pages;
        fi->img_pdf_type = images == 0 ? 0 : images == pages ? 1 : 2;
        fi->canto_cad = !fi->is_image_pdf;
    }
    qpdf_cleanup(&q);
}

/* The whole entry as a string, or NULL when the zip does not hold it. */
static char *zip_text(zip_t *z, const char *name)
{
    zip_stat_t st;
    zip_file_t *f;
    if (zip_stat(z, name, 0, &st) != 0 || !(f = zip_fopen(z, name, 0)))
        return NULL;
    char *text = malloc(st.size + 1);
    zip_int64_t n = zip_fread(f, text, st.size);
    zip_fclose(f);
    text[n > 0 ? n : 0] = 0;
    return text;
}

/* The position after the start tag of the first element from p on whose local name (without a
 * namespace prefix) is name, or NULL. */
static const char *find_element(const char *p, const char *name)
{
    while ((p = strchr(p, '<')) != NULL) {
        const char *start = ++p, *local = p;
        p += strcspn(p, " \t\r\n/>");
        for (const char *c = start; c < p; c++)
            if (*c == ':')
                local = c + 1;
        if ((size_t)(p - local) == strlen(name) && strncmp(local, name, strlen(name)) == 0)
            return p;
    }
    return NULL;
}

static void read_ofd(const char *path, file_info *fi)
{
    int err;
    zip_t *z = zip_open(path, ZIP_RDONLY, &err);
    char *ofd = z ? zip_text(z, "OFD.xml") : NULL, *doc = NULL;
    const char *p = ofd ? find_element(ofd, "DocRoot") : NULL;
    if (p && (p = strchr(p, '>')) != NULL) {
        p++;
        p += strspn(p, " \t\r\n/");
        char *root = strndup(p, strcspn(p, "< \t\r\n"));
        doc = zip_text(z, root);
        free(root);
    }
    if (doc) {
        fi->read = 1;
        fi->is_encrypted = 0;
        fi->is_pwd_correct = -1;
        fi->page_count = 0;
        for (p = doc; (p = find_element(p, "Page")) != NULL;)
            fi->page_count++;
    }
    free(ofd);
    free(doc);
    if (z)
        zip_discard(z);
}

/* Escapes s for a JSON string; out needs room for 6 bytes per byte of s. */
static void put_escaped(char *out, const char *s)
{
    for (; *s; s++) {
        if (*s == '"' || *s == '\\') {
            *out++ = '\\';
            *out++ = *s;
        } else if ((unsigned char)*s < 0x20) {
            out += sprintf(out, "\\u%04x", *s);
        } else {
            *out++ = *s;
        }
    }
    *out = 0;
}

int MarioFun(void *callback, int code, int taskid, const uint16_t *instr, uint16_t **outstr)
{
    char *json = instr ? utf16_to_utf8(instr) : strdup("");
    const char *files = strstr(json, "\"files\"");
    char *path = files ? json_string(files, "path") : NULL;
    char *password = json_string(json, "password");
    file_info fi = { 0, -1, -1, -1, -1, -1, 0, -1, -1, -1 };
    if (path) {
        const char *ext = strrchr(path, '.');
        if (code == CODE_GET_FILE_INFO && ext && strcasecmp(ext, ".ofd") == 0)
            read_ofd(path, &fi);
        else if (code == CODE_GET_FILE_INFO || code == CODE_PDF_CANTO_CAD || code == CODE_GET_MAX_SCALE)
            read_pdf(path, password ? password : "", &fi);
    }
    char *escaped = malloc(6 * strlen(path ? path : "") + 1);
    put_escaped(escaped, path ? path : "");
    char *out = malloc(strlen(escaped) + 512);
    if (code == CODE_GET_FILE_INFO)
        sprintf(out, "{\"path\":\"%s\",\"page_count\":%d,\"is_encrypted\":%d,\"is_pwd_correct\":%d,"
            "\"is_image_pdf\":%d,\"img_pdf_type\":%d,\"pdf_canto_cad\":%d,\"max_scale\":%d,"
            "\"max_width\":%d,\"max_height\":%d,\"ret\":%s}", escaped, fi.page_count,
            fi.is_encrypted, fi.is_pwd_correct, fi.is_image_pdf, fi.img_pdf_type, fi.canto_cad,
            fi.max_scale, fi.max_width, fi.max_height, fi.read ? "true" : "false");
    else if (code == CODE_PDF_CANTO_CAD)
        sprintf(out, "{\"ret\":%s}", fi.canto_cad ? "true" : "false");
    else if (code == CODE_GET_MAX_SCALE)
        sprintf(out, "{\"max_scale\":%d}", fi.max_scale);
    else
        strcpy(out, "{\"ret\":false}");
    *outstr = utf8_to_utf16(out);
    free(json);
    free(path);
    free(password);
    free(escaped);
    free(out);
    return 0;
}

int MarioRelease(uint16_t **pstr)
{
    if (pstr && *pstr) {
        free(*pstr);
        *pstr = NULL;
    }
    return 0;
}
