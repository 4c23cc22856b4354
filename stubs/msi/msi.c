/*
 * Stand-in for msi.dll, the Windows Installer API, which this machine lacks. It is not the
 * Windows Installer: it holds just enough of a running session for the library's custom action
 * code (MsiHelper and MsiApiImport) to run here unchanged. Mono loads it as libmsi.so for
 * DllImport("msi.dll") when it lies beside the calling assembly.
 *
 * - Any non-zero handle that this library did not hand out is an open session whose property
 *   table starts empty. A target path is kept as the folder's property.
 * - The session's active database holds one table, ComboBox (Property, Order, Value, Text),
 *   starting empty. Views run SELECTs on it (columns, optional WHERE `col` = ? joined by AND,
 *   optional ORDER BY one column), with the ? markers bound from the record given to
 *   MsiViewExecute; they fetch rows as records and take temporary inserts. Any other statement
 *   gives ERROR_BAD_QUERY_SYNTAX.
 * - MsiProcessMessage formats the record ([n] in field 0 becomes field n) and appends it as one
 *   line to the file named by the environment variable MSI_LOG, else to standard error.
 *
 * Strings are UTF-16, as Mono marshals them for CharSet.Unicode. Result codes are the Windows ones.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar;
typedef uintptr_t MSIHANDLE;

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_HANDLE 6u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_BAD_QUERY_SYNTAX 1615u
#define ERROR_FUNCTION_FAILED 1627u
#define MSI_NULL_INTEGER ((int)0x80000000)
#define MSIMODIFY_INSERT_TEMPORARY 7
#define FIRST_OBJECT_HANDLE ((MSIHANDLE)0x40000000)

enum { COLUMN_PROPERTY, COLUMN_ORDER, COLUMN_VALUE, COLUMN_TEXT, COLUMN_COUNT };
static const char *column_names[COLUMN_COUNT] = { "Property", "Order", "Value", "Text" };

typedef struct { wchar *name; wchar *value; } property;
typedef struct { wchar *property; int order; wchar *value; wchar *text; } combo_row;

typedef struct {
    MSIHANDLE handle;
    property *properties;
    size_t property_count;
    combo_row *rows;
    size_t row_count;
} session;

typedef struct { int is_set; int is_int; int number; wchar *text; } field;

typedef enum { OBJECT_RECORD, OBJECT_DATABASE, OBJECT_VIEW } object_kind;

typedef struct {
    object_kind kind;
    session *owner;
    /* record */
    unsigned field_count;
    field *fields;
    /* view */
    int columns[COLUMN_COUNT];
    int column_count;
    int where_columns[COLUMN_COUNT];
    int where_count;
    int order_by;
    size_t *result;
    size_t result_count;
    size_t next;
} object;

static session **sessions;
static size_t session_count;
static object **objects;
static size_t object_count;

