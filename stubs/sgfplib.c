/*
 * Stand-in for the scanner library "sgfplib" (a device with its own template algorithms), written
 * from the DllImport declarations that SGFingerPrintManager's public methods call. It has one
 * device, whose sensor holds the PGM file named by the environment variable SGFPLIB_FINGER.
 * A template is "SG", its format (1 ANSI378, 2 SG400, 3 ISO19794) and its number of samples, then
 * each sample: the finger info and the image's ridge field (finger.h). A score runs from 0 to 100.
 */
#include <string.h>
#include <unistd.h>
#include "finger.h"

/* The values of SGFPMError, SGFPMDeviceName and SGFPMTemplateFormat that are used here. */
enum { ERROR_NONE = 0, ERROR_CREATION_FAILED = 1, ERROR_INVALID_PARAM = 3, ERROR_INITIALIZE_FAILED = 52,
       ERROR_TIME_OUT = 54, ERROR_DEVICE_NOT_FOUND = 55, ERROR_WRONG_IMAGE = 57, ERROR_INVALID_TEMPLATE_TYPE = 102,
       ERROR_INVALID_TEMPLATE1 = 103, ERROR_INVALID_TEMPLATE2 = 104, ERROR_EXTRACT_FAIL = 105 };
enum { DEV_FDU05 = 0x06, DEV_AUTO = 0xFF };
enum { ANSI378 = 0x0100, SG400 = 0x0200, ISO19794 = 0x0300 };

#define DEVICE_ID 0
#define USB_AUTO_DETECT 0x255
#define SERIAL "SGFPLIB-STANDIN"
#define TEMPLATE_HEADER 4
#define SAMPLE_SIZE (sizeof(FingerInfo) + FIELD_SIZE)

typedef struct { int DevName; int DevID; short DevType; char DevSN[16]; } DeviceList;
typedef struct
{
    int DeviceID;
    unsigned char DeviceSN[16];
    int ComPort, ComSpeed, ImageWidth, ImageHeight, Contrast, Brightness, Gain, ImageDPI, FWVersion;
} DeviceInfo;
typedef struct { short FingerNumber, ViewNumber, ImpressionType, ImageQuality; } FingerInfo;
typedef struct { int TotalSamples; FingerInfo SampleInfo[255]; } AnsiTemplateInfo;

typedef struct
{
    int device, width, height, dpi, open, format;
    int led, brightness, configureWindow, irLed, touchOn, autoOn, autoOnWindow;
} Manager;

/* Image width, height and dpi of each device name. */
static const int deviceImages[][4] = { { 0x01, 260, 300, 500 }, { 0x03, 260, 300, 500 }, { 0x04, 260, 300, 500 },
                                       { 0x05, 258, 336, 500 }, { DEV_FDU05, 300, 400, 500 } };

static int Quality(const unsigned char *image, int width, int height)
{
    unsigned char field[FIELD_SIZE];
    int quality = RidgeField(image, width, height, field) * 100 / 64;
    return quality > 100 ? 100 : quality;
}

static int IsTemplate(const unsigned char *template)
{
    return template != NULL && template[0] == 'S' && template[1] == 'G' && template[3] > 0;
}

static const unsigned char *Sample(const unsigned char *template, int sample)
{
    return template + TEMPLATE_HEADER + sample * SAMPLE_SIZE;
}

/* Scores two samples; a format of 0 takes a template of any format. */
static int Score(const unsigned char *template1, int format1, int sample1,
                 const unsigned char *template2, int format2, int sample2, int *score)
{
    double similarity;

    if (!IsTemplate(template1))
        return ERROR_INVALID_TEMPLATE1;
    if (!IsTemplate(template2))
        return ERROR_INVALID_TEMPLATE2;
    if ((format1 != 0 && template1[2] << 8 != format1) || (format2 != 0 && template2[2] << 8 != format2))
        return ERROR_INVALID_TEMPLATE_TYPE;
    if (sample1 < 0 || sample1 >= template1[3] || sample2 < 0 || sample2 >= template2[3])
        return ERROR_INVALID_PARAM;
    similarity = RidgeSimilarity(Sample(template1, sample1) + sizeof(FingerInfo), Sample(template2, sample2) + sizeof(FingerInfo));
    *score = similarity > 0 ? (int)(similarity * 100 + 0.5) : 0;
    return ERROR_NONE;
}

