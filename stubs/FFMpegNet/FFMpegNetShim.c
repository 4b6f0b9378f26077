/* Stand-in for the native side of FFMpegNet (the managed wrapper of FFmpeg's C API used by
 * GarneVan and the viewer's FFMPEG exporter): a few flat functions over Debian's libavcodec,
 * libavformat, libswscale and libswresample, so that FFMpegNet.cs needs no struct layouts. */
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libavformat/avformat.h>
#include <libswscale/swscale.h>
#include <libswresample/swresample.h>
#include <libavutil/imgutils.h>
#include <libavutil/samplefmt.h>
#include <libavutil/channel_layout.h>

int64_t fn_rescale_q(int64_t a, int bn, int bd, int cn, int cd)
{
    return av_rescale_q(a, (AVRational){ bn, bd }, (AVRational){ cn, cd });
}

/* ---- codecs ---- */
const AVCodec *fn_find_encoder(int id) { return avcodec_find_encoder((enum AVCodecID)id); }

/* By encoder name ("mjpeg", "h263p") or by codec name ("h264" gives libx264). */
const AVCodec *fn_find_encoder_by_name(const char *name)
{
    const AVCodec *c = avcodec_find_encoder_by_name(name);
    if (!c) {
        const AVCodecDescriptor *d = avcodec_descriptor_get_by_name(name);
        if (d)
            c = avcodec_find_encoder(d->id);
    }
    return c;
}

int fn_codec_type(const AVCodec *c) { return c->type; }

AVCodecContext *fn_ctx_alloc(const AVCodec *c) { return avcodec_alloc_context3(c); }

enum { F_WIDTH, F_HEIGHT, F_PIXFMT, F_SAMPLEFMT, F_SAMPLERATE, F_CHANNELS, F_LAYOUT, F_BITRATE, F_FLAGS,
       F_FRAMESIZE, F_TBNUM, F_TBDEN, F_TYPE, F_CODECID, F_GLOBALQUALITY, F_STRICT };

int64_t fn_ctx_get(AVCodecContext *c, int f)
{
    switch (f) {
    case F_WIDTH: return c->width;
    case F_HEIGHT: return c->height;
    case F_PIXFMT: return c->pix_fmt;
    case F_SAMPLEFMT: return c->sample_fmt;
    case F_SAMPLERATE: return c->sample_rate;
    case F_CHANNELS: return c->ch_layout.nb_channels;
    case F_LAYOUT: return c->ch_layout.order == AV_CHANNEL_ORDER_NATIVE ? (int64_t)c->ch_layout.u.mask : 0;
    case F_BITRATE: return c->bit_rate;
    case F_FLAGS: return c->flags;
    case F_FRAMESIZE: return c->frame_size;
    case F_TBNUM: return c->time_base.num;
    case F_TBDEN: return c->time_base.den;
    case F_TYPE: return c->codec_type;
    case F_CODECID: return c->codec_id;
    case F_GLOBALQUALITY: return c->global_quality;
    case F_STRICT: return c->strict_std_compliance;
    }
    return 0;
}

void fn_ctx_set(AVCodecContext *c, int f, int64_t v)
{
    switch (f) {
    case F_WIDTH: c->width = (int)v; break;
    case F_HEIGHT: c->height = (int)v; break;
    case F_PIXFMT: c->pix_fmt = (enum AVPixelFormat)v; break;
    case F_SAMPLEFMT: c->sample_fmt = (enum AVSampleFormat)v; break;
    case F_SAMPLERATE: c->sample_rate = (int)v; break;
    case F_CHANNELS: av_channel_layout_uninit(&c->ch_layout); av_channel_layout_default(&c->ch_layout, (int)v); break;
    case F_LAYOUT: av_channel_layout_uninit(&c->ch_layout); av_channel_layout_from_mask(&c->ch_layout, (uint64_t)v); break;
    case F_BITRATE: c->bit_rate = v; break;
    case F_FLAGS: c->flags = (int)v; break;
    case F_TBNUM: c->time_base.num = (int)v; break;
    case F_TBDEN: c->time_base.den = (int)v; break;
    case F_TYPE: c->codec_type = (enum AVMediaType)v; break;
    case F_GLOBALQUALITY: c->global_quality = (int)v; break;
    case F_STRICT: c->strict_std_compliance = (int)v; break;
    }
}

