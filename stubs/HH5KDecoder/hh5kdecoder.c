/* Stands in for the B-series camera maker's decoder libraries HH5KDecoder.dll (HHVideo_*, HHAudio_*) and
   HHMagicAudioDecoder.dll (HH5KDecoder_*: G.726), the entry points that 002_b900Decoder/src/Decoder.cs declares. This
   file is built twice, as libHH5KDecoder.so and libHHMagicAudioDecoder.so, the names Mono loads for them. The work is
   done by Debian's FFmpeg (libavcodec.so.59, libavutil.so.57, libswscale.so.6, opened by those names as 026 opens
   them), reached through its functions and the first fields of its structs, so that no FFmpeg headers are needed.
   - video: a frame of the device (HV_FRAME_HEAD, an optional _EXT_FRAME_VIDEO_HEAD, then H.264) is decoded and
     converted to the output format of HHVideo_SetDecoderMode (1 YUYV422, 2 YUV420 planes, 3 RGB24 in the byte order
     of a Windows bitmap, BGR), rows packed, at the size of the HHAV_INFO given, else at the picture's own size;
   - audio: a frame (HV_FRAME_HEAD, an optional _EXT_FRAME_AUDIO_HEAD, then the data) or bare data in the HHAV_INFO's
     nAudioEncodeType (HH_AUDIO_ENCODER: G.726 1, G.711 A-law 3, G.711 mu-law 7) is decoded to 16-bit PCM;
   - G.726 at 32 kbit/s, 8000 Hz mono to 16-bit PCM: one decoder for the library, whose entry points take no handle.
     (HH5KDecoder_EncodeData_G726 is declared in 002 but nothing calls it: the talk path's encoder is 026's.)
   A call that gives no picture or sound returns -1. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { CODEC_H264 = 27, CODEC_PCM_MULAW = 65542, CODEC_PCM_ALAW = 65543, CODEC_G726 = 69643 };
enum { PIX_YUV420P = 0, PIX_YUYV422 = 1, PIX_BGR24 = 3, SAMPLE_S16 = 1, SWS_BICUBIC = 4, MEDIA_AUDIO = 1 };
enum { AENC_G726 = 1, AENC_G711 = 3, AENC_G711U = 7, FRAME_FLAG_VP = 11, FRAME_FLAG_A = 13, FRAME_FLAG_VI = 14, G726_RATE = 8000, G726_BITS = 4 };

/* The first fields of FFmpeg's AVFrame, AVPacket and AVCodecParameters (libavutil 57, libavcodec 59). */
typedef struct { uint8_t *data[8]; int linesize[8]; uint8_t **extended_data; int width, height, nb_samples, format; } Frame;
typedef struct { void *buf; int64_t pts, dts; uint8_t *data; int size; } Packet;
typedef struct { int codec_type, codec_id; uint32_t codec_tag; uint8_t *extradata; int extradata_size, format; int64_t bit_rate; int bits_per_coded_sample; } Parameters;

/* The device's structs (024 HV_FRAME_HEAD, 044 HHAV_INFO, 016 _EXT_FRAME_*_HEAD: flags, version, length, ..., end flag). */
#pragma pack(push, 1)
typedef struct { uint16_t zeroFlag; uint8_t oneFlag, streamFlag; uint32_t nByteNum, nTimestamp; } HV_FRAME_HEAD;
typedef struct { unsigned nVideoEncodeType, nVideoHeight, nVideoWidth, nAudioEncodeType, nAudioChannels, nAudioBits, nAudioSamples; } HHAV_INFO;
typedef struct { uint32_t nStartFlag; uint16_t nVer, nLength; } EXT_FRAME_HEAD;
#pragma pack(pop)
#define EXT_HEAD_FLAG 0x06070809u
#define EXT_TAIL_FLAG 0x0A0B0C0Du

