/*
 * Stand-in for FTDI's D2XX library (FTD2XX.dll), built as libFTD2XX.so, with a plain stand-in of
 * the gateway behind it. Only the FT_* functions that USBCS/FTDIWrapper calls on the transfer
 * paths are here. It lists one device (GW_DESC, GW_SERIAL; GW_DESC set empty lists none), opens
 * it by description, and passes every byte written to the gateway, which decodes the Intel HEX
 * frames and queues its answers for FT_Read:
 *   ACK 06 0D, or NAK 15, the code as a hex pair, 0D (2 = frame too short, 3 = command refused,
 *   4 = bad checksum), so that the program's decoder reads the code before the frame end;
 *   MEMSEL, BASEADR (also Intel HEX types 02/04), DATA and EOF write its memory, which is flash:
 *   a write only clears bits, and CLEARFLASH erases a 64 KB page; RECEIVE and GETPTRLIST answer
 *   data records (address = offset) then an EOF record; DELETEPTR sets the stored length to 0; a DATA under selector 1 (BOOT) followed by a
 *   JUMP without data puts it into its bootloader, where GETPTRLIST is refused, the lines of an
 *   Intel HEX file are stored under selector 5, and the next JUMP starts the application again.
 * Memory file GW_MEM (default /tmp/gateway.mem): u32 KDFLen, then pages of u32 address,
 * u8 selector, 256 bytes; unwritten memory reads 0xFF. Customer data area of the pointer list:
 * GW_KDADR (0x100000), GW_KDSEL (0), GW_KDKB (64, size in KB); its KDFLen is how far the writes
 * into the area reached, taken at the EOF that ends them.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint32_t FT_STATUS;
enum { FT_OK, FT_DEVICE_NOT_FOUND = 2 };

struct __attribute__((packed)) page { uint32_t a; uint8_t sel; uint8_t d[256]; };

static struct page *pg;
static int npg;
static uint32_t kdflen, base, extent, rdtimeout;
static uint8_t sel, boot, bootreq, sof, line[600], *rx;
static int ln = -1, rxlen, rxpos;

static const char *env(const char *_name, const char *_def)
{
    const char *v = getenv(_name);
    return v ? v : _def;
}

static uint32_t num(const char *_name, const char *_def)
{
    return strtoul(env(_name, _def), NULL, 0);
}

/* The byte of memory _sel:_a, or NULL when its page was never written and _make is 0. */
static uint8_t *at(uint8_t _sel, uint32_t _a, int _make)
{
    for (int i = 0; i < npg; i++)
        if (pg[i].sel == _sel && pg[i].a == (_a & ~255u))
            return &pg[i].d[_a & 255];
    if (!_make)
        return NULL;
    pg = realloc(pg, ++npg * sizeof *pg);
    pg[npg - 1].a = _a & ~255u;
    pg[npg - 1].sel = _sel;
    memset(pg[npg - 1].d, 0xFF, 256);
    return &pg[npg - 1].d[_a & 255];
}

static void save(void)
{
    FILE *f = fopen(env("GW_MEM", "/tmp/gateway.mem"), "wb");
    if (!f)
        return;
    fwrite(&kdflen, 4, 1, f);
    fwrite(pg, sizeof *pg, npg, f);
    fclose(f);
}

static void load(void)
{
    FILE *f = fopen(env("GW_MEM", "/tmp/gateway.mem"), "rb");
    struct page p;
    free(pg);
    pg = NULL;
    npg = kdflen = 0;
    if (!f)
        return;
    fread(&kdflen, 4, 1, f);
    while (fread(&p, sizeof p, 1, f) == 1)
        memcpy(at(p.sel, p.a, 1) - (p.a & 255), p.d, 256);
    fclose(f);
}

static void put(uint8_t _b)
{
    if (rxlen % 4096 == 0)
        rx = realloc(rx, rxlen + 4096);
    rx[rxlen++] = _b;
}

static void puthex(uint8_t _b)
{
    put("0123456789ABCDEF"[_b >> 4]);
    put("0123456789ABCDEF"[_b & 15]);
}

