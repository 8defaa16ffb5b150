/*
 * Shared by the native stand-ins in stubs/ (see the README): the finger on a stand-in sensor, read
 * from a PGM file, and the plain ridge features that the stand-in algorithms compute from an 8-bit
 * grey image in place of the real minutiae.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>

/* The image is split into GRID x GRID cells; a field holds CELLS angles, then CELLS strengths. */
#define GRID 16
#define CELLS (GRID * GRID)
#define FIELD_SIZE (2 * CELLS)
/* A cell whose strength stays below this holds no ridges. */
#define MIN_RIDGE 8

/* Reads the P5 PGM file that the environment variable names: its pixels top row first, or NULL. */
static unsigned char *LoadFinger(const char *variable, int *width, int *height)
{
    const char *path = getenv(variable);
    FILE *file = path ? fopen(path, "rb") : NULL;
    unsigned char *pixels = NULL;
    int maxValue;
    size_t size;

    if (file == NULL)
        return NULL;
    if (fscanf(file, "P5 %d %d %d", width, height, &maxValue) == 3 && maxValue == 255
        && *width > 0 && *height > 0 && fgetc(file) != EOF)
    {
        size = (size_t)*width * *height;
        pixels = malloc(size);
        if (pixels != NULL && fread(pixels, 1, size, file) != size)
        {
            free(pixels);
            pixels = NULL;
        }
    }
    fclose(file);
    return pixels;
}

/*
 * Fills the ridge field of an image: for each cell the ridge orientation (half a turn in 256 steps)
 * and the strength (root of the mean coherent gradient energy, 0 to 255). Returns the mean strength,
 * which is 0 for a blank image.
 */
static int RidgeField(const unsigned char *image, int width, int height, unsigned char *field)
{
    int cell, x, y, n, total = 0;
    double sxx, sxy, gx, gy, energy;

    for (cell = 0; cell < CELLS; cell++)
    {
        sxx = sxy = 0;
        n = 0;
        for (y = cell / GRID * height / GRID; y < (cell / GRID + 1) * height / GRID && y + 1 < height; y++)
        {
            for (x = cell % GRID * width / GRID; x < (cell % GRID + 1) * width / GRID && x + 1 < width; x++)
            {
                gx = image[(size_t)y * width + x + 1] - image[(size_t)y * width + x];
                gy = image[(size_t)(y + 1) * width + x] - image[(size_t)y * width + x];
                sxx += gx * gx - gy * gy;
                sxy += 2 * gx * gy;
                n++;
            }
        }
        energy = n > 0 ? sqrt(sqrt(sxx * sxx + sxy * sxy) / n) : 0;
        field[cell] = (unsigned char)((int)floor(atan2(sxy, sxx) / (2 * M_PI) * 256) & 255);
        field[CELLS + cell] = energy > 255 ? 255 : (unsigned char)energy;
        total += field[CELLS + cell];
    }
    return total / CELLS;
}

/*
 * How well two ridge fields agree, from -1 to 1: cos(2 * angle difference) summed over the cells
 * where both hold ridges, divided by the cells where either does.
 */
static double RidgeSimilarity(const unsigned char *field1, const unsigned char *field2)
{
    int cell, cells = 0;
    double sum = 0;

    for (cell = 0; cell < CELLS; cell++)
    {
        if (field1[CELLS + cell] >= MIN_RIDGE || field2[CELLS + cell] >= MIN_RIDGE)
            cells++;
        if (field1[CELLS + cell] >= MIN_RIDGE && field2[CELLS + cell] >= MIN_RIDGE)
            sum += cos((field1[cell] - field2[cell]) * 2 * M_PI / 256);
    }
    return cells > 0 ? sum / cells : 0;
}
