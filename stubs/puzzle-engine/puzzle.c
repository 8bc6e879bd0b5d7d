/*
 * Stand-in for the puzzle engine (WebPLibrary) that Game/Puzzle.cs calls through P/Invoke.
 * The maker's native library is not available; this small replacement keeps one game at a time
 * for real: the 4x4 board, the moves, the playing time and whether the picture is solved.
 *
 * board[slot] is the tile shown in that slot; the game is solved when board[i] == i.
 * record(x, y) takes the same two numbers as PuzzleBase.Move(x, y) of the game's type:
 *   1 Swap  - the tiles in slots x and y change places;
 *   3 Block - the tile in slot x slides into the black slot y (also a swap of x and y);
 *   2 Cube  - x and y lie in one row (column): that row (column) turns round so that the
 *             tile in slot x comes to slot y.
 * score() is JSON: {"key","type","time" (ms),"step","replay"}; replay is base64 of the
 * PuzzleReplay layout: the 16 starting tiles, then 6 bytes a move (x, y, time ms little-endian).
 */
#define _CRT_SECURE_NO_WARNINGS
/* The exports time() and pause() share their names with the C library's; its own are renamed. */
#define time c_library_time
#define pause c_library_pause
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#include <objbase.h>
#define EXPORT __declspec(dllexport)
#define CALL __cdecl
#else
#include <time.h>
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif
#undef time
#undef pause

#define MODE 4
#define SIZE (MODE * MODE)

typedef struct
{
    unsigned char x, y;
    unsigned int time;
} move_t;

static int exists;          /* create called and destroy not yet */
static char *game_key;
static int game_type;
static int start_board[SIZE];
static int board[SIZE];
static move_t *moves;
static int move_count, move_capacity;
static int running;         /* the clock runs between start and pause (or the solving move) */
static unsigned long long started_at, elapsed;

static unsigned long long now_ms(void)
{
#ifdef _WIN32
    return GetTickCount64();
#else
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
#endif
}

static int solved(void)
{
    int i;
    for (i = 0; i < SIZE; i++)
        if (board[i] != i) return 0;
    return 1;
}

static int played_ms(void)
{
    return (int)(elapsed + (running ? now_ms() - started_at : 0));
}

/* The .NET marshaller frees a returned string: CoTaskMemFree on Windows, free elsewhere. */
static char *alloc_string(size_t size)
{
#ifdef _WIN32
    return (char *)CoTaskMemAlloc(size);
#else
    return (char *)malloc(size);
#endif
}

/*
 * The exports call one another only through these static functions: on Linux a call from the
 * library to its own pause() would reach the C library's pause(), which waits for a signal.
 */
static void clear_game(void)
{
    free(game_key);
    free(moves);
    game_key = NULL;
    moves = NULL;
    move_count = move_capacity = 0;
    exists = running = 0;
    elapsed = started_at = 0;
}

static void stop_clock(void)
{
    if (!running) return;
    elapsed += now_ms() - started_at;
    running = 0;
}

EXPORT void CALL destroy(void)
{
    clear_game();
}

EXPORT void CALL create(const char *key, int type, const int *b)
{
    clear_game();
    if (!key) key = "";
    game_key = (char *)malloc(strlen(key) + 1);
    strcpy(game_key, key);
    game_type = type;
    memcpy(start_board, b, sizeof(start_board));
    memcpy(board, b, sizeof(board));
    exists = 1;
}

EXPORT void CALL start(void)
{
    if (!exists || running || solved()) return;
    started_at = now_ms();
    running = 1;
}

EXPORT void CALL pause(void)
{
    stop_clock();
}

