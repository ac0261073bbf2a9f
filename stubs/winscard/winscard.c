/*
 * Stand-in for the PC/SC service (winscard.dll) and for the Circle readers plugged into it.
 * The machines this project is built and tested on have neither, so this library simulates
 * them: it exports the PC/SC entry points that PCSC/WinSCardHelper.cs declares, with Windows'
 * 32-bit LONG/DWORD and pointer-sized handles, and answers the escape commands the program
 * sends the way a reader does.
 *
 * The readers come from the environment variable WINSCARD_STUB_READERS, read again at each
 * SCardEstablishContext: entries separated by ';', each
 * "name,firmware version,serial number[,bootloader version]", e.g.
 * "CIR315 PICC 0,2.50,MX00012345". A reader with an empty firmware version refuses escape
 * commands. A name holding " DFU " or " DFU2 " starts the reader in that update mode, as after
 * an interrupted update, the model being the text before it; sent back to application mode it
 * comes back as "<model> PICC 0" with the version of the uploaded image.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

typedef int32_t LONG;
typedef uint32_t DWORD;
typedef uintptr_t SCARDHANDLE;

#define SCARD_S_SUCCESS              0
#define SCARD_E_INVALID_HANDLE       ((LONG)0x80100003)
#define SCARD_E_INVALID_PARAMETER    ((LONG)0x80100004)
#define SCARD_E_INSUFFICIENT_BUFFER  ((LONG)0x80100008)
#define SCARD_E_UNKNOWN_READER       ((LONG)0x80100009)
#define SCARD_E_NOT_TRANSACTED       ((LONG)0x80100016)
#define SCARD_E_UNSUPPORTED_FEATURE  ((LONG)0x80100022)
#define SCARD_E_NO_READERS_AVAILABLE ((LONG)0x8010002E)

#define ESCAPE_CONTROL_CODE 3225264u   /* SCARD_CTL_CODE(3500) */
#define MAX_READERS 8
#define MAX_RECORDS 4096

enum mode { MODE_APP, MODE_DFU, MODE_DFU2 };

struct reader {
    char app_name[64];      /* the name the reader has in app mode */
    char name[128];         /* the name it is listed under now */
    char model[64];         /* app name without slot suffix and number */
    char firmware[64];
    char serial[64];
    char bootloader[16];
    enum mode mode;
    SCARDHANDLE handle;     /* 0 while not connected */
    unsigned char challenge[16];
    int has_challenge;
    unsigned char pc_random[16];
    int has_pc_random;
    int authenticated;
    unsigned char *records[MAX_RECORDS];
    int record_lengths[MAX_RECORDS];
    int record_count;
};

/* The keys FirmwareUpdater holds for each DFU protocol and for the PC. */
static const unsigned char reader_dfu_key[16] = { 0 };
static const unsigned char reader_dfu2_key[16] = { 0 };
static const unsigned char pc_key[16] = { 0 };

static struct reader readers[MAX_READERS];
static int reader_count;
static SCARDHANDLE next_handle = 1;
static int context_count;

static void copy_field(char *dest, size_t size, const char *start, const char *end)
{
    size_t length = (size_t)(end - start);
    while (length > 0 && *start == ' ') { ++start; --length; }
    while (length > 0 && start[length - 1] == ' ') --length;
    if (length >= size) length = size - 1;
    memcpy(dest, start, length);
    dest[length] = '\0';
}

static void clear_records(struct reader *reader)
{
    for (int i = 0; i < reader->record_count; ++i)
        free(reader->records[i]);
    reader->record_count = 0;
}

/* "CIR315 PICC 0" gives "CIR315": the number and then the slot suffix are removed. */
static void model_name(char *model, const char *name)
{
    static const char *suffixes[] = { " PICC", " ICC", " SAM" };
    size_t length = strlen(name);
    while (length > 0 && (name[length - 1] >= '0' && name[length - 1] <= '9')) --length;
    while (length > 0 && name[length - 1] == ' ') --length;
    for (int i = 0; i < 3; ++i) {
        size_t suffix = strlen(suffixes[i]);
        if (length > suffix && strncmp(name + length - suffix, suffixes[i], suffix) == 0) {
            length -= suffix;
            break;
        }
    }
    memcpy(model, name, length);
    model[length] = '\0';
}