static struct
{
    const void *(*avcodec_find_decoder)(int);
    void *(*avcodec_alloc_context3)(const void *);
    int (*avcodec_open2)(void *, const void *, void *);
    void (*avcodec_free_context)(void **);
    Parameters *(*avcodec_parameters_alloc)(void);
    void (*avcodec_parameters_free)(Parameters **);
    int (*avcodec_parameters_to_context)(void *, const Parameters *);
    int (*avcodec_send_packet)(void *, const Packet *), (*avcodec_receive_frame)(void *, Frame *);
    Packet *(*av_packet_alloc)(void);
    void (*av_packet_free)(Packet **);
    Frame *(*av_frame_alloc)(void);
    void (*av_frame_free)(Frame **), (*av_frame_unref)(Frame *);
    int (*av_opt_set)(void *, const char *, const char *, int), (*av_opt_set_int)(void *, const char *, int64_t, int);
    int (*av_image_fill_arrays)(uint8_t *[4], int[4], const uint8_t *, int, int, int, int);
    void *(*sws_getCachedContext)(void *, int, int, int, int, int, int, int, void *, void *, const double *);
    int (*sws_scale)(void *, const uint8_t *const[], const int[], int, int, uint8_t *const[], const int[]);
    void (*sws_freeContext)(void *);
} ff;
static int ff_loaded;

#define FN(lib, name) { lib, #name, (void **)&ff.name }
static void load_ffmpeg(void)
{
    void *avcodec = dlopen("libavcodec.so.59", RTLD_NOW), *avutil = dlopen("libavutil.so.57", RTLD_NOW),
        *swscale = dlopen("libswscale.so.6", RTLD_NOW);
    struct { void *lib; const char *name; void **fn; } fns[] = {
        FN(avcodec, avcodec_find_decoder), FN(avcodec, avcodec_alloc_context3),
        FN(avcodec, avcodec_open2), FN(avcodec, avcodec_free_context), FN(avcodec, avcodec_parameters_alloc),
        FN(avcodec, avcodec_parameters_free), FN(avcodec, avcodec_parameters_to_context), FN(avcodec, avcodec_send_packet),
        FN(avcodec, avcodec_receive_frame), FN(avcodec, av_packet_alloc), FN(avcodec, av_packet_free),
        FN(avutil, av_frame_alloc), FN(avutil, av_frame_free), FN(avutil, av_frame_unref),
        FN(avutil, av_opt_set), FN(avutil, av_opt_set_int), FN(avutil, av_image_fill_arrays),
        FN(swscale, sws_getCachedContext), FN(swscale, sws_scale), FN(swscale, sws_freeContext) };
    ff_loaded = 1;
    for (size_t i = 0; i < sizeof fns / sizeof fns[0]; i++)
        if (!fns[i].lib || !(*fns[i].fn = dlsym(fns[i].lib, fns[i].name)))
            ff_loaded = 0;
}

static int ffmpeg(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, load_ffmpeg);
    return ff_loaded;
}

/* An opened decoder: audio at the rate and channel count given (G.726 with G726_BITS a sample), video with no
   picture held back. */
static void *open_decoder(int id, int rate, int channels)
{
    const void *codec = ff.avcodec_find_decoder(id);
    void *context = codec ? ff.avcodec_alloc_context3(codec) : NULL;
    if (!context)
        return NULL;
    if (id == CODEC_H264)
        ff.av_opt_set(context, "flags", "+low_delay", 0);
    else
    {
        Parameters *parameters = ff.avcodec_parameters_alloc();
        parameters->codec_type = MEDIA_AUDIO;
        parameters->codec_id = id;
        parameters->format = SAMPLE_S16;
        parameters->bits_per_coded_sample = G726_BITS;
        ff.avcodec_parameters_to_context(context, parameters);
        ff.avcodec_parameters_free(&parameters);
        ff.av_opt_set_int(context, "ar", rate, 0);
        ff.av_opt_set(context, "ch_layout", channels == 2 ? "stereo" : "mono", 0);
    }
    if (ff.avcodec_open2(context, codec, NULL) < 0)
        ff.avcodec_free_context(&context);
    return context;
}

/* The data of a device frame: past its HV_FRAME_HEAD and extension head when it has them. Gives the frame's
   streamFlag, or 0 for bare data. */
