/*
 * Device stand-in, not a vendor library. It plays the USB-CAN adapters (the Kvaser CANlib,
 * PEAK PCAN-Basic and ZLG ControlCAN functions that the downloader calls, with their Windows
 * types) and the CANopen drives behind them, so that the program runs and is tested without
 * hardware. It is built three times, into libcanlib32.so, libPCANBasic.so and
 * libControlCAN.so; each copy has one simulated bus.
 *
 * The drives come from drives.txt beside the library and are read again each time the bus
 * goes on. Each drive is a CANopen SDO server (requests on 0x600 + node, answers on
 * 0x580 + node) over this object map:
 *   0x1018:02      product code                     read only
 *   0x1F56:01..02  DSP and ARM application revision read and write (a written value is kept)
 *   0x1F56:03      ARM boot revision                read only
 *   0x1F50:01..02  DSP image and ARM block          write only (the bytes are counted)
 * Any other object is answered with an abort. A node that is not in the file never answers.
 * The answer to a request is queued at once, so an empty queue stays empty.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define MAX_DRIVES 127
#define QUEUE_SIZE 256

typedef struct
{
    int node;
    uint32_t product;
    uint32_t revision[3];     /* 0x1F56:01..03 */
    uint32_t imageBytes[2];   /* 0x1F50:01..02 */
    int segmented;            /* a segmented download is under way */
    uint16_t index;
    uint8_t subIndex;
    uint32_t size;
    uint32_t received;
    uint8_t toggle;
} Drive;

static Drive drives[MAX_DRIVES];
static int driveCount;
static struct { uint32_t id; uint8_t data[8]; } queue[QUEUE_SIZE];
static int queueHead, queueCount;
static int busOn;

/* Reads drives.txt from the folder of this library: "node product dsp arm boot" per line,
   node in decimal and the rest in hex; '#' starts a comment line. */
static void bus_start(void)
{
    Dl_info info;
    char path[4096];
    char line[256];
    FILE *file;
    Drive d;

    driveCount = 0;
    queueHead = queueCount = 0;
    busOn = 1;
    if (!dladdr((void *)bus_start, &info) || strlen(info.dli_fname) + 16 > sizeof(path))
    {
        return;
    }
    strcpy(path, info.dli_fname);
    strcpy(strrchr(path, '/') ? strrchr(path, '/') + 1 : path, "drives.txt");
    file = fopen(path, "r");
    if (file == NULL)
    {
        return;
    }
    while (fgets(line, sizeof(line), file) != NULL && driveCount < MAX_DRIVES)
    {
        memset(&d, 0, sizeof(d));
        if (line[0] != '#' && sscanf(line, "%d %x %x %x %x", &d.node, &d.product, &d.revision[0], &d.revision[1], &d.revision[2]) == 5)
        {
            drives[driveCount++] = d;
        }
    }
    fclose(file);
}

static void answer(Drive *d, uint8_t command, uint16_t index, uint8_t subIndex, uint32_t value)
{
    int slot;
    uint8_t *data;

    if (queueCount == QUEUE_SIZE)
    {
        return;
    }
    slot = (queueHead + queueCount++) % QUEUE_SIZE;
    queue[slot].id = 0x580 + d->node;
    data = queue[slot].data;
    data[0] = command;
    data[1] = (uint8_t)index;
    data[2] = (uint8_t)(index >> 8);
    data[3] = subIndex;
    data[4] = (uint8_t)value;
    data[5] = (uint8_t)(value >> 8);
    data[6] = (uint8_t)(value >> 16);
    data[7] = (uint8_t)(value >> 24);
}

static void abort_transfer(Drive *d, uint16_t index, uint8_t subIndex, uint32_t code)
{
    d->segmented = 0;
    answer(d, 0x80, index, subIndex, code);
}