int fn_ctx_open(AVCodecContext *c, const AVCodec *codec) { return avcodec_open2(c, codec, NULL); }

/* One frame in, at most one packet out: 0 with an empty packet when the encoder holds the frame back.
 * No frame drains the encoder: one held packet per call, then AVERROR_EOF. */
int fn_encode(AVCodecContext *c, AVPacket *pkt, AVFrame *frame)
{
    int ret = avcodec_send_frame(c, frame);
    if (ret < 0 && !(frame == NULL && ret == AVERROR_EOF))
        return ret;
    ret = avcodec_receive_packet(c, pkt);
    if (ret == AVERROR(EAGAIN))
        return 0;
    return ret;
}

/* ---- frames ---- */
AVFrame *fn_video_frame(int fmt, int width, int height)
{
    AVFrame *f = av_frame_alloc();
    f->format = fmt;
    f->width = width;
    f->height = height;
    if (av_frame_get_buffer(f, 1) < 0) {
        av_frame_free(&f);
        return NULL;
    }
    for (int i = 0; i < AV_NUM_DATA_POINTERS && f->buf[i]; i++)
        memset(f->buf[i]->data, 0, f->buf[i]->size);
    return f;
}

AVFrame *fn_audio_frame(int fmt, int samples, int channels, int rate)
{
    AVFrame *f = av_frame_alloc();
    f->format = fmt;
    f->nb_samples = samples;
    f->sample_rate = rate;
    av_channel_layout_default(&f->ch_layout, channels);
    if (av_frame_get_buffer(f, 1) < 0) {
        av_frame_free(&f);
        return NULL;
    }
    av_samples_set_silence(f->extended_data, 0, samples, channels, fmt);
    return f;
}

void fn_frame_free(AVFrame *f) { av_frame_free(&f); }

enum { FR_PTS, FR_WIDTH, FR_HEIGHT, FR_FORMAT, FR_SAMPLES, FR_RATE, FR_CHANNELS, FR_SIZE };

int64_t fn_frame_get(AVFrame *f, int field)
{
    switch (field) {
    case FR_PTS: return f->pts;
    case FR_WIDTH: return f->width;
    case FR_HEIGHT: return f->height;
    case FR_FORMAT: return f->format;
    case FR_SAMPLES: return f->nb_samples;
    case FR_RATE: return f->sample_rate;
    case FR_CHANNELS: return f->ch_layout.nb_channels;
    case FR_SIZE:
        if (f->nb_samples > 0)
            return av_samples_get_buffer_size(NULL, f->ch_layout.nb_channels, f->nb_samples, f->format, 1);
        return av_image_get_buffer_size(f->format, f->width, f->height, 1);
    }
    return 0;
}

void fn_frame_set_pts(AVFrame *f, int64_t pts) { f->pts = pts; }
uint8_t *fn_frame_data(AVFrame *f, int i) { return f->data[i]; }
int fn_frame_linesize(AVFrame *f, int i) { return f->linesize[i]; }
uint8_t **fn_frame_planes(AVFrame *f) { return f->extended_data; }

/* ---- packets ---- */
AVPacket *fn_packet_alloc(void) { return av_packet_alloc(); }
void fn_packet_unref(AVPacket *p) { av_packet_unref(p); }
void fn_packet_free(AVPacket *p) { av_packet_free(&p); }
int64_t fn_packet_pts(AVPacket *p) { return p->pts; }
void fn_packet_set_pts(AVPacket *p, int64_t pts) { p->pts = pts; }
int fn_packet_stream(AVPacket *p) { return p->stream_index; }
void fn_packet_set_stream(AVPacket *p, int i) { p->stream_index = i; }

/* ---- formats ---- */
const AVOutputFormat *fn_guess_format(const char *name, const char *filename, const char *mime)
{
    return av_guess_format(name, filename, mime);
}
int fn_format_flags(const AVOutputFormat *f) { return f->flags; }
const AVOutputFormat *fn_muxer_iterate(void **opaque) { return av_muxer_iterate(opaque); }

