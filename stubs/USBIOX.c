/*
 * Stand-in for the USB adapter's USBIOX.dll and the chips on its bus (hardware that can't be had
 * here). Built into libUSBIOX.so, which Mono loads for DllImport("USBIOX.dll").
 *
 * The adapter is attached when USBIOX_DEVICE names a readable device file; USBIO_OpenDevice reads
 * it. Each I2C device (the first byte of a transfer) is a memory of registers; registers the file
 * preloads keep the file's bytes when written, all others keep what was written. SPI transfers
 * answer with the file's SPI reply list in order (0xFF once it runs out). When USBIOX_LOG names a
 * file, each call appends one line to it.
 *
 * Device file (hex, '#' starts a comment; dev lines before the device's registers):
 *   dev 58 2 2          device 58: 2-byte register addresses, 2-byte registers (default 1 1)
 *   dev A0 1 100        device A0: each register a block of 0x100 bytes
 *   dev A0 2 1 FF       device A0: bytes not set by the file or a write read FF (default 00)
 *   A0 1C E8 03         device A0, registers from 1C on hold E8 03
 *   spi 00 01 02        SPI reply bytes
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef void (*NOTIFY_ROUTINE)(unsigned int iEventStatus);

struct device
{
    int addr_len;            /* register address bytes */
    int reg_len;             /* bytes per register */
    int blank;               /* what a byte holds before the file or a write sets it */
    unsigned char *mem;      /* NULL until first used */
    unsigned char *preload;  /* 1 where the file set the byte */
    size_t size;
};

static struct device devices[256];
static unsigned char spi_reply[4096];
static size_t spi_len, spi_pos;
static int opened = -1;
static NOTIFY_ROUTINE notify;

static char msg[65536];
static size_t msg_len;

/* Adds to the current log line; put("\n") ends it and appends it to the log file. */
static void put(const char *fmt, ...)
{
    const char *name = getenv("USBIOX_LOG");
    FILE *f;
    va_list ap;
    va_start(ap, fmt);
    msg_len += vsnprintf(msg + msg_len, sizeof msg - msg_len, fmt, ap);
    va_end(ap);
    if (msg_len >= sizeof msg)
        msg_len = sizeof msg - 1;
    if (msg[msg_len - 1] != '\n')
        return;
    if (name != NULL && (f = fopen(name, "a")) != NULL)
    {
        fputs(msg, f);
        fclose(f);
    }
    msg_len = 0;
}

static void put_bytes(const unsigned char *buf, int len)
{
    int i;
    for (i = 0; i < len; i++)
        put(" %02X", buf[i]);
}

static struct device *device_of(unsigned char id)
{
    struct device *d = &devices[id];
    if (d->mem == NULL)
    {
        d->size = ((size_t)1 << (8 * d->addr_len)) * d->reg_len;
        d->mem = malloc(d->size);
        memset(d->mem, d->blank, d->size);
        d->preload = calloc(d->size, 1);
    }
    return d;
}

static void reset(void)
{
    int i;
    for (i = 0; i < 256; i++)
    {
        free(devices[i].mem);
        free(devices[i].preload);
        memset(&devices[i], 0, sizeof devices[i]);
        devices[i].addr_len = 1;
        devices[i].reg_len = 1;
    }
    spi_len = spi_pos = 0;
}

/* Appends the bytes of a hex token ("E8" or "E803") to buf. */
static size_t hex_bytes(const char *tok, unsigned char *buf, size_t max)
{
    size_t n = 0, len = strlen(tok);
    char two[3] = { 0 };
    if (len % 2 == 1 && n < max)    /* odd length: the first digit stands alone */
    {
        two[1] = *tok++;
        two[0] = '0';
        buf[n++] = (unsigned char)strtoul(two, NULL, 16);
        len--;
    }
    for (; len >= 2 && n < max; len -= 2, tok += 2)
    {
        two[0] = tok[0];
        two[1] = tok[1];
        buf[n++] = (unsigned char)strtoul(two, NULL, 16);
    }
    return n;
}

