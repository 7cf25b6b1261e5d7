/*
 * Stand-in for Windows' user32 input calls under Mono, built to libuser32.so. Windows' input
 * system is not rebuilt: each input event given to it is written as one line ("key 0x41 down",
 * "mouse 0x0001 4 0") to the file named by OBVARO_USER32_LOG, else to standard error.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x0002

static void log_line(const char *format, unsigned a, int b, int c, int with_move)
{
    const char *name = getenv("OBVARO_USER32_LOG");
    FILE *out = name && *name ? fopen(name, "a") : stderr;
    if (!out)
        return;
    if (with_move)
        fprintf(out, format, a, b, c);
    else
        fprintf(out, format, a);
    if (out != stderr)
        fclose(out);
    else
        fflush(out);
}

/* The INPUT layout of the caller: the union starts at offset 8 in the 40-byte (64-bit) form,
 * at offset 4 in the 28-byte form; a keyboard input holds wVk, wScan, then dwFlags. */
uint32_t SendInput(uint32_t count, const unsigned char *inputs, int size)
{
    int offset = size == 40 ? 8 : 4;
    for (uint32_t i = 0; i < count; i++) {
        const unsigned char *input = inputs + (size_t)i * size;
        if (*(const int32_t *)input != INPUT_KEYBOARD)
            continue;
        uint16_t key = *(const uint16_t *)(input + offset);
        uint32_t flags = *(const uint32_t *)(input + offset + 4);
        log_line((flags & KEYEVENTF_KEYUP) ? "key 0x%02X up\n" : "key 0x%02X down\n", key, 0, 0, 0);
    }
    return count;
}

void mouse_event(int flags, int dx, int dy, int data, void *extra)
{
    log_line("mouse 0x%04X %d %d\n", (unsigned)flags, dx, dy, 1);
}

int GetMessageExtraInfo(void) { return 0; }