static size_t wlen(const wchar *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static wchar *wdup(const wchar *s)
{
    size_t n = wlen(s);
    wchar *copy = malloc((n + 1) * sizeof(wchar));
    if (n) memcpy(copy, s, n * sizeof(wchar));
    copy[n] = 0;
    return copy;
}

static int weq(const wchar *a, const wchar *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && (n == 0 || memcmp(a, b, n * sizeof(wchar)) == 0);
}

static wchar *wfromascii(const char *s)
{
    size_t n = strlen(s);
    wchar *w = malloc((n + 1) * sizeof(wchar));
    for (size_t i = 0; i <= n; i++) w[i] = (unsigned char)s[i];
    return w;
}

/* Copies value into a caller's buffer as the Windows functions do. */
static unsigned copy_out(const wchar *value, wchar *buffer, unsigned *size)
{
    size_t n = wlen(value);
    if (!size) return buffer ? ERROR_INVALID_PARAMETER : ERROR_SUCCESS;
    if (!buffer) { *size = (unsigned)n; return ERROR_SUCCESS; }
    if (*size <= n) {
        if (*size > 0) { memcpy(buffer, value, (*size - 1) * sizeof(wchar)); buffer[*size - 1] = 0; }
        *size = (unsigned)n;
        return ERROR_MORE_DATA;
    }
    if (n) memcpy(buffer, value, n * sizeof(wchar));
    buffer[n] = 0;
    *size = (unsigned)n;
    return ERROR_SUCCESS;
}

static object *find_object(MSIHANDLE h, object_kind kind)
{
    if (h < FIRST_OBJECT_HANDLE || h - FIRST_OBJECT_HANDLE >= object_count) return NULL;
    object *o = objects[h - FIRST_OBJECT_HANDLE];
    return o && o->kind == kind ? o : NULL;
}

static MSIHANDLE add_object(object *o)
{
    objects = realloc(objects, (object_count + 1) * sizeof(object *));
    objects[object_count] = o;
    return FIRST_OBJECT_HANDLE + object_count++;
}

static session *find_session(MSIHANDLE h)
{
    if (h == 0 || h >= FIRST_OBJECT_HANDLE) return NULL;
    for (size_t i = 0; i < session_count; i++)
        if (sessions[i]->handle == h) return sessions[i];
    session *s = calloc(1, sizeof(session));
    s->handle = h;
    sessions = realloc(sessions, (session_count + 1) * sizeof(session *));
    sessions[session_count++] = s;
    return s;
}

static property *find_property(session *s, const wchar *name)
{
    for (size_t i = 0; i < s->property_count; i++)
        if (weq(s->properties[i].name, name)) return &s->properties[i];
    return NULL;
}

static unsigned set_property(MSIHANDLE hInstall, const wchar *name, const wchar *value)
{
    session *s = find_session(hInstall);
    if (!s) return ERROR_INVALID_HANDLE;
    if (!name || !name[0]) return ERROR_INVALID_PARAMETER;
    property *p = find_property(s, name);
    if (!p) {
        s->properties = realloc(s->properties, (s->property_count + 1) * sizeof(property));
        p = &s->properties[s->property_count++];
        p->name = wdup(name);
    } else {
        free(p->value);
    }
    p->value = wdup(value);
    return ERROR_SUCCESS;
}

unsigned MsiGetProperty(MSIHANDLE hInstall, const wchar *szName, wchar *szValueBuf, unsigned *pcchValueBuf)
{
    session *s = find_session(hInstall);
    if (!s) return ERROR_INVALID_HANDLE;
    if (!szName) return ERROR_INVALID_PARAMETER;
    property *p = find_property(s, szName);
    static const wchar empty[1] = { 0 };
    return copy_out(p ? p->value : empty, szValueBuf, pcchValueBuf);
}

unsigned MsiSetProperty(MSIHANDLE hInstall, const wchar *szName, const wchar *szValue)
{
    return set_property(hInstall, szName, szValue);
}

unsigned MsiSetTargetPath(MSIHANDLE hInstall, const wchar *szFolder, const wchar *szFolderPath)
{
    if (!szFolderPath) return ERROR_INVALID_PARAMETER;
    return set_property(hInstall, szFolder, szFolderPath);
}

MSIHANDLE MsiCreateRecord(unsigned cParams)
{
    object *o = calloc(1, sizeof(object));
    o->kind = OBJECT_RECORD;
    o->field_count = cParams;
    o->fields = calloc(cParams + 1, sizeof(field));
    return add_object(o);
}

static field *record_field(MSIHANDLE hRecord, unsigned iField)
{
    object *o = find_object(hRecord, OBJECT_RECORD);
    return o && iField <= o->field_count ? &o->fields[iField] : NULL;
}

unsigned MsiRecordSetString(MSIHANDLE hRecord, unsigned iField, const wchar *szValue)
{
    if (!find_object(hRecord, OBJECT_RECORD)) return ERROR_INVALID_HANDLE;
    field *f = record_field(hRecord, iField);
    if (!f) return ERROR_INVALID_PARAMETER;
    free(f->text);
    f->text = wdup(szValue);
    f->is_int = 0;
    f->is_set = szValue && szValue[0];
    return ERROR_SUCCESS;
}

unsigned MsiRecordSetInteger(MSIHANDLE hRecord, unsigned iField, int iValue)
{
    if (!find_object(hRecord, OBJECT_RECORD)) return ERROR_INVALID_HANDLE;
    field *f = record_field(hRecord, iField);
    if (!f) return ERROR_INVALID_PARAMETER;
    free(f->text);
    f->text = NULL;
    f->is_int = 1;
    f->number = iValue;
    f->is_set = iValue != MSI_NULL_INTEGER;
    return ERROR_SUCCESS;
}

/* The field as text; the caller frees it. */
static wchar *field_text(const field *f)
{
    if (!f || !f->is_set) return wdup(NULL);
    if (!f->is_int) return wdup(f->text);
    char digits[16];
    snprintf(digits, sizeof digits, "%d", f->number);
    return wfromascii(digits);
}

unsigned MsiRecordGetString(MSIHANDLE hRecord, unsigned iField, wchar *szValueBuf, unsigned *pcchValueBuf)
{
    if (!find_object(hRecord, OBJECT_RECORD)) return ERROR_INVALID_HANDLE;
    wchar *text = field_text(record_field(hRecord, iField));
    unsigned result = copy_out(text, szValueBuf, pcchValueBuf);
    free(text);
    return result;
}

int MsiRecordGetInteger(MSIHANDLE hRecord, unsigned iField)
{
    field *f = record_field(hRecord, iField);
    if (!f || !f->is_set) return MSI_NULL_INTEGER;
    if (f->is_int) return f->number;
    long value = 0;
    size_t n = wlen(f->text);
    int sign = n && f->text[0] == '-' ? -1 : 1;
    for (size_t i = sign < 0 ? 1 : 0; i < n; i++) {
        if (f->text[i] < '0' || f->text[i] > '9') return MSI_NULL_INTEGER;
        value = value * 10 + (f->text[i] - '0');
    }
    return (int)(sign * value);
}

static void append_utf8(char **out, size_t *length, unsigned code)
{
    *out = realloc(*out, *length + 5);
    char *p = *out + *length;
    if (code < 0x80) { p[0] = (char)code; *length += 1; }
    else if (code < 0x800) { p[0] = (char)(0xC0 | code >> 6); p[1] = (char)(0x80 | (code & 0x3F)); *length += 2; }
    else if (code < 0x10000) { p[0] = (char)(0xE0 | code >> 12); p[1] = (char)(0x80 | ((code >> 6) & 0x3F)); p[2] = (char)(0x80 | (code & 0x3F)); *length += 3; }
    else { p[0] = (char)(0xF0 | code >> 18); p[1] = (char)(0x80 | ((code >> 12) & 0x3F)); p[2] = (char)(0x80 | ((code >> 6) & 0x3F)); p[3] = (char)(0x80 | (code & 0x3F)); *length += 4; }
}

static void append_wide(char **out, size_t *length, const wchar *s)
{
    size_t n = wlen(s);
    for (size_t i = 0; i < n; i++) {
        unsigned code = s[i];
        if (code >= 0xD800 && code < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            code = 0x10000 + ((code - 0xD800) << 10) + (s[++i] - 0xDC00);
        append_utf8(out, length, code);
    }
}

static void append_text(char **out, size_t *length, const char *s)
{
    while (*s) append_utf8(out, length, (unsigned char)*s++);
}

int MsiProcessMessage(MSIHANDLE hInstall, int eMessageType, MSIHANDLE hRecord)
{
    (void)eMessageType;
    object *record = find_object(hRecord, OBJECT_RECORD);
    if (!find_session(hInstall) || !record) return -1;
    char *line = NULL;
    size_t length = 0;
    field *format = &record->fields[0];
    if (format->is_set && !format->is_int) {
        const wchar *t = format->text;
        for (size_t i = 0; t[i]; i++) {
            size_t j = i + 1;
            unsigned index = 0;
            while (t[j] >= '0' && t[j] <= '9') index = index * 10 + (t[j++] - '0');
            if (t[i] == '[' && j > i + 1 && t[j] == ']') {
                wchar *value = field_text(record_field(hRecord, index));
                append_wide(&line, &length, value);
                free(value);
                i = j;
            } else {
                append_utf8(&line, &length, t[i]);
            }
        }
    } else {
        for (unsigned i = 1; i <= record->field_count; i++) {
            char label[16];
            snprintf(label, sizeof label, "%s%u: ", i > 1 ? " " : "", i);
            append_text(&line, &length, label);
            wchar *value = field_text(&record->fields[i]);
            append_wide(&line, &length, value);
            free(value);
        }
    }
    append_text(&line, &length, "\n");
    const char *log = getenv("MSI_LOG");
    FILE *out = log && log[0] ? fopen(log, "a") : stderr;
    if (!out) { free(line); return -1; }
    fwrite(line, 1, length, out);
    if (out != stderr) fclose(out); else fflush(out);
    free(line);
    return 1;
}

MSIHANDLE MsiGetActiveDatabase(MSIHANDLE hInstall)
{
    session *s = find_session(hInstall);
    if (!s) return 0;
    object *o = calloc(1, sizeof(object));
    o->kind = OBJECT_DATABASE;
    o->owner = s;
    return add_object(o);
}

/* Reads the next word of the query, without its backticks, into word; returns the new position. */
static const char *next_word(const char *p, char *word, size_t size)
{
    size_t n = 0;
    while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') p++;
    if (*p == ',' || *p == '=' || *p == '?') {
        word[n++] = *p++;
    } else if (*p == '`') {
        p++;
        while (*p && *p != '`' && n + 1 < size) word[n++] = *p++;
        if (*p == '`') p++;
    } else {
        while (*p && *p != ' ' && *p != ',' && *p != '=' && *p != '`' && *p != '\t' && *p != '\r' && *p != '\n' && n + 1 < size)
            word[n++] = *p++;
    }
    word[n] = 0;
    return p;
}

static int column_index(const char *name)
{
    for (int i = 0; i < COLUMN_COUNT; i++)
        if (strcmp(column_names[i], name) == 0) return i;
    return -1;
}

/* Parses SELECT cols FROM ComboBox [WHERE col = ? [AND col = ?]...] [ORDER BY col]. */
static int parse_query(const char *query, object *view)
{
    char word[64];
    const char *p = next_word(query, word, sizeof word);
    if (strcasecmp(word, "SELECT") != 0) return 0;
    for (;;) {
        p = next_word(p, word, sizeof word);
        int column = column_index(word);
        if (column < 0 || view->column_count == COLUMN_COUNT) return 0;
        view->columns[view->column_count++] = column;
        p = next_word(p, word, sizeof word);
        if (strcmp(word, ",") != 0) break;
    }
    if (strcasecmp(word, "FROM") != 0) return 0;
    p = next_word(p, word, sizeof word);
    if (strcmp(word, "ComboBox") != 0) return 0;
    p = next_word(p, word, sizeof word);
    if (strcasecmp(word, "WHERE") == 0) {
        do {
            p = next_word(p, word, sizeof word);
            int column = column_index(word);
            if (column < 0 || view->where_count == COLUMN_COUNT) return 0;
            view->where_columns[view->where_count++] = column;
            p = next_word(p, word, sizeof word);
            if (strcmp(word, "=") != 0) return 0;
            p = next_word(p, word, sizeof word);
            if (strcmp(word, "?") != 0) return 0;
            p = next_word(p, word, sizeof word);
        } while (strcasecmp(word, "AND") == 0);
    }
    view->order_by = -1;
    if (strcasecmp(word, "ORDER") == 0) {
        p = next_word(p, word, sizeof word);
        if (strcasecmp(word, "BY") != 0) return 0;
        p = next_word(p, word, sizeof word);
        view->order_by = column_index(word);
        if (view->order_by < 0) return 0;
        p = next_word(p, word, sizeof word);
    }
    return word[0] == 0;
}

unsigned MsiDatabaseOpenView(MSIHANDLE hDatabase, const wchar *szQuery, MSIHANDLE *phView)
{
    object *database = find_object(hDatabase, OBJECT_DATABASE);
    if (!database) return ERROR_INVALID_HANDLE;
    if (!szQuery || !phView) return ERROR_INVALID_PARAMETER;
    size_t n = wlen(szQuery);
    char *query = malloc(n + 1);
    for (size_t i = 0; i <= n; i++) query[i] = szQuery[i] < 0x80 ? (char)szQuery[i] : '?';
    object *view = calloc(1, sizeof(object));
    view->kind = OBJECT_VIEW;
    view->owner = database->owner;
    int ok = parse_query(query, view);
    free(query);
    if (!ok) { free(view); return ERROR_BAD_QUERY_SYNTAX; }
    *phView = add_object(view);
    return ERROR_SUCCESS;
}

static wchar *row_text(const combo_row *row, int column)
{
    switch (column) {
    case COLUMN_PROPERTY: return wdup(row->property);
    case COLUMN_VALUE: return wdup(row->value);
    case COLUMN_TEXT: return wdup(row->text);
    default: {
        char digits[16];
        snprintf(digits, sizeof digits, "%d", row->order);
        return wfromascii(digits);
    }
    }
}

static session *sort_owner;
static int sort_column;

static int compare_rows(const void *a, const void *b)
{
    const combo_row *x = &sort_owner->rows[*(const size_t *)a];
    const combo_row *y = &sort_owner->rows[*(const size_t *)b];
    if (sort_column == COLUMN_ORDER) return (x->order > y->order) - (x->order < y->order);
    wchar *s = row_text(x, sort_column), *t = row_text(y, sort_column);
    size_t i = 0;
    while (s[i] && s[i] == t[i]) i++;
    int result = (s[i] > t[i]) - (s[i] < t[i]);
    free(s);
    free(t);
    return result;
}

unsigned MsiViewExecute(MSIHANDLE hView, MSIHANDLE hRecord)
{
    object *view = find_object(hView, OBJECT_VIEW);
    if (!view) return ERROR_INVALID_HANDLE;
    if (view->where_count && !find_object(hRecord, OBJECT_RECORD)) return ERROR_INVALID_PARAMETER;
    session *s = view->owner;
    free(view->result);
    view->result = malloc((s->row_count + 1) * sizeof(size_t));
    view->result_count = 0;
    view->next = 0;
    for (size_t r = 0; r < s->row_count; r++) {
        int match = 1;
        for (int w = 0; w < view->where_count && match; w++) {
            wchar *wanted = field_text(record_field(hRecord, (unsigned)w + 1));
            wchar *actual = row_text(&s->rows[r], view->where_columns[w]);
            match = weq(wanted, actual);
            free(wanted);
            free(actual);
        }
        if (match) view->result[view->result_count++] = r;
    }
    if (view->order_by >= 0) {
        sort_owner = s;
        sort_column = view->order_by;
        qsort(view->result, view->result_count, sizeof(size_t), compare_rows);
    }
    return ERROR_SUCCESS;
}

unsigned MsiViewFetch(MSIHANDLE hView, MSIHANDLE *phRecord)
{
    object *view = find_object(hView, OBJECT_VIEW);
    if (!view) return ERROR_INVALID_HANDLE;
    if (!phRecord) return ERROR_INVALID_PARAMETER;
    if (!view->result || view->next >= view->result_count) return ERROR_NO_MORE_ITEMS;
    const combo_row *row = &view->owner->rows[view->result[view->next++]];
    MSIHANDLE record = MsiCreateRecord((unsigned)view->column_count);
    for (int c = 0; c < view->column_count; c++) {
        if (view->columns[c] == COLUMN_ORDER) {
            MsiRecordSetInteger(record, (unsigned)c + 1, row->order);
        } else {
            wchar *text = row_text(row, view->columns[c]);
            MsiRecordSetString(record, (unsigned)c + 1, text);
            free(text);
        }
    }
    *phRecord = record;
    return ERROR_SUCCESS;
}

unsigned MsiViewModify(MSIHANDLE hView, int eModifyMode, MSIHANDLE hRecord)
{
    object *view = find_object(hView, OBJECT_VIEW);
    if (!view) return ERROR_INVALID_HANDLE;
    if (!find_object(hRecord, OBJECT_RECORD)) return ERROR_INVALID_HANDLE;
    if (eModifyMode != MSIMODIFY_INSERT_TEMPORARY) return ERROR_FUNCTION_FAILED;
    session *s = view->owner;
    combo_row row = { NULL, MSI_NULL_INTEGER, NULL, NULL };
    for (int c = 0; c < view->column_count; c++) {
        unsigned index = (unsigned)c + 1;
        switch (view->columns[c]) {
        case COLUMN_PROPERTY: row.property = field_text(record_field(hRecord, index)); break;
        case COLUMN_ORDER: row.order = MsiRecordGetInteger(hRecord, index); break;
        case COLUMN_VALUE: row.value = field_text(record_field(hRecord, index)); break;
        default: row.text = field_text(record_field(hRecord, index)); break;
        }
    }
    s->rows = realloc(s->rows, (s->row_count + 1) * sizeof(combo_row));
    s->rows[s->row_count++] = row;
    return ERROR_SUCCESS;
}

unsigned MsiViewClose(MSIHANDLE hView)
{
    object *view = find_object(hView, OBJECT_VIEW);
    if (!view) return ERROR_INVALID_HANDLE;
    free(view->result);
    view->result = NULL;
    view->result_count = view->next = 0;
    return ERROR_SUCCESS;
}

unsigned MsiCloseHandle(MSIHANDLE hAny)
{
    if (hAny == 0) return ERROR_SUCCESS;
    if (hAny < FIRST_OBJECT_HANDLE) return find_session(hAny) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
    if (hAny - FIRST_OBJECT_HANDLE >= object_count || !objects[hAny - FIRST_OBJECT_HANDLE]) return ERROR_INVALID_HANDLE;
    object *o = objects[hAny - FIRST_OBJECT_HANDLE];
    if (o->kind == OBJECT_RECORD) {
        for (unsigned i = 0; i <= o->field_count; i++) free(o->fields[i].text);
        free(o->fields);
    }
    free(o->result);
    free(o);
    objects[hAny - FIRST_OBJECT_HANDLE] = NULL;
    return ERROR_SUCCESS;
}