static int frame_data(const uint8_t **data, int *length)
{
    const HV_FRAME_HEAD *head = (const HV_FRAME_HEAD *)*data;
    int flag = 0;
    if (*length >= (int)sizeof *head && head->zeroFlag == 0 && head->oneFlag == 1 && head->streamFlag >= FRAME_FLAG_VP
        && head->streamFlag <= FRAME_FLAG_VI)
    {
        flag = head->streamFlag;
        *data += sizeof *head;
        *length -= sizeof *head;
        if (head->nByteNum < (uint32_t)*length)
            *length = head->nByteNum;
    }
    const EXT_FRAME_HEAD *ext = (const EXT_FRAME_HEAD *)*data;
    uint32_t tail;
    if (*length >= (int)sizeof *ext + 4 && ext->nStartFlag == EXT_HEAD_FLAG && ext->nLength >= sizeof *ext + 4
        && ext->nLength <= *length
        && (memcpy(&tail, *data + ext->nLength - 4, 4), tail == EXT_TAIL_FLAG))
    {
        *data += ext->nLength;
        *length -= ext->nLength;
    }
    return flag;
}

/* Decodes the data and hands each frame that comes out to take. */
static void decode(void *codec, Packet *packet, Frame *frame, const uint8_t *data, int length,
    void (*take)(void *, Frame *), void *state)
{
    packet->data = (uint8_t *)data;
    packet->size = length;
    int ret = ff.avcodec_send_packet(codec, packet);
    packet->data = NULL;
    packet->size = 0;
    while (ret >= 0 && ff.avcodec_receive_frame(codec, frame) >= 0)
    {
        take(state, frame);
        ff.av_frame_unref(frame);
    }
}

/* ---- video ---- */

typedef struct
{
    void *codec, *sws;
    Packet *packet;
    Frame *frame;
    int format, width, height, size;  /* the output picture of the last frame */
    uint8_t *out;
    const HHAV_INFO *info;
} video_decoder;

void *HHVideo_InitDecoder(void)
{
    if (!ffmpeg())
        return NULL;
    video_decoder *d = calloc(1, sizeof *d);
    d->codec = open_decoder(CODEC_H264, 0, 0);
    d->packet = ff.av_packet_alloc();
    d->frame = ff.av_frame_alloc();
    d->format = PIX_YUV420P;
    return d;
}

int HHVideo_ReleaseDecoder(void *decoder)
{
    video_decoder *d = decoder;
    if (!d)
        return -1;
    ff.avcodec_free_context(&d->codec);
    ff.av_packet_free(&d->packet);
    ff.av_frame_free(&d->frame);
    ff.sws_freeContext(d->sws);
    free(d);
    return 0;
}

/* The decoder takes H.264 as it comes, either form. */
int HHVideo_SelectNewH264(void *decoder, int newH264) { return decoder ? 0 : -1; }

int HHVideo_SetDecoderMode(void *decoder, int outStride, int outFormat)
{
    video_decoder *d = decoder;
    static const int formats[] = { -1, PIX_YUYV422, PIX_YUV420P, PIX_BGR24 };
    if (!d || outFormat < 1 || outFormat > 3)
        return -1;
    d->format = formats[outFormat];
    return 0;
}

static void take_picture(void *state, Frame *frame)
{
    video_decoder *d = state;
    d->width = d->info && d->info->nVideoWidth ? (int)d->info->nVideoWidth : frame->width;
    d->height = d->info && d->info->nVideoHeight ? (int)d->info->nVideoHeight : frame->height;
    d->sws = ff.sws_getCachedContext(d->sws, frame->width, frame->height, frame->format, d->width, d->height, d->format,
        SWS_BICUBIC, NULL, NULL, NULL);
    uint8_t *planes[4];
    int strides[4];
    d->size = ff.av_image_fill_arrays(planes, strides, d->out, d->format, d->width, d->height, 1);
    if (!d->sws || d->size < 0 || ff.sws_scale(d->sws, (const uint8_t *const *)frame->data, frame->linesize, 0, frame->height, planes, strides) <= 0)
        d->size = 0;
}

int HHVideo_DecodeOneFrame(void *decoder, const uint8_t *encFrame, int encFrameSize, uint8_t *decBuffer, int *decBufSize, const HHAV_INFO *avInfo)
{
    video_decoder *d = decoder;
    *decBufSize = 0;
    if (!d || !d->codec || !encFrame || frame_data(&encFrame, &encFrameSize) == FRAME_FLAG_A)
        return -1;
    d->out = decBuffer;
    d->info = avInfo;
    d->size = 0;
    decode(d->codec, d->packet, d->frame, encFrame, encFrameSize, take_picture, d);
    *decBufSize = d->size;
    return d->size > 0 ? 0 : -1;
}

