/* Stands in for the B-series camera maker's player library HH5PlayerSDK.dll (the HH5PLAYER_* entry points that
   016_PeldatroBSeriesCamSettings/src/PlayerSDK/wrapperPlayer.cs declares), built as libHH5PlayerSDK.so, the name Mono
   loads for it. The maker's library is a renderer and a sound card; this is a plain one with neither screen nor
   microphone nor loudspeaker:
   - HH5PLAYER_SetAudio switches a player port's sound flag, which nothing here plays;
   - a talk player (TKInit) started with a wave format (TKStart) hands its capture callback silence in that format
     every 40 ms from a thread of its own, as a microphone in a quiet room would: G.711 A-law (format tag 1), G.726
     (3) or, for any other tag, 16-bit PCM at the format's rate and channels; TKStop ends that thread, and once it
     returns no callback runs;
   - what TKSendToPCData is handed (the device's talk sound) is consumed unheard. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define CAPTURE_MS 40
enum { TAG_G711 = 1, TAG_G726 = 3 };

typedef int (*TalkCallback)(void *pBuffer, int nBufLen, int dwContext, void *pContext);
/* WaveLib.WaveFormat (stubs/WaveLib), as Mono lays it out */
typedef struct { short wFormatTag, nChannels; int nSamplesPerSec, nAvgBytesPerSec; short nBlockAlign, wBitsPerSample, cbSize; } WaveFormat;

typedef struct
{
    TalkCallback callback;
    WaveFormat format;
    pthread_t thread;
    int running;
    volatile int stopping;
    pthread_mutex_t lock;
} talk_player;

static volatile unsigned char audio_on[65536];

int HH5PLAYER_InitSDK(void *hWnd) { return 0; }

int HH5PLAYER_SetAudio(unsigned short nPort, int bEnable)
{
    audio_on[nPort] = bEnable != 0;
    return 0;
}

int HH5PLAYER_TKInit(void *hWnd, talk_player **hTalkPlayer)
{
    talk_player *t = calloc(1, sizeof *t);
    pthread_mutex_init(&t->lock, NULL);
    *hTalkPlayer = t;
    return 0;
}

int HH5PLAYER_TKRegCaptureDataCB(talk_player *t, TalkCallback callback)
{
    if (!t)
        return -1;
    pthread_mutex_lock(&t->lock);
    t->callback = callback;
    pthread_mutex_unlock(&t->lock);
    return 0;
}

static void *capture(void *arg)
{
    talk_player *t = arg;
    int samples = t->format.nSamplesPerSec * CAPTURE_MS / 1000 * t->format.nChannels, length;
    unsigned char silence;
    /* the code of a zero sample: A-law 0xD5, G.726 (32 kbit/s, two samples a byte) 0xFF, PCM 0 */
    if (t->format.wFormatTag == TAG_G711)
        length = samples, silence = 0xD5;
    else if (t->format.wFormatTag == TAG_G726)
        length = samples / 2, silence = 0xFF;
    else
        length = samples * 2, silence = 0;
    unsigned char *buffer = malloc(length);
    memset(buffer, silence, length);
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    while (!t->stopping)
    {
        pthread_mutex_lock(&t->lock);
        if (t->callback && !t->stopping)
            t->callback(buffer, length, 0, NULL);
        pthread_mutex_unlock(&t->lock);
        next.tv_nsec += CAPTURE_MS * 1000000L;
        if (next.tv_nsec >= 1000000000L)
            next.tv_sec++, next.tv_nsec -= 1000000000L;
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
    }
    free(buffer);
    return NULL;
}

int HH5PLAYER_TKStop(talk_player *t);

int HH5PLAYER_TKStart(talk_player *t, const WaveFormat *inFormat, const WaveFormat *outFormat)
{
    if (!t || !inFormat || inFormat->nSamplesPerSec <= 0 || inFormat->nChannels <= 0)
        return -1;
    HH5PLAYER_TKStop(t);
    t->format = *inFormat;
    t->stopping = 0;
    t->running = pthread_create(&t->thread, NULL, capture, t) == 0;
    return t->running ? 0 : -1;
}

int HH5PLAYER_TKSendToPCData(talk_player *t, const void *pData, int nDataLen) { return t ? 0 : -1; }

int HH5PLAYER_TKStop(talk_player *t)
{
    if (!t)
        return -1;
    if (t->running)
    {
        t->stopping = 1;
        /* called from the callback itself, the thread ends after it returns */
        if (pthread_equal(pthread_self(), t->thread))
            pthread_detach(t->thread);
        else
            pthread_join(t->thread, NULL);
        t->running = 0;
    }
    return 0;
}

int HH5PLAYER_TKRelease(talk_player *t)
{
    if (!t)
        return -1;
    HH5PLAYER_TKStop(t);
    if (!pthread_equal(pthread_self(), t->thread))
    {
        pthread_mutex_destroy(&t->lock);
        free(t);
    }
    return 0;
}
