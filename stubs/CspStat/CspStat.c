/*
 * Stand-in for DNP's printer status library CspStat, which is not available here (a Windows DLL
 * that talks to the printer). It exports the calls JALNENIX.Services.Printer.Printer makes, under
 * the same names, and answers them from a state file named by the environment variable
 * CSPSTAT_STATE, read again on every call. No variable, no file or no type means no printer.
 *
 * State file, one "key=value" a line:
 *   type=20          printer type ID: 5 RX1HS, 20 DS620, 35 QW410
 *   status=0x10001   GetStatus code (0x10001 idle, 0x10002 printing, 0x10008 paper end, ...)
 *   remaining=120    prints remaining
 *   media=PC         loaded media, the PaperTypes name without "CSP_" (PC, 4x6, 4P5x6, ...)
 *   lifecount=, firmware=, serial=, colordata=   optional printer details
 *
 * Build: mkdir -p stubs/CspStat/bin && gcc -shared -fPIC -o stubs/CspStat/bin/libCspStat.so stubs/CspStat/CspStat.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    int PortNum;
    int PrinterType;
} PortInfo;

/* Copies the value of key from the state file into value; 0 when there is none. */
static int read_state(const char *key, char *value, int size)
{
    const char *path = getenv("CSPSTAT_STATE");
    char line[256];
    size_t length = strlen(key);
    int found = 0;
    FILE *file;

    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, file) != NULL)
    {
        if (strncmp(line, key, length) == 0 && line[length] == '=')
        {
            line[strcspn(line, "\r\n")] = '\0';
            snprintf(value, size, "%s", line + length + 1);
            found = 1;
        }
    }
    fclose(file);
    return found;
}

static int read_number(const char *key)
{
    char value[64];
    return read_state(key, value, sizeof value) ? (int)strtoll(value, NULL, 0) : 0;
}

/* Writes the value of key into buffer (length bytes); *length becomes its size. */
static int read_text(const char *key, char *buffer, int *length)
{
    char value[256];
    if (!read_state(key, value, sizeof value))
        return 0;
    snprintf(buffer, *length, "%s", value);
    *length = (int)strlen(value);
    return 1;
}

/* One printer at most, on port 0. */
int GetPrinterPortNum(PortInfo *ports)
{
    int type = read_number("type");
    if (type == 0)
        return 0;
    ports[0].PortNum = 0;
    ports[0].PrinterType = type;
    return 1;
}

int GetStatus(int port) { return read_number("status"); }
int GetMediaCounter(int port) { return read_number("remaining"); }
int GetCounterL(int port) { return read_number("lifecount"); }
int GetMedia(int port, char *buffer, int *length) { return read_text("media", buffer, length); }
int GetFirmwVersion(int port, char *buffer, int *length) { return read_text("firmware", buffer, length); }
int GetSerialNo(int port, char *buffer, int *length) { return read_text("serial", buffer, length); }
int GetColorDataVersion(int port, char *buffer, int *length) { return read_text("colordata", buffer, length); }

/* Settings for the next job: accepted, nothing to keep. */
int SetCutterMode(int port, int mode) { return 1; }
int SetPQTY(int port, int qty) { return 1; }