/* Two samples match when their score reaches ten times the security level. */
static int Match(const unsigned char *template1, int format1, int sample1,
                 const unsigned char *template2, int format2, int sample2, int level, int *matched)
{
    int score = 0, result = Score(template1, format1, sample1, template2, format2, sample2, &score);
    *matched = result == ERROR_NONE && score >= level * 10;
    return result;
}

/* Joins the samples of two templates of a format into out, when out is given, and gives its size. */
static int Merge(const unsigned char *template1, const unsigned char *template2, int format, unsigned char *out, int *size)
{
    if (!IsTemplate(template1))
        return ERROR_INVALID_TEMPLATE1;
    if (!IsTemplate(template2))
        return ERROR_INVALID_TEMPLATE2;
    if (template1[2] << 8 != format || template2[2] << 8 != format)
        return ERROR_INVALID_TEMPLATE_TYPE;
    if (template1[3] + template2[3] > 255)
        return ERROR_INVALID_PARAM;
    if (size != NULL)
        *size = TEMPLATE_HEADER + (template1[3] + template2[3]) * SAMPLE_SIZE;
    if (out != NULL)
    {
        memcpy(out, template1, TEMPLATE_HEADER + template1[3] * SAMPLE_SIZE);
        memcpy(out + TEMPLATE_HEADER + template1[3] * SAMPLE_SIZE, Sample(template2, 0), template2[3] * SAMPLE_SIZE);
        out[3] = template1[3] + template2[3];
    }
    return ERROR_NONE;
}

/* Copies the finger on the sensor into image and gives its quality. */
static int Capture(Manager *manager, unsigned char *image, int *quality)
{
    int width, height;
    unsigned char *finger;

    if (!manager->open)
        return ERROR_DEVICE_NOT_FOUND;
    finger = LoadFinger("SGFPLIB_FINGER", &width, &height);
    if (finger == NULL)
        return ERROR_TIME_OUT;
    if (width != manager->width || height != manager->height)
    {
        free(finger);
        return ERROR_WRONG_IMAGE;
    }
    memcpy(image, finger, (size_t)width * height);
    *quality = Quality(image, width, height);
    free(finger);
    return ERROR_NONE;
}

/* A control takes its value on an open device. */
static int Set(Manager *manager, int *setting, int value)
{
    if (manager == NULL)
        return ERROR_CREATION_FAILED;
    if (!manager->open)
        return ERROR_DEVICE_NOT_FOUND;
    *setting = value;
    return ERROR_NONE;
}

int SGFPM_Create(Manager **handle)
{
    *handle = calloc(1, sizeof(Manager));
    if (*handle == NULL)
        return ERROR_CREATION_FAILED;
    (*handle)->format = SG400;
    return ERROR_NONE;
}

int SGFPM_Terminate(Manager *manager)
{
    free(manager);
    return ERROR_NONE;
}

int SGFPM_Init(Manager *manager, int deviceName)
{
    size_t i;

    for (i = 0; i < sizeof(deviceImages) / sizeof(deviceImages[0]); i++)
    {
        if (deviceImages[i][0] == (deviceName == DEV_AUTO ? DEV_FDU05 : deviceName))
        {
            manager->device = deviceImages[i][0];
            manager->width = deviceImages[i][1];
            manager->height = deviceImages[i][2];
            manager->dpi = deviceImages[i][3];
            return ERROR_NONE;
        }
    }
    return ERROR_INVALID_PARAM;
}

int SGFPM_InitEx(Manager *manager, int width, int height, int dpi)
{
    if (width <= 0 || height <= 0 || dpi <= 0)
        return ERROR_INVALID_PARAM;
    manager->device = 0;
    manager->width = width;
    manager->height = height;
    manager->dpi = dpi;
    return ERROR_NONE;
}

int SGFPM_EnumerateDevice(Manager *manager, int *count, DeviceList *list)
{
    memset(list, 0, sizeof(DeviceList));
    list->DevName = DEV_FDU05;
    list->DevID = DEVICE_ID;
    list->DevType = 1;
    strcpy(list->DevSN, SERIAL);
    *count = 1;
    return ERROR_NONE;
}