/* ---- audio ---- */

typedef struct
{
    void *codec;
    unsigned type;  /* the HH_AUDIO_ENCODER the codec decodes */
    Packet *packet;
    Frame *frame;
    int channels, size;
    uint8_t *out;
} audio_decoder;

void *HHAudio_InitDecoder(void)
{
    if (!ffmpeg())
        return NULL;
    audio_decoder *d = calloc(1, sizeof *d);
    d->packet = ff.av_packet_alloc();
    d->frame = ff.av_frame_alloc();
    return d;
}

int HHAudio_ReleaseDecoder(void *decoder)
{
    audio_decoder *d = decoder;
    if (!d)
        return -1;
    ff.avcodec_free_context(&d->codec);
    ff.av_packet_free(&d->packet);
    ff.av_frame_free(&d->frame);
    free(d);
    return 0;
}

static void take_sound(void *state, Frame *frame)
{
    audio_decoder *d = state;
    int bytes = frame->nb_samples * d->channels * 2;
    memcpy(d->out + d->size, frame->data[0], bytes);
    d->size += bytes;
}

int HHAudio_DecodeData(void *decoder, const uint8_t *encBuf, int encSize, uint8_t *decBuf, int *decSize, const HHAV_INFO *avInfo)
{
    audio_decoder *d = decoder;
    *decSize = 0;
    if (!d || !encBuf)
        return -1;
    if (avInfo && (!d->codec || avInfo->nAudioEncodeType != d->type))
    {
        int id = avInfo->nAudioEncodeType == AENC_G711 ? CODEC_PCM_ALAW : avInfo->nAudioEncodeType == AENC_G711U ? CODEC_PCM_MULAW
            : avInfo->nAudioEncodeType == AENC_G726 ? CODEC_G726 : 0;
        ff.avcodec_free_context(&d->codec);
        d->type = avInfo->nAudioEncodeType;
        d->channels = avInfo->nAudioChannels == 2 ? 2 : 1;
        d->codec = id ? open_decoder(id, avInfo->nAudioSamples ? (int)avInfo->nAudioSamples : G726_RATE, d->channels) : NULL;
    }
    int flag = frame_data(&encBuf, &encSize);
    if (!d->codec || (flag != 0 && flag != FRAME_FLAG_A) || encSize <= 0)
        return -1;
    d->out = decBuf;
    d->size = 0;
    decode(d->codec, d->packet, d->frame, encBuf, encSize, take_sound, d);
    *decSize = d->size;
    return d->size > 0 ? 0 : -1;
}

/* ---- G.726 (HHMagicAudioDecoder) ---- */

static struct { void *decoder; Packet *packet; Frame *frame; int size; uint8_t *out; } g726;
static pthread_mutex_t g726_lock = PTHREAD_MUTEX_INITIALIZER;

void *HH5KDecoder_InitDecoder_G726(void)
{
    if (!ffmpeg())
        return NULL;
    pthread_mutex_lock(&g726_lock);
    if (!g726.decoder)
        g726.decoder = open_decoder(CODEC_G726, G726_RATE, 1);
    if (!g726.packet)
    {
        g726.packet = ff.av_packet_alloc();
        g726.frame = ff.av_frame_alloc();
    }
    void *ready = g726.decoder ? &g726 : NULL;
    pthread_mutex_unlock(&g726_lock);
    return ready;
}

void *HH5KDecoder_InitDecoder(void) { return HH5KDecoder_InitDecoder_G726(); }

static void take_g726(void *state, Frame *frame)
{
    memcpy(g726.out + g726.size, frame->data[0], frame->nb_samples * 2);
    g726.size += frame->nb_samples * 2;
}

/* InNum bytes of G.726 to 16-bit PCM; gives the bytes written. */
int HH5KDecoder_DecodeData_G726(const uint8_t *buffIn, int inNum, uint8_t *buffOut)
{
    if (!HH5KDecoder_InitDecoder_G726() || !buffIn || inNum <= 0)
        return 0;
    pthread_mutex_lock(&g726_lock);
    g726.out = buffOut;
    g726.size = 0;
    decode(g726.decoder, g726.packet, g726.frame, buffIn, inNum, take_g726, NULL);
    int size = g726.size;
    pthread_mutex_unlock(&g726_lock);
    return size;
}