AVFormatContext *fn_format_alloc(void) { return avformat_alloc_context(); }
void fn_format_set_output(AVFormatContext *s, const AVOutputFormat *f) { s->oformat = f; }

int fn_format_open(AVFormatContext *s, const char *filename, int flags)
{
    av_free(s->url);
    s->url = av_strdup(filename);
    return avio_open(&s->pb, filename, flags);
}

AVStream *fn_new_stream(AVFormatContext *s) { return avformat_new_stream(s, NULL); }
int fn_stream_index(AVStream *st) { return st->index; }

/* The stream takes the codec's parameters and time base just before the header is written. */
int fn_stream_from_codec(AVStream *st, AVCodecContext *c)
{
    st->time_base = c->time_base;
    return avcodec_parameters_from_context(st->codecpar, c);
}

/* Packets come in the codec's time base; an empty packet (an encoder holding a frame back) is skipped.
 * Where the container's coarser time base (AVI audio counts whole codec frames) rounds two packets
 * onto the same time, the later one is moved on by one unit, as the muxer wants rising times.
 * Each file starts afresh at its header. */
static int64_t last_dts[64];

int fn_write_header(AVFormatContext *s)
{
    for (int k = 0; k < 64; k++)
        last_dts[k] = AV_NOPTS_VALUE;
    return avformat_write_header(s, NULL);
}

int fn_write_packet(AVFormatContext *s, AVPacket *p, int tbnum, int tbden)
{
    int i = p->stream_index;
    if (p->size == 0)
        return 0;
    av_packet_rescale_ts(p, (AVRational){ tbnum, tbden }, s->streams[i]->time_base);
    if (i < 64 && p->dts != AV_NOPTS_VALUE) {
        if (last_dts[i] != AV_NOPTS_VALUE && p->dts <= last_dts[i]) {
            p->dts = last_dts[i] + 1;
            if (p->pts != AV_NOPTS_VALUE && p->pts < p->dts)
                p->pts = p->dts;
        }
        last_dts[i] = p->dts;
    }
    return av_interleaved_write_frame(s, p);
}

int fn_write_trailer(AVFormatContext *s) { return av_write_trailer(s); }
int fn_format_close(AVFormatContext *s) { return avio_closep(&s->pb); }

/* ---- swscale ---- */
struct SwsContext *fn_sws_get(int sw, int sh, int sf, int dw, int dh, int df, int flags)
{
    return sws_getContext(sw, sh, sf, dw, dh, df, flags, NULL, NULL, NULL);
}
int fn_sws_scale(struct SwsContext *c, AVFrame *src, int y, int h, AVFrame *dst)
{
    return sws_scale(c, (const uint8_t *const *)src->data, src->linesize, y, h, dst->data, dst->linesize);
}
void fn_sws_free(struct SwsContext *c) { sws_freeContext(c); }

/* ---- swresample ---- */
SwrContext *fn_swr_alloc(int64_t outLayout, int outFmt, int outRate, int64_t inLayout, int inFmt, int inRate)
{
    AVChannelLayout out, in;
    SwrContext *s = NULL;
    av_channel_layout_from_mask(&out, (uint64_t)outLayout);
    av_channel_layout_from_mask(&in, (uint64_t)inLayout);
    if (swr_alloc_set_opts2(&s, &out, outFmt, outRate, &in, inFmt, inRate, 0, NULL) < 0)
        return NULL;
    return s;
}
int fn_swr_init(SwrContext *s) { return swr_init(s); }
int fn_swr_convert(SwrContext *s, uint8_t **out, int outCount, const uint8_t **in, int inCount)
{
    return swr_convert(s, out, outCount, in, inCount);
}
void fn_swr_free(SwrContext *s) { swr_free(&s); }

int64_t fn_default_layout(int channels)
{
    AVChannelLayout l;
    av_channel_layout_default(&l, channels);
    return l.order == AV_CHANNEL_ORDER_NATIVE ? (int64_t)l.u.mask : 0;
}