static int load(const char *name)
{
    char line[4096];
    FILE *f = fopen(name, "r");
    if (f == NULL)
        return 0;
    reset();
    while (fgets(line, sizeof line, f) != NULL)
    {
        char *tok, *hash = strchr(line, '#');
        if (hash != NULL)
            *hash = '\0';
        tok = strtok(line, " \t\r\n");
        if (tok == NULL)
            continue;
        if (strcmp(tok, "spi") == 0)
        {
            while ((tok = strtok(NULL, " \t\r\n")) != NULL)
                spi_len += hex_bytes(tok, spi_reply + spi_len, sizeof spi_reply - spi_len);
        }
        else if (strcmp(tok, "dev") == 0)
        {
            struct device *d = &devices[(unsigned char)strtoul(strtok(NULL, " \t\r\n"), NULL, 16)];
            d->addr_len = (int)strtoul(strtok(NULL, " \t\r\n"), NULL, 16);
            d->reg_len = (int)strtoul(strtok(NULL, " \t\r\n"), NULL, 16);
            if ((tok = strtok(NULL, " \t\r\n")) != NULL)
                d->blank = (int)strtoul(tok, NULL, 16);
        }
        else
        {
            struct device *d = device_of((unsigned char)strtoul(tok, NULL, 16));
            size_t pos = strtoul(strtok(NULL, " \t\r\n"), NULL, 16) * d->reg_len;
            unsigned char data[2048];
            size_t i, n = 0;
            while ((tok = strtok(NULL, " \t\r\n")) != NULL)
                n += hex_bytes(tok, data + n, sizeof data - n);
            for (i = 0; i < n; i++, pos++)
            {
                d->mem[pos % d->size] = data[i];
                d->preload[pos % d->size] = 1;
            }
        }
    }
    fclose(f);
    return 1;
}

int USBIO_OpenDevice(int iIndex)
{
    const char *name = getenv("USBIOX_DEVICE");
    opened = (name != NULL && load(name)) ? iIndex : -1;
    put("open %d\n", opened);
    return opened;
}

int USBIO_CloseDevice(int iIndex)
{
    put("close %d\n", iIndex);
    opened = -1;
    return 1;
}

int USBIO_ResetDevice(int iIndex)
{
    put("reset %d\n", iIndex);
    return opened == iIndex;
}

BOOL USBIO_SetStream(int iIndex, int iMode)
{
    put("stream %d\n", iMode);
    return opened == iIndex;
}

BOOL USBIO_SetDeviceNotify(int iIndex, void *iDeviceID, NOTIFY_ROUTINE iNotifyRoutine)
{
    (void)iDeviceID;
    notify = iNotifyRoutine;
    put("notify %d\n", iIndex);
    return 1;
}

BOOL USBIO_Set_D5_D0(int iIndex, int iSetDirOut, int iSetDataOut)
{
    put("io %02X %02X\n", iSetDirOut, iSetDataOut);
    return opened == iIndex;
}

/*
 * [device, register address, data...] writes the data from that register on; a read returns
 * r_len bytes from that register on. An address shorter than the device's is read as far as it
 * goes.
 */
BOOL USBIO_StreamI2C(int iIndex, int iWriteLength, unsigned char *iWriteBuffer, int iReadLength,
                     unsigned char *oReadBuffer)
{
    struct device *d;
    size_t reg = 0, pos;
    int i, a;
    if (opened != iIndex || iWriteLength < 1)
        return 0;
    put(iReadLength > 0 ? "i2c rd" : "i2c wr");
    put_bytes(iWriteBuffer, iWriteLength);
    d = device_of(iWriteBuffer[0]);
    for (a = 1; a <= d->addr_len && a < iWriteLength; a++)
        reg = reg * 256 + iWriteBuffer[a];
    pos = reg * d->reg_len;
    for (i = a; i < iWriteLength; i++, pos++)
    {
        if (!d->preload[pos % d->size])
            d->mem[pos % d->size] = iWriteBuffer[i];
    }
    if (iReadLength > 0)
    {
        pos = reg * d->reg_len;
        for (i = 0; i < iReadLength; i++, pos++)
            oReadBuffer[i] = d->mem[pos % d->size];
        put(" :");
        put_bytes(oReadBuffer, iReadLength);
    }
    put("\n");
    return 1;
}

/* Sends iLength bytes and returns the next reply bytes in the same buffer. */
BOOL USBIO_StreamSPI4(int iIndex, int iChipSelect, int iLength, unsigned char *ioBuffer)
{
    int i;
    if (opened != iIndex)
        return 0;
    put("spi");
    put_bytes(ioBuffer, iLength);
    for (i = 0; i < iLength; i++)
        ioBuffer[i] = spi_pos < spi_len ? spi_reply[spi_pos++] : 0xFF;
    put(" :");
    put_bytes(ioBuffer, iLength);
    put("\n");
    (void)iChipSelect;
    return 1;
}