static void load_readers(void)
{
    const char *list = getenv("WINSCARD_STUB_READERS");

    for (int i = 0; i < reader_count; ++i)
        clear_records(&readers[i]);
    memset(readers, 0, sizeof(readers));
    reader_count = 0;

    while (list != NULL && *list != '\0' && reader_count < MAX_READERS) {
        const char *end = strchr(list, ';');
        if (end == NULL) end = list + strlen(list);

        struct reader *reader = &readers[reader_count];
        char *fields[4] = { reader->app_name, reader->firmware, reader->serial, reader->bootloader };
        size_t sizes[4] = { sizeof(reader->app_name), sizeof(reader->firmware), sizeof(reader->serial), sizeof(reader->bootloader) };
        const char *field = list;
        for (int f = 0; f < 4 && field <= end; ++f) {
            const char *comma = memchr(field, ',', (size_t)(end - field));
            if (comma == NULL) comma = end;
            copy_field(fields[f], sizes[f], field, comma);
            field = comma + 1;
        }

        if (reader->app_name[0] != '\0') {
            const char *dfu = strstr(reader->app_name, " DFU ");
            const char *dfu2 = strstr(reader->app_name, " DFU2 ");
            strcpy(reader->name, reader->app_name);
            if (dfu != NULL || dfu2 != NULL) {
                /* Configured in update mode: it comes back to app mode as "<model> PICC 0". */
                reader->mode = dfu2 != NULL ? MODE_DFU2 : MODE_DFU;
                copy_field(reader->model, sizeof(reader->model), reader->app_name, dfu2 != NULL ? dfu2 : dfu);
                snprintf(reader->app_name, sizeof(reader->app_name), "%s PICC 0", reader->model);
            } else {
                model_name(reader->model, reader->app_name);
            }
            ++reader_count;
        }
        list = (*end == ';') ? end + 1 : end;
    }
}

static struct reader *find_by_handle(SCARDHANDLE handle)
{
    for (int i = 0; handle != 0 && i < reader_count; ++i)
        if (readers[i].handle == handle)
            return &readers[i];
    return NULL;
}

/* The reader restarts under another name: it leaves the bus, so its connection is lost. */
static void change_mode(struct reader *reader, enum mode mode)
{
    reader->mode = mode;
    reader->handle = 0;
    reader->has_challenge = reader->has_pc_random = reader->authenticated = 0;
    if (mode == MODE_APP)
        strcpy(reader->name, reader->app_name);
    else
        snprintf(reader->name, sizeof(reader->name), "%s %s 0", reader->model, mode == MODE_DFU2 ? "DFU2" : "DFU");
}

static int aes_encrypt(const unsigned char *key, const unsigned char *in, unsigned char *out)
{
    int length = 0;
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int ok = ctx != NULL
        && EVP_EncryptInit_ex(ctx, EVP_aes_128_ecb(), NULL, key, NULL)
        && EVP_CIPHER_CTX_set_padding(ctx, 0)
        && EVP_EncryptUpdate(ctx, out, &length, in, 16)
        && length == 16;
    EVP_CIPHER_CTX_free(ctx);
    return ok;
}

/* The version of an uploaded image: the text its first data record begins with. */
static void firmware_from_records(struct reader *reader)
{
    for (int i = 0; i < reader->record_count; ++i) {
        const unsigned char *record = reader->records[i];
        int data_length = record[0];
        if (reader->record_lengths[i] >= 4 + data_length && record[3] == 0x00) {
            int length = 0;
            while (length < data_length && length < (int)sizeof(reader->firmware) - 1 && record[4 + length] != 0)
                ++length;
            memcpy(reader->firmware, record + 4, (size_t)length);
            reader->firmware[length] = '\0';
            return;
        }
    }
}

static int command_is(const unsigned char *in, DWORD in_length, const unsigned char *header, DWORD header_length)
{
    return in_length >= header_length && memcmp(in, header, header_length) == 0;
}