int SGFPM_OpenDevice(Manager *manager, int deviceId)
{
    if (manager->device == 0)
        return ERROR_INITIALIZE_FAILED;
    if (deviceId != DEVICE_ID && deviceId != USB_AUTO_DETECT)
        return ERROR_DEVICE_NOT_FOUND;
    manager->open = 1;
    return ERROR_NONE;
}

int SGFPM_CloseDevice(Manager *manager)
{
    manager->open = 0;
    return ERROR_NONE;
}

int SGFPM_GetDeviceInfo(Manager *manager, DeviceInfo *info)
{
    if (!manager->open)
        return ERROR_DEVICE_NOT_FOUND;
    memset(info, 0, sizeof(DeviceInfo));
    info->DeviceID = DEVICE_ID;
    memcpy(info->DeviceSN, SERIAL, strlen(SERIAL));
    info->ComPort = USB_AUTO_DETECT;
    info->ImageWidth = manager->width;
    info->ImageHeight = manager->height;
    info->Contrast = 50;
    info->Brightness = manager->brightness;
    info->Gain = 1;
    info->ImageDPI = manager->dpi;
    info->FWVersion = 0x0100;
    return ERROR_NONE;
}

int SGFPM_SetLedOn(Manager *manager, int on)
{
    return Set(manager, &manager->led, on);
}

int SGFPM_SetBrightness(Manager *manager, int brightness)
{
    return Set(manager, &manager->brightness, brightness);
}

int SGFPM_Configure(Manager *manager, int window)
{
    return Set(manager, &manager->configureWindow, window);
}

int SGFPM_SetAutoOnIRLedTouchOn(Manager *manager, int irLed, int touchOn)
{
    int result = Set(manager, &manager->irLed, irLed);
    return result != ERROR_NONE ? result : Set(manager, &manager->touchOn, touchOn);
}

int SGFPM_EnableAutoOnEvent(Manager *manager, int enable, int window, void *reserved)
{
    int result = Set(manager, &manager->autoOn, enable);
    return result != ERROR_NONE ? result : Set(manager, &manager->autoOnWindow, window);
}

int SGFPM_GetImage(Manager *manager, unsigned char *image)
{
    int quality;
    return Capture(manager, image, &quality);
}

/* Tries every 50 ms until the finger's quality reaches the wanted one or the timeout has passed. */
int SGFPM_GetImageEx(Manager *manager, unsigned char *image, int timeout, int window, int wantedQuality)
{
    int waited, quality = 0, result;

    for (waited = 0; ; waited += 50)
    {
        result = Capture(manager, image, &quality);
        if ((result == ERROR_NONE && quality >= wantedQuality) || result == ERROR_DEVICE_NOT_FOUND || result == ERROR_WRONG_IMAGE)
            return result;
        if (waited >= timeout)
            return ERROR_TIME_OUT;
        usleep(50000);
    }
}

int SGFPM_GetImageQuality(Manager *manager, int width, int height, const unsigned char *image, int *quality)
{
    if (image == NULL || width <= 0 || height <= 0)
        return ERROR_INVALID_PARAM;
    *quality = Quality(image, width, height);
    return ERROR_NONE;
}

int SGFPM_SetTemplateFormat(Manager *manager, int format)
{
    if (format != ANSI378 && format != SG400 && format != ISO19794)
        return ERROR_INVALID_TEMPLATE_TYPE;
    manager->format = format;
    return ERROR_NONE;
}

int SGFPM_GetMaxTemplateSize(Manager *manager, int *size)
{
    *size = TEMPLATE_HEADER + SAMPLE_SIZE;
    return ERROR_NONE;
}

int SGFPM_GetTemplateSize(Manager *manager, const unsigned char *template, int *size)
{
    if (!IsTemplate(template))
        return ERROR_INVALID_TEMPLATE1;
    *size = TEMPLATE_HEADER + template[3] * SAMPLE_SIZE;
    return ERROR_NONE;
}

