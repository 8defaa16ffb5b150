/*
 * Stand-in for the CSD200 scanner's native library "CSD200" (a device), written from TorraNor's
 * calls through CSD200Wrapper. One scanner, always attached. The finger on the sensor is the PGM
 * file named by the environment variable CSD200_FINGER; when no such file is there, a capture waits
 * for a finger until it is aborted.
 */
#include <pthread.h>
#include <string.h>
#include <unistd.h>
#include "finger.h"

enum { CG4_STATUS_OK = 0, CG4_ERROR_PARAM = -1, CG4_ERROR_NOT_INITIALIZED = -2, CG4_ERROR_THREAD = -3 };
enum { CG4_SCANNER_CSD200 = 1 };

typedef struct { int bCSD200; } CG4ScannerExist;
typedef struct { int bIsInitialized; } CG4RunningInfo;
typedef struct { char szSerial[32]; } CG4PropertyInfo;
typedef struct { int Width; int Height; unsigned char *Buffer; } ImageData;

typedef void (*CG4_CallbackDeviceIsConnected)(void *context, int isExist);
typedef void (*CG4_CallbackPreviewImage)(void *context, ImageData image);
typedef void (*CG4_CallbackResultImage)(void *context, int imageStatus, ImageData image, int imageType, int detectedObjects);

static int initialized, ledValue, beeps, imageType, resolution;
static CG4_CallbackDeviceIsConnected connectedCallback;
static CG4_CallbackPreviewImage previewCallback;
static CG4_CallbackResultImage resultCallback;
static void *connectedContext, *previewContext, *resultContext;
static pthread_mutex_t captureLock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t captureThread;
static int capturing;
static volatile int stopCapture;

/* One capture: a finger found is delivered, rows bottom-up, as a preview and then the result. */
static void *Capture(void *unused)
{
    int width, height, row, waited;
    unsigned char *finger = LoadFinger("CSD200_FINGER", &width, &height);
    ImageData image;

    /* The finger rests 100 ms on the sensor; with none, this waits until the capture is stopped. */
    for (waited = 0; !stopCapture && (finger == NULL || waited < 10); waited++)
        usleep(10000);
    if (finger != NULL && !stopCapture)
    {
        image.Width = width;
        image.Height = height;
        image.Buffer = malloc((size_t)width * height);
        for (row = 0; row < height; row++)
            memcpy(image.Buffer + (size_t)row * width, finger + (size_t)(height - 1 - row) * width, width);
        if (previewCallback != NULL)
            previewCallback(previewContext, image);
        if (!stopCapture)
            resultCallback(resultContext, 0, image, imageType, 1);
        free(image.Buffer);
    }
    free(finger);
    return unused;
}

/* Abort may come from several threads at once; the capture is joined once. */
static void StopCapture(void)
{
    pthread_mutex_lock(&captureLock);
    if (capturing)
    {
        stopCapture = 1;
        pthread_join(captureThread, NULL);
        capturing = 0;
    }
    pthread_mutex_unlock(&captureLock);
}

int CG4_Main_GetConnectedScanner(CG4ScannerExist *scanners)
{
    scanners->bCSD200 = 1;
    return CG4_STATUS_OK;
}

int CG4_Main_Initialize(int scannerType)
{
    if (scannerType != CG4_SCANNER_CSD200)
        return CG4_ERROR_PARAM;
    initialized = 1;
    return CG4_STATUS_OK;
}

int CG4_Main_DeInitialize(void)
{
    StopCapture();
    initialized = 0;
    return CG4_STATUS_OK;
}

int CG4_Main_GetRunningInfo(CG4RunningInfo *info)
{
    info->bIsInitialized = initialized;
    return CG4_STATUS_OK;
}

int CG4_Main_GetDeviceInfo(CG4PropertyInfo *info)
{
    memset(info->szSerial, 0, sizeof(info->szSerial));
    strcpy(info->szSerial, "CSD200-STANDIN-0001");
    return CG4_STATUS_OK;
}

int CG4_Controls_SetLEDs(int led, int value)
{
    ledValue = value;
    return led == 0 ? CG4_STATUS_OK : CG4_ERROR_PARAM;
}

int CG4_Controls_Beeper(int count)
{
    beeps = count;
    return CG4_STATUS_OK;
}

/* The scanner is attached, so the new callback hears so at once. */
int CG4_Capture_RegisterCallbackDeviceIsConnected(CG4_CallbackDeviceIsConnected callback, void *context)
{
    connectedCallback = callback;
    connectedContext = context;
    if (callback != NULL)
        callback(context, 1);
    return CG4_STATUS_OK;
}

int CG4_Capture_RegisterCallbackPreviewImage(CG4_CallbackPreviewImage callback, void *context)
{
    previewCallback = callback;
    previewContext = context;
    return CG4_STATUS_OK;
}

int CG4_Capture_RegisterCallbackResultImage(CG4_CallbackResultImage callback, void *context)
{
    resultCallback = callback;
    resultContext = context;
    return CG4_STATUS_OK;
}

int CG4_Capture_Calibration(void)
{
    return initialized ? CG4_STATUS_OK : CG4_ERROR_NOT_INITIALIZED;
}

int CG4_Capture_SetMode(int type, int imageResolution, int preview, int withTemplate,
                        void **templateBuffer, void **templateSize, void **nfiq, void **isoTemplateSize)
{
    if (!initialized)
        return CG4_ERROR_NOT_INITIALIZED;
    imageType = type;
    resolution = imageResolution;
    return CG4_STATUS_OK;
}

int CG4_Capture_Start(int frames, int autoCapture)
{
    if (!initialized || resultCallback == NULL)
        return CG4_ERROR_NOT_INITIALIZED;
    StopCapture();
    pthread_mutex_lock(&captureLock);
    stopCapture = 0;
    capturing = pthread_create(&captureThread, NULL, Capture, NULL) == 0;
    pthread_mutex_unlock(&captureLock);
    return capturing ? CG4_STATUS_OK : CG4_ERROR_THREAD;
}

int CG4_Capture_Abort(void)
{
    StopCapture();
    return CG4_STATUS_OK;
}