/* Handles one escape command; returns the length of the reply put in out, status word included. */
static int escape(struct reader *reader, const unsigned char *in, DWORD in_length, unsigned char *out)
{
    static const unsigned char get_firmware[] = { 0xFF, 0x00, 0x01, 0x00, 0x00 };
    static const unsigned char get_serial[] = { 0xFF, 0x00, 0x02, 0x00, 0x00 };
    static const unsigned char get_bootloader_app[] = { 0xFF, 0x00, 0xA1, 0x00, 0x00 };
    static const unsigned char get_bootloader_dfu[] = { 0xFF, 0x01, 0x00, 0x00, 0x00 };
    static const unsigned char to_dfu[] = { 0xFF, 0x00, 0xA0, 0x00, 0x00 };
    static const unsigned char to_dfu2[] = { 0xFF, 0x00, 0xA2, 0x00, 0x00 };
    static const unsigned char set_challenge[] = { 0xFF, 0x88, 0x02, 0x00, 0x10 };
    static const unsigned char get_encrypted_challenge[] = { 0xFF, 0x20, 0x00, 0x00, 0x10 };
    static const unsigned char get_random[] = { 0xFF, 0x84, 0x02, 0x00, 0x10 };
    static const unsigned char check_random[] = { 0xFF, 0x82, 0x02, 0x00, 0x10 };
    static const unsigned char write_record[] = { 0xFF, 0xD4, 0x00, 0x00 };
    static const unsigned char verify_record[] = { 0xFF, 0x21, 0x00, 0x00 };
    static const unsigned char to_app[] = { 0xFF, 0x86, 0x00, 0x00, 0x01, 0x01 };
    int length = 0;
    unsigned char sw1 = 0x90, sw2 = 0x00;
    const char *text = NULL;

    if (command_is(in, in_length, get_firmware, 5)) {
        text = reader->firmware;
    } else if (command_is(in, in_length, get_serial, 5)) {
        text = reader->serial;
    } else if (command_is(in, in_length, reader->mode == MODE_APP ? get_bootloader_app : get_bootloader_dfu, 5)) {
        text = reader->bootloader;
    } else if (reader->mode == MODE_APP) {
        if (command_is(in, in_length, to_dfu, 5))
            change_mode(reader, MODE_DFU);
        else if (command_is(in, in_length, to_dfu2, 5))
            change_mode(reader, MODE_DFU2);
        /* any other command, such as a configuration command, is accepted */
    } else if (command_is(in, in_length, set_challenge, 5) && in_length == 21) {
        memcpy(reader->challenge, in + 5, 16);
        reader->has_challenge = 1;
    } else if (command_is(in, in_length, get_encrypted_challenge, 5)) {
        const unsigned char *key = reader->mode == MODE_DFU2 ? reader_dfu2_key : reader_dfu_key;
        if (reader->has_challenge && aes_encrypt(key, reader->challenge, out))
            length = 16;
        else
            sw1 = 0x69, sw2 = 0x85;
    } else if (command_is(in, in_length, get_random, 5)) {
        if (RAND_bytes(reader->pc_random, 16) == 1) {
            memcpy(out, reader->pc_random, 16);
            reader->has_pc_random = 1;
            length = 16;
        } else {
            sw1 = 0x6F, sw2 = 0x00;
        }
    } else if (command_is(in, in_length, check_random, 5) && in_length == 21) {
        unsigned char expected[16];
        reader->authenticated = reader->has_pc_random && aes_encrypt(pc_key, reader->pc_random, expected)
            && memcmp(expected, in + 5, 16) == 0;
        if (!reader->authenticated)
            sw1 = 0x63, sw2 = 0x00;
    } else if (command_is(in, in_length, write_record, 4) && in_length > 5 && in_length == 5u + in[4]) {
        if (!reader->authenticated) {
            sw1 = 0x69, sw2 = 0x82;
        } else if (reader->record_count < MAX_RECORDS) {
            unsigned char *record = malloc(in[4]);
            memcpy(record, in + 5, in[4]);
            reader->records[reader->record_count] = record;
            reader->record_lengths[reader->record_count++] = in[4];
        } else {
            sw1 = 0x6A, sw2 = 0x84;
        }
    } else if (command_is(in, in_length, verify_record, 4) && in_length > 5 && in_length == 5u + in[4]) {
        sw1 = 0x6A, sw2 = 0x80;
        for (int i = 0; i < reader->record_count; ++i)
            if (reader->record_lengths[i] == in[4] && memcmp(reader->records[i], in + 5, in[4]) == 0)
                sw1 = 0x90, sw2 = 0x00;
    } else if (command_is(in, in_length, to_app, 6)) {
        firmware_from_records(reader);
        clear_records(reader);
        change_mode(reader, MODE_APP);
    } else {
        sw1 = 0x6D, sw2 = 0x00;
    }

    if (text != NULL) {
        length = (int)strlen(text);
        memcpy(out, text, (size_t)length);
    }
    out[length++] = sw1;
    out[length++] = sw2;
    return length;
}