/* One sample of the current format from an image of the size that Init or InitEx set. */
int SGFPM_CreateTemplate(Manager *manager, const FingerInfo *finger, const unsigned char *image, unsigned char *template)
{
    if (manager->width == 0)
        return ERROR_INITIALIZE_FAILED;
    if (finger == NULL || image == NULL || template == NULL)
        return ERROR_INVALID_PARAM;
    if (RidgeField(image, manager->width, manager->height, template + TEMPLATE_HEADER + sizeof(FingerInfo)) < MIN_RIDGE)
        return ERROR_EXTRACT_FAIL;
    template[0] = 'S';
    template[1] = 'G';
    template[2] = manager->format >> 8;
    template[3] = 1;
    memcpy(template + TEMPLATE_HEADER, finger, sizeof(FingerInfo));
    return ERROR_NONE;
}

int SGFPM_GetAnsiTemplateInfo(Manager *manager, const unsigned char *template, AnsiTemplateInfo *info)
{
    int i;

    if (!IsTemplate(template))
        return ERROR_INVALID_TEMPLATE1;
    if (template[2] << 8 != ANSI378)
        return ERROR_INVALID_TEMPLATE_TYPE;
    info->TotalSamples = template[3];
    for (i = 0; i < template[3]; i++)
        memcpy(&info->SampleInfo[i], Sample(template, i), sizeof(FingerInfo));
    return ERROR_NONE;
}

int SGFPM_MatchTemplate(Manager *manager, const unsigned char *template1, const unsigned char *template2, int level, int *matched)
{
    return Match(template1, 0, 0, template2, 0, 0, level, matched);
}

int SGFPM_GetMatchingScore(Manager *manager, const unsigned char *template1, const unsigned char *template2, int *score)
{
    return Score(template1, 0, 0, template2, 0, 0, score);
}

int SGFPM_MatchTemplateEx(Manager *manager, const unsigned char *template1, int format1, int sample1,
                          const unsigned char *template2, int format2, int sample2, int level, int *matched)
{
    return Match(template1, format1, sample1, template2, format2, sample2, level, matched);
}

int SGFPM_GetMatchingScoreEx(Manager *manager, const unsigned char *template1, int format1, int sample1,
                             const unsigned char *template2, int format2, int sample2, int *score)
{
    return Score(template1, format1, sample1, template2, format2, sample2, score);
}

int SGFPM_MatchAnsiTemplate(Manager *manager, const unsigned char *template1, int sample1,
                            const unsigned char *template2, int sample2, int level, int *matched)
{
    return Match(template1, ANSI378, sample1, template2, ANSI378, sample2, level, matched);
}

int SGFPM_GetAnsiMatchingScore(Manager *manager, const unsigned char *template1, int sample1,
                               const unsigned char *template2, int sample2, int *score)
{
    return Score(template1, ANSI378, sample1, template2, ANSI378, sample2, score);
}

int SGFPM_MatchIsoTemplate(Manager *manager, const unsigned char *template1, int sample1,
                           const unsigned char *template2, int sample2, int level, int *matched)
{
    return Match(template1, ISO19794, sample1, template2, ISO19794, sample2, level, matched);
}

int SGFPM_GetIsoMatchingScore(Manager *manager, const unsigned char *template1, int sample1,
                              const unsigned char *template2, int sample2, int *score)
{
    return Score(template1, ISO19794, sample1, template2, ISO19794, sample2, score);
}

int SGFPM_GetTemplateSizeAfterMerge(Manager *manager, const unsigned char *template1, const unsigned char *template2, int *size)
{
    return Merge(template1, template2, ANSI378, NULL, size);
}

int SGFPM_MergeAnsiTemplate(Manager *manager, const unsigned char *template1, const unsigned char *template2, unsigned char *out)
{
    return Merge(template1, template2, ANSI378, out, NULL);
}

int SGFPM_MergeIsoTemplate(Manager *manager, const unsigned char *template1, const unsigned char *template2, unsigned char *out)
{
    return Merge(template1, template2, ISO19794, out, NULL);
}

int SGFPM_GetMinexVersion(Manager *manager, int *extractor, int *matcher)
{
    *extractor = 0x0100;
    *matcher = 0x0100;
    return ERROR_NONE;
}