/* Queues one frame: SOF, hex pairs of [len][addr hi][addr lo][type][data][checksum], EOF. */
static void frame(uint16_t _adr, uint8_t _type, const uint8_t *_data, int _len)
{
    uint8_t cs = _len + (_adr >> 8) + _adr + _type;
    put(':');
    puthex(_len);
    puthex(_adr >> 8);
    puthex(_adr);
    puthex(_type);
    for (int i = 0; i < _len; i++)
    {
        puthex(_data[i]);
        cs += _data[i];
    }
    puthex(-cs);
    put('\r');
}

static void ack(void)
{
    put(0x06);
    put('\r');
}

static void nak(uint8_t _code)
{
    put(0x15);
    puthex(_code);
    put('\r');
}

static uint32_t be32(const uint8_t *_p)
{
    return (uint32_t)_p[0] << 24 | _p[1] << 16 | _p[2] << 8 | _p[3];
}

static int hex(uint8_t _c)
{
    _c |= 0x20;
    return _c <= '9' ? _c - '0' : _c - 'a' + 10;
}

/* Answers one frame received: b = [len][addr hi][addr lo][type][data][checksum]. */
static void command(int _sof2)
{
    uint8_t b[300], s = 0, *p;
    int n = ln / 2;
    for (int i = 0; i < n; i++)
        b[i] = hex(line[2 * i]) << 4 | hex(line[2 * i + 1]);
    if (n < 5 || n < b[0] + 5)
        return nak(2);
    for (int i = 0; i < b[0] + 5; i++)
        s += b[i];
    if (s && !_sof2)
        return nak(4);
    uint16_t adr = b[1] << 8 | b[2], w = b[4] << 8 | b[5];
    uint32_t a = base + adr, kdadr = num("GW_KDADR", "0x100000"), kdsize = num("GW_KDKB", "64");
    switch (b[3])
    {
        case 0x00: /* DATA */
            for (int i = 0; i < b[0]; i++)
                *at(sel, a + i, 1) &= b[4 + i];
            if (sel == num("GW_KDSEL", "0") && a >= kdadr && a + b[0] - kdadr > extent)
                extent = a + b[0] - kdadr;
            bootreq |= sel == 1;
            return ack();
        case 0x01: /* EOF */
            if (extent)
                kdflen = extent;
            extent = 0;
            save();
            return ack();
        case 0x02: /* Intel HEX extended segment address */
            base = (uint32_t)w << 4;
            return ack();
        case 0x04: /* BASEADR, Intel HEX extended linear address */
            base = (uint32_t)w << 16;
            return ack();
        case 0x05: /* JUMP: restarts without an answer; with data, a start address line */
            if (b[0])
                return ack();
            boot = !boot && bootreq;
            bootreq = 0;
            sel = boot ? 5 : 0;
            base = 0;
            return;
        case 0x12: /* RECEIVE: address, length */
            for (uint32_t off = 0, l = be32(b + 8); off < l; off += 64)
            {
                uint8_t d[64];
                int k = l - off < 64 ? l - off : 64;
                for (int i = 0; i < k; i++)
                    d[i] = (p = at(sel, be32(b + 4) + off + i, 0)) ? *p : 0xFF;
                frame(off, 0x00, d, k);
            }
            return frame(0, 0x01, NULL, 0);
        case 0x13: /* MEMSEL */
            sel = b[2];
            return ack();
        case 0x14: /* CLEARFLASH: the 64 KB page of the address under the selector */
            for (int i = 0; i < npg; i++)
                if (pg[i].sel == b[2] && (pg[i].a ^ be32(b + 4)) >> 16 == 0)
                    pg[i--] = pg[--npg];
            save();
            return ack();
        case 0x15: /* GETPTRLIST */
        {
            if (boot)
                return nak(3);
            uint8_t l[17] = { kdadr, kdadr >> 8, kdadr >> 16, kdadr >> 24, num("GW_KDSEL", "0"),
                kdadr, kdadr >> 8, kdadr >> 16, kdadr >> 24, num("GW_KDSEL", "0"),
                kdflen, kdflen >> 8, kdflen >> 16, kdflen >> 24, kdsize, kdsize >> 8, 1 };
            frame(0, 0x00, l, sizeof l);
            return frame(0, 0x01, NULL, 0);
        }
        case 0x16: /* DELETEPTR */
            kdflen = 0;
            save();
            return ack();
        default: /* SOC, EOC, 0xF2, 0xF7, Intel HEX start address */
            return ack();
    }
}