EXPORT void CALL record(int x, int y)
{
    int next[SIZE], i, dx, dy, col, row;
    if (!exists || x < 0 || y < 0 || x >= SIZE || y >= SIZE || x == y) return;

    memcpy(next, board, sizeof(next));
    if (game_type == 2)
    {
        dx = y % MODE - x % MODE;
        dy = y / MODE - x / MODE;
        if (dx != 0 && dy != 0) return;
        for (i = 0; i < SIZE; i++)
        {
            col = i % MODE;
            row = i / MODE;
            if (dy == 0 && row == x / MODE)
                next[row * MODE + (col + dx + MODE) % MODE] = board[i];
            else if (dx == 0 && col == x % MODE)
                next[(row + dy + MODE) % MODE * MODE + col] = board[i];
        }
    }
    else
    {
        next[x] = board[y];
        next[y] = board[x];
    }
    memcpy(board, next, sizeof(board));

    if (move_count == move_capacity)
    {
        move_capacity = move_capacity ? move_capacity * 2 : 64;
        moves = (move_t *)realloc(moves, move_capacity * sizeof(move_t));
    }
    moves[move_count].x = (unsigned char)x;
    moves[move_count].y = (unsigned char)y;
    moves[move_count].time = (unsigned int)played_ms();
    move_count++;

    /* The solving move stops the clock, so the time is that of the last move. */
    if (solved()) stop_clock();
}

EXPORT int CALL playing(void)
{
    return exists && running;
}

EXPORT int CALL succeed(void)
{
    return exists && solved();
}

/* Tiles in their own slot, out of 16 (PuzzlePage shows "进度： n/16"). */
EXPORT int CALL progress(void)
{
    int i, n = 0;
    if (!exists) return 0;
    for (i = 0; i < SIZE; i++)
        if (board[i] == i) n++;
    return n;
}

EXPORT int CALL step(void)
{
    return exists ? move_count : 0;
}

EXPORT int CALL time(void)
{
    return exists ? played_ms() : 0;
}

static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static char *base64(const unsigned char *in, size_t len, char *out)
{
    size_t i;
    for (i = 0; i + 2 < len; i += 3)
    {
        *out++ = b64[in[i] >> 2];
        *out++ = b64[((in[i] & 3) << 4) | (in[i + 1] >> 4)];
        *out++ = b64[((in[i + 1] & 15) << 2) | (in[i + 2] >> 6)];
        *out++ = b64[in[i + 2] & 63];
    }
    if (i < len)
    {
        *out++ = b64[in[i] >> 2];
        *out++ = b64[((in[i] & 3) << 4) | (i + 1 < len ? in[i + 1] >> 4 : 0)];
        *out++ = i + 1 < len ? b64[(in[i + 1] & 15) << 2] : '=';
        *out++ = '=';
    }
    return out;
}

EXPORT char *CALL score(void)
{
    size_t len = SIZE + 6 * (size_t)move_count, size, k;
    unsigned char *replay = (unsigned char *)malloc(len);
    unsigned int t;
    const char *key = game_key ? game_key : "";
    char *result, *out;
    int i;

    for (i = 0; i < SIZE; i++) replay[i] = (unsigned char)start_board[i];
    for (i = 0; i < move_count; i++)
    {
        t = moves[i].time;
        replay[SIZE + 6 * i] = moves[i].x;
        replay[SIZE + 6 * i + 1] = moves[i].y;
        replay[SIZE + 6 * i + 2] = (unsigned char)(t & 255);
        replay[SIZE + 6 * i + 3] = (unsigned char)((t >> 8) & 255);
        replay[SIZE + 6 * i + 4] = (unsigned char)((t >> 16) & 255);
        replay[SIZE + 6 * i + 5] = (unsigned char)((t >> 24) & 255);
    }

    /* Key escaped for JSON at most 6 bytes a character, three numbers, the base64 and the names. */
    size = strlen(key) * 6 + (len + 2) / 3 * 4 + 128;
    out = result = alloc_string(size);
    out += sprintf(out, "{\"key\":\"");
    for (k = 0; key[k]; k++)
    {
        if (key[k] == '"' || key[k] == '\\') out += sprintf(out, "\\%c", key[k]);
        else if ((unsigned char)key[k] < 0x20) out += sprintf(out, "\\u%04x", key[k]);
        else *out++ = key[k];
    }
    out += sprintf(out, "\",\"type\":%d,\"time\":%d,\"step\":%d,\"replay\":\"",
                   game_type, exists ? played_ms() : 0, exists ? move_count : 0);
    out = base64(replay, exists ? len : 0, out);
    strcpy(out, "\"}");
    free(replay);
    return result;
}