static uint32_t *object(Drive *d, uint16_t index, uint8_t subIndex)
{
    if (index == 0x1018 && subIndex == 2)
    {
        return &d->product;
    }
    if (index == 0x1F56 && subIndex >= 1 && subIndex <= 3)
    {
        return &d->revision[subIndex - 1];
    }
    if (index == 0x1F50 && (subIndex == 1 || subIndex == 2))
    {
        return &d->imageBytes[subIndex - 1];
    }
    return NULL;
}

static void sdo_server(Drive *d, const uint8_t *f)
{
    uint16_t index = (uint16_t)(f[1] | f[2] << 8);
    uint8_t subIndex = f[3];
    uint32_t value = (uint32_t)f[4] | (uint32_t)f[5] << 8 | (uint32_t)f[6] << 16 | (uint32_t)f[7] << 24;
    uint32_t *slot = object(d, index, subIndex);
    int isImage = index == 0x1F50;
    int bytes = 4 - ((f[0] >> 2) & 3);

    switch (f[0] >> 5)
    {
    case 4: /* abort from the client */
        d->segmented = 0;
        break;
    case 0: /* download segment */
        if (!d->segmented || (f[0] & 0x10) != d->toggle)
        {
            abort_transfer(d, d->index, d->subIndex, d->segmented ? 0x05030000 : 0x05040001);
            break;
        }
        d->received += 7 - ((f[0] >> 1) & 7);
        if ((f[0] & 1) && d->received != d->size)
        {
            abort_transfer(d, d->index, d->subIndex, 0x06070010);
            break;
        }
        if (f[0] & 1)
        {
            d->segmented = 0;
            *object(d, d->index, d->subIndex) = d->received;
        }
        answer(d, 0x20 | d->toggle, 0, 0, 0);
        d->toggle ^= 0x10;
        break;
    case 1: /* initiate download */
        if (slot == NULL)
        {
            abort_transfer(d, index, subIndex, 0x06020000);
        }
        else if (!(isImage || (index == 0x1F56 && subIndex <= 2)))
        {
            abort_transfer(d, index, subIndex, 0x06010002);
        }
        else if (f[0] & 2)
        {
            *slot = isImage ? (uint32_t)bytes : (bytes == 4 ? value : value & ((1u << (8 * bytes)) - 1));
            answer(d, 0x60, index, subIndex, 0);
        }
        else if (!isImage)
        {
            abort_transfer(d, index, subIndex, 0x06070010);
        }
        else
        {
            d->segmented = 1;
            d->index = index;
            d->subIndex = subIndex;
            d->size = (f[0] & 1) ? value : 0;
            d->received = 0;
            d->toggle = 0;
            answer(d, 0x60, index, subIndex, 0);
        }
        break;
    case 2: /* initiate upload */
        if (slot == NULL)
        {
            abort_transfer(d, index, subIndex, 0x06020000);
        }
        else if (isImage)
        {
            abort_transfer(d, index, subIndex, 0x06010001);
        }
        else
        {
            answer(d, 0x43, index, subIndex, *slot);
        }
        break;
    default:
        abort_transfer(d, index, subIndex, 0x05040001);
        break;
    }
}

/* A frame from the adapter onto the bus: an SDO request reaches its drive, if there is one. */
static void bus_write(uint32_t id, const uint8_t *data)
{
    int i;

    for (i = 0; i < driveCount; i++)
    {
        if (id == 0x600u + drives[i].node)
        {
            sdo_server(&drives[i], data);
        }
    }
}

/* The next frame from the bus to the adapter; 0 when there is none. */
static int bus_read(uint32_t *id, uint8_t *data)
{
    if (!busOn || queueCount == 0)
    {
        return 0;
    }
    *id = queue[queueHead].id;
    memcpy(data, queue[queueHead].data, 8);
    queueHead = (queueHead + 1) % QUEUE_SIZE;
    queueCount--;
    return 1;
}