LONG SCardEstablishContext(DWORD scope, const void *reserved1, const void *reserved2, SCARDHANDLE *context)
{
    (void)scope; (void)reserved1; (void)reserved2;
    if (context == NULL)
        return SCARD_E_INVALID_PARAMETER;
    load_readers();
    *context = ++context_count;
    return SCARD_S_SUCCESS;
}

LONG SCardReleaseContext(SCARDHANDLE context)
{
    return context == 0 ? SCARD_E_INVALID_HANDLE : SCARD_S_SUCCESS;
}

LONG SCardListReadersA(SCARDHANDLE context, const char *groups, char *reader_names, DWORD *size)
{
    DWORD needed = 1;
    (void)groups;

    if (context == 0)
        return SCARD_E_INVALID_HANDLE;
    if (size == NULL)
        return SCARD_E_INVALID_PARAMETER;
    if (reader_count == 0)
        return SCARD_E_NO_READERS_AVAILABLE;

    for (int i = 0; i < reader_count; ++i)
        needed += (DWORD)strlen(readers[i].name) + 1;

    if (reader_names == NULL || *size == 0) {
        *size = needed;
        return SCARD_S_SUCCESS;
    }
    if (*size < needed) {
        *size = needed;
        return SCARD_E_INSUFFICIENT_BUFFER;
    }

    char *p = reader_names;
    for (int i = 0; i < reader_count; ++i) {
        strcpy(p, readers[i].name);
        p += strlen(readers[i].name) + 1;
    }
    *p = '\0';
    *size = needed;
    return SCARD_S_SUCCESS;
}

LONG SCardConnectA(SCARDHANDLE context, const char *reader_name, DWORD share_mode, DWORD preferred_protocols,
                   SCARDHANDLE *card, DWORD *active_protocol)
{
    (void)share_mode; (void)preferred_protocols;

    if (context == 0)
        return SCARD_E_INVALID_HANDLE;
    if (reader_name == NULL || card == NULL || active_protocol == NULL)
        return SCARD_E_INVALID_PARAMETER;

    for (int i = 0; i < reader_count; ++i) {
        if (strcmp(readers[i].name, reader_name) == 0) {
            readers[i].handle = next_handle++;
            *card = readers[i].handle;
            *active_protocol = 0;   /* direct connection: no protocol */
            return SCARD_S_SUCCESS;
        }
    }
    return SCARD_E_UNKNOWN_READER;
}

LONG SCardDisconnect(SCARDHANDLE card, DWORD disposition)
{
    struct reader *reader = find_by_handle(card);
    (void)disposition;

    if (reader == NULL)
        return SCARD_E_INVALID_HANDLE;
    reader->handle = 0;
    return SCARD_S_SUCCESS;
}

LONG SCardControl(SCARDHANDLE card, DWORD control_code, const unsigned char *in, DWORD in_length,
                  unsigned char *out, DWORD out_size, DWORD *bytes_returned)
{
    unsigned char reply[128];
    struct reader *reader = find_by_handle(card);

    if (reader == NULL)
        return SCARD_E_INVALID_HANDLE;
    if (in == NULL || out == NULL || bytes_returned == NULL)
        return SCARD_E_INVALID_PARAMETER;
    if (control_code != ESCAPE_CONTROL_CODE)
        return SCARD_E_UNSUPPORTED_FEATURE;
    if (reader->firmware[0] == '\0')
        return SCARD_E_NOT_TRANSACTED;   /* this reader refuses escape commands */

    int length = escape(reader, in, in_length, reply);
    if ((DWORD)length > out_size)
        return SCARD_E_INSUFFICIENT_BUFFER;
    memcpy(out, reply, (size_t)length);
    *bytes_returned = (DWORD)length;
    return SCARD_S_SUCCESS;
}
