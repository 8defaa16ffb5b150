/*
 * Stand-in for the native library "BioSDK710" (NFIQ, ISO template extraction and matching),
 * written from TorraNor's calls through BioSdk710Wrapper. Its template is "FMR" and the image's
 * ridge field (finger.h); its score is 20000 for two equal fields and 0 for unrelated ones.
 */
#include <string.h>
#include "finger.h"

/* The values of ENUM_BSP_ERROR_CODES. */
enum { BSP_OK = 0, BSP_ERR_HANDLE = -1, BSP_ERR_PARAM = -4, BSP_ERR_EXTRACT = -7, BSP_ERR_MATCH = -8 };

#define TEMPLATE_HEADER 4
#define TEMPLATE_SIZE (TEMPLATE_HEADER + FIELD_SIZE)

static int extractReady, matchReady;

static int Fail(int code, const char *text, char *errorText)
{
    if (errorText != NULL)
        strcpy(errorText, text);
    return code;
}

static int IsTemplate(const unsigned char *data, unsigned int size)
{
    return size == TEMPLATE_SIZE && memcmp(data, "FMR", TEMPLATE_HEADER) == 0;
}

/* NFIQ 1 (best) to 5 (worst) from the image's mean ridge strength. */
int ComputeNFIQ(int *nfiq, float *confidence, const unsigned char *image, int width, int height, int bitsPerPixel, int dpi)
{
    unsigned char field[FIELD_SIZE];
    int strength;

    if (nfiq == NULL || confidence == NULL || image == NULL || width <= 0 || height <= 0 || bitsPerPixel != 8)
        return BSP_ERR_PARAM;
    strength = RidgeField(image, width, height, field);
    *nfiq = strength >= 64 ? 1 : strength >= 48 ? 2 : strength >= 32 ? 3 : strength >= MIN_RIDGE ? 4 : 5;
    *confidence = strength >= 64 ? 1.0f : strength / 64.0f;
    return BSP_OK;
}

int InitExtract(const char *password, const char *license, int context, char *errorText)
{
    extractReady = 1;
    return BSP_OK;
}

int InitMatch(const char *password, const char *license, int *context, char *errorText)
{
    *context = 1;
    matchReady = 1;
    return BSP_OK;
}

int MaxTemplateSize(int *templateSize, char *errorText)
{
    *templateSize = TEMPLATE_SIZE;
    return BSP_OK;
}

int ExtractTemplate(const unsigned char *image, int height, int width, int resolutionX, int resolutionY, int fingerPosition,
                    unsigned char *template, int *templateSize, char *errorText)
{
    if (!extractReady)
        return Fail(BSP_ERR_HANDLE, "Extraction is not initialised", errorText);
    if (image == NULL || template == NULL || templateSize == NULL || width <= 0 || height <= 0)
        return Fail(BSP_ERR_PARAM, "Invalid image or template buffer", errorText);
    if (RidgeField(image, width, height, template + TEMPLATE_HEADER) < MIN_RIDGE)
        return Fail(BSP_ERR_EXTRACT, "No ridges in the image", errorText);
    memcpy(template, "FMR", TEMPLATE_HEADER);
    *templateSize = TEMPLATE_SIZE;
    return BSP_OK;
}

int MatchTemplate(const unsigned char *reference, const unsigned char *claimed, unsigned int referenceSize, unsigned int claimedSize,
                  double *score, char *errorText)
{
    double similarity;

    if (!matchReady)
        return Fail(BSP_ERR_HANDLE, "Matching is not initialised", errorText);
    if (reference == NULL || claimed == NULL || score == NULL)
        return Fail(BSP_ERR_PARAM, "Invalid template", errorText);
    if (!IsTemplate(reference, referenceSize) || !IsTemplate(claimed, claimedSize))
        return Fail(BSP_ERR_MATCH, "Malformed template", errorText);
    similarity = RidgeSimilarity(reference + TEMPLATE_HEADER, claimed + TEMPLATE_HEADER);
    *score = similarity > 0 ? 20000 * similarity : 0;
    return BSP_OK;
}