/* ---- Kvaser CANlib: one channel, number 0, on a 16 MHz clock. ---- */
#define canOK 0
#define canERR_PARAM (-1)
#define canERR_NOMSG (-2)
#define canERR_NOTFOUND (-3)

void canInitializeLibrary(void)
{
}

int canOpenChannel(int channel, int flags)
{
    (void)flags;
    return channel == 0 ? 0 : canERR_NOTFOUND;
}

int canSetBusParams(int handle, int freq, unsigned int tseg1, unsigned int tseg2, unsigned int sjw, unsigned int noSamp, unsigned int syncmode)
{
    (void)sjw; (void)noSamp; (void)syncmode;
    if (handle != 0 || freq <= 0 || 16000000 % ((long)freq * (1 + tseg1 + tseg2)) != 0)
    {
        return canERR_PARAM;
    }
    return canOK;
}

int canBusOn(int handle)
{
    if (handle != 0)
    {
        return canERR_PARAM;
    }
    bus_start();
    return canOK;
}

int canBusOff(int handle)
{
    busOn = 0;
    return handle == 0 ? canOK : canERR_PARAM;
}

int canClose(int handle)
{
    return handle == 0 ? canOK : canERR_PARAM;
}

int canWrite(int handle, int id, const void *msg, unsigned int dlc, unsigned int flag)
{
    (void)flag;
    if (handle != 0 || !busOn || dlc > 8)
    {
        return canERR_PARAM;
    }
    bus_write((uint32_t)id, msg);
    return canOK;
}

int canReadWait(int handle, int *id, void *msg, unsigned int *dlc, unsigned int *flag, unsigned int *time, unsigned int timeout)
{
    uint32_t frameId;

    (void)timeout;
    if (handle != 0 || !bus_read(&frameId, msg))
    {
        return canERR_NOMSG;
    }
    *id = (int)frameId;
    *dlc = 8;
    *flag = 0x0002;
    *time = 0;
    return canOK;
}

/* ---- PEAK PCAN-Basic: one PCAN-USB adapter, channel PCAN_USBBUS1 (0x51). ---- */
#define PCAN_ERROR_OK 0x00000
#define PCAN_ERROR_QRCVEMPTY 0x00020
#define PCAN_ERROR_ILLHW 0x01400
#define PCAN_ERROR_INITIALIZE 0x4000000
#define PCAN_ERROR_ILLPARAMVAL 0x8000000

typedef struct
{
    uint32_t ID;
    uint8_t MSGTYPE;
    uint8_t LEN;
    uint8_t DATA[8];
} TPCANMsg;

static const uint16_t pcanBitRates[] = { 0x0014, 0x0016, 0x001C, 0x011C, 0x031C, 0x472F, 0x532F, 0x672F };

uint32_t CAN_Initialize(uint16_t channel, uint16_t btr0btr1, uint8_t hwType, uint32_t ioPort, uint16_t interrupt)
{
    size_t i;

    (void)hwType; (void)ioPort; (void)interrupt;
    if (channel != 0x51)
    {
        return PCAN_ERROR_ILLHW;
    }
    for (i = 0; i < sizeof(pcanBitRates) / sizeof(pcanBitRates[0]); i++)
    {
        if (pcanBitRates[i] == btr0btr1)
        {
            bus_start();
            return PCAN_ERROR_OK;
        }
    }
    return PCAN_ERROR_ILLPARAMVAL;
}

uint32_t CAN_Uninitialize(uint16_t channel)
{
    if (channel != 0x51 || !busOn)
    {
        return PCAN_ERROR_INITIALIZE;
    }
    busOn = 0;
    return PCAN_ERROR_OK;
}

uint32_t CAN_Write(uint16_t channel, TPCANMsg *message)
{
    if (channel != 0x51 || !busOn)
    {
        return PCAN_ERROR_INITIALIZE;
    }
    bus_write(message->ID, message->DATA);
    return PCAN_ERROR_OK;
}