FT_STATUS FT_ListDevices(void *_arg1, char *_arg2, uint32_t _flags)
{
    const char *desc = env("GW_DESC", "Gateway");
    if (_flags & 0x80000000)
        *(uint32_t *)_arg1 = *desc != 0;
    else if (*desc && (uint32_t)(uintptr_t)_arg1 == 0)
        snprintf(_arg2, 64, "%s", _flags & 1 ? env("GW_SERIAL", "GW000001") : desc);
    else
        return FT_DEVICE_NOT_FOUND;
    return FT_OK;
}

FT_STATUS FT_OpenEx(const char *_arg, uint32_t _flags, uint32_t *_handle)
{
    const char *desc = env("GW_DESC", "Gateway");
    if (!*desc || !(_flags & 3) || strcmp(_arg, _flags == 1 ? env("GW_SERIAL", "GW000001") : desc))
        return FT_DEVICE_NOT_FOUND;
    load();
    boot = bootreq = sel = 0;
    base = extent = 0;
    ln = -1;
    rxlen = rxpos = 0;
    *_handle = 1;
    return FT_OK;
}

FT_STATUS FT_Close(uint32_t _handle)
{
    save();
    return FT_OK;
}

FT_STATUS FT_Write(uint32_t _handle, const uint8_t *_buf, uint32_t _n, uint32_t *_written)
{
    for (uint32_t i = 0; i < _n; i++)
    {
        uint8_t c = _buf[i];
        if (c == ':' || c == ';')
        {
            sof = c;
            ln = 0;
        }
        else if (c == '\r' && ln >= 0)
        {
            command(sof == ';');
            ln = -1;
        }
        else if (ln >= 0 && ln < (int)sizeof line)
            line[ln++] = c;
    }
    *_written = _n;
    return FT_OK;
}

/* Like the driver: returns at once when all bytes asked for are queued, else after the read
 * timeout with what there is (the gateway answers while being written to, so no more comes). */
FT_STATUS FT_Read(uint32_t _handle, uint8_t *_buf, uint32_t _n, uint32_t *_read)
{
    if ((uint32_t)(rxlen - rxpos) < _n)
        usleep(rdtimeout * 1000);
    *_read = (uint32_t)(rxlen - rxpos) < _n ? (uint32_t)(rxlen - rxpos) : _n;
    memcpy(_buf, rx + rxpos, *_read);
    rxpos += *_read;
    if (rxpos == rxlen)
        rxpos = rxlen = 0;
    return FT_OK;
}

FT_STATUS FT_GetQueueStatus(uint32_t _handle, uint32_t *_n)
{
    *_n = rxlen - rxpos;
    return FT_OK;
}

FT_STATUS FT_Purge(uint32_t _handle, uint32_t _mask)
{
    if (_mask & 1)
        rxpos = rxlen = 0;
    return FT_OK;
}

FT_STATUS FT_SetTimeouts(uint32_t _handle, uint32_t _read, uint32_t _write)
{
    rdtimeout = _read;
    return FT_OK;
}

FT_STATUS FT_GetBitMode(uint32_t _handle, uint8_t *_mode)
{
    *_mode = 0;
    return FT_OK;
}

/* Settings of the serial line that the stand-in has no use for. */
FT_STATUS FT_ResetDevice(uint32_t _handle) { return FT_OK; }
FT_STATUS FT_SetLatencyTimer(uint32_t _handle, uint8_t _timer) { return FT_OK; }
FT_STATUS FT_SetUSBParameters(uint32_t _handle, uint32_t _in, uint32_t _out) { return FT_OK; }
FT_STATUS FT_SetBaudRate(uint32_t _handle, uint32_t _baud) { return FT_OK; }
FT_STATUS FT_SetDataCharacteristics(uint32_t _handle, uint8_t _bits, uint8_t _stop, uint8_t _parity) { return FT_OK; }
FT_STATUS FT_SetChars(uint32_t _handle, uint8_t _ev, uint8_t _evEn, uint8_t _err, uint8_t _errEn) { return FT_OK; }
FT_STATUS FT_SetRts(uint32_t _handle) { return FT_OK; }
