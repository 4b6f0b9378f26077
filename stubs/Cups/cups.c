/* Stand-in for the printer: the CUPS client library (libcups.so.2) as Mono's System.Drawing printing
 * calls it, with one printer, "LandaTor file printer" (the default, A4, 300 dpi), that delivers each
 * job (the PostScript System.Drawing writes) as a file job-N.ps in the folder named by the
 * environment variable LANDATOR_PRINT_SPOOL (else the temp folder). There is no print server here,
 * and Mono's printing finds no printer without one. Mono looks the library up by its soname: run the
 * viewer with this folder on LD_LIBRARY_PATH, or load this file before printing (the tests do). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { char *name, *value; } cups_option_t;
typedef struct { char *name, *instance; int is_default; int num_options; cups_option_t *options; } cups_dest_t;

/* The start of CUPS' ppd_size_t and ppd_file_t, as System.Drawing reads them. */
typedef struct { int marked; char name[42]; float width, length, left, bottom, right, top; } ppd_size_t;
typedef struct {
    int language_level, color_device, variable_sizes, accurate_screens, contone_only, landscape,
        model_number, manual_copies, throughput, colorspace;
    char **patches;
    int num_emulations;
    void *emulations;
    char *jcl_begin, *jcl_ps, *jcl_end, *lang_encoding, *lang_version, *modelname, *ttrasterizer,
        *manufacturer, *product, *nickname, *shortnickname;
    int num_groups;
    void *groups;
    int num_sizes;
    ppd_size_t *sizes;
} ppd_file_t;

static char printer_name[] = "LandaTor file printer";
static ppd_size_t a4 = { 1, "A4", 595, 842, 18, 36, 577, 806 };
static ppd_file_t ppd = { .language_level = 3, .color_device = 1, .num_sizes = 1, .sizes = &a4 };
static int jobs;

const char *cupsGetDefault(void) { return printer_name; }

int cupsGetDests(cups_dest_t **dests)
{
    cups_dest_t *dest = calloc(1, sizeof(cups_dest_t));
    dest->name = printer_name;
    dest->is_default = 1;
    *dests = dest;
    return 1;
}

void cupsFreeDests(int num_dests, cups_dest_t *dests) { free(dests); }

const char *cupsGetPPD(const char *name) { return "LandaTor file printer.ppd"; }

ppd_file_t *ppdOpenFile(const char *filename) { return &ppd; }

void *ppdFindOption(ppd_file_t *file, const char *keyword) { return NULL; }

void ppdClose(ppd_file_t *file) { }

int cupsParseOptions(const char *arg, int num_options, cups_option_t **options)
{
    *options = NULL;
    return 0;
}

void cupsFreeOptions(int num_options, cups_option_t *options) { }

int cupsTempFd(char *filename, int len)
{
    const char *tmp = getenv("TMPDIR");
    snprintf(filename, len, "%s/landator-print-XXXXXX", tmp ? tmp : "/tmp");
    return mkstemp(filename);
}

int cupsPrintFile(const char *name, const char *filename, const char *title, int num_options, cups_option_t *options)
{
    const char *spool = getenv("LANDATOR_PRINT_SPOOL");
    char target[4096];
    char buffer[65536];
    size_t n;
    FILE *in, *out;

    snprintf(target, sizeof target, "%s/job-%d.ps", spool ? spool : "/tmp", ++jobs);
    in = fopen(filename, "rb");
    out = fopen(target, "wb");
    if (in == NULL || out == NULL)
    {
        if (in) fclose(in);
        if (out) fclose(out);
        return 0;
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    fclose(out);
    return jobs;
}