uint32_t CAN_Read(uint16_t channel, TPCANMsg *message, void *timestamp)
{
    (void)timestamp;
    if (channel != 0x51 || !busOn)
    {
        return PCAN_ERROR_INITIALIZE;
    }
    if (!bus_read(&message->ID, message->DATA))
    {
        return PCAN_ERROR_QRCVEMPTY;
    }
    message->MSGTYPE = 0;
    message->LEN = 8;
    return PCAN_ERROR_OK;
}

/* ---- ZLG ControlCAN: one USBCAN2 (device type 4), device index 0, CAN channel 0. ---- */
typedef struct
{
    uint32_t AccCode;
    uint32_t AccMask;
    uint32_t Reserved;
    uint8_t Filter;
    uint8_t Timing0;
    uint8_t Timing1;
    uint8_t Mode;
} VCI_INIT_CONFIG;

typedef struct
{
    uint32_t ID;
    uint32_t TimeStamp;
    uint8_t TimeFlag;
    uint8_t SendType;
    uint8_t RemoteFlag;
    uint8_t ExternFlag;
    uint8_t DataLen;
    uint8_t Data[8];
    uint8_t Reserved[3];
} VCI_CAN_OBJ;

static const uint16_t zlgBitRates[] = { 0x0014, 0x0016, 0x001C, 0x011C, 0x031C, 0x091C, 0x181C, 0x311C };
static int zlgOpen, zlgTimingValid;

static int zlg_device(uint32_t deviceType, uint32_t deviceIndex, uint32_t canIndex)
{
    return deviceType == 4 && deviceIndex == 0 && canIndex == 0;
}

uint32_t VCI_OpenDevice(uint32_t deviceType, uint32_t deviceIndex, uint32_t reserved)
{
    (void)reserved;
    zlgOpen = zlg_device(deviceType, deviceIndex, 0);
    return (uint32_t)zlgOpen;
}

uint32_t VCI_CloseDevice(uint32_t deviceType, uint32_t deviceIndex)
{
    if (!zlgOpen || !zlg_device(deviceType, deviceIndex, 0))
    {
        return 0;
    }
    zlgOpen = busOn = 0;
    return 1;
}

uint32_t VCI_InitCAN(uint32_t deviceType, uint32_t deviceIndex, uint32_t canIndex, VCI_INIT_CONFIG *config)
{
    size_t i;

    zlgTimingValid = 0;
    for (i = 0; i < sizeof(zlgBitRates) / sizeof(zlgBitRates[0]); i++)
    {
        zlgTimingValid |= zlgBitRates[i] == (config->Timing0 << 8 | config->Timing1);
    }
    return (uint32_t)(zlgOpen && zlgTimingValid && zlg_device(deviceType, deviceIndex, canIndex));
}

uint32_t VCI_StartCAN(uint32_t deviceType, uint32_t deviceIndex, uint32_t canIndex)
{
    if (!zlgOpen || !zlgTimingValid || !zlg_device(deviceType, deviceIndex, canIndex))
    {
        return 0;
    }
    bus_start();
    return 1;
}

uint32_t VCI_Transmit(uint32_t deviceType, uint32_t deviceIndex, uint32_t canIndex, VCI_CAN_OBJ *send, uint32_t length)
{
    uint32_t i;

    if (!busOn || !zlg_device(deviceType, deviceIndex, canIndex))
    {
        return 0;
    }
    for (i = 0; i < length; i++)
    {
        bus_write(send[i].ID, send[i].Data);
    }
    return length;
}

uint32_t VCI_Receive(uint32_t deviceType, uint32_t deviceIndex, uint32_t canIndex, VCI_CAN_OBJ *receive, uint32_t length, int waitTime)
{
    uint32_t count = 0;

    (void)waitTime;
    while (zlg_device(deviceType, deviceIndex, canIndex) && count < length && bus_read(&receive[count].ID, receive[count].Data))
    {
        receive[count].DataLen = 8;
        count++;
    }
    return count;
}
