/* Stand-in for the native IppEncodersDll (Intel IPP encoders) behind the viewer's IppEncoder class:
 * the MPEG-2 video encoder of the DVD export, over Debian's libavcodec (mpeg2video). Initialise takes
 * the picture size (720x576 PAL at 25 frames/s, 720x480 NTSC at 29.97); Encode takes one 24-bit BGR
 * picture of that size and hands back the next piece of the MPEG-2 elementary stream (DVD rates,
 * 4:3, no B-frames, so each picture comes straight back); Encode with no picture drains the encoder.
 * Only the MPEG-2 encoder (id 0) exists here. */
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libswscale/swscale.h>
#include <libavutil/imgutils.h>

typedef struct {
    AVCodecContext *ctx;
    struct SwsContext *sws;
    AVFrame *frame;
    AVPacket *packet;
    int64_t pts;
} Encoder;

void *GetIppEncoder(int encoderId)
{
    if (encoderId != 0)
        return NULL;
    return av_mallocz(sizeof(Encoder));
}

int Close(Encoder *e)
{
    if (e == NULL)
        return 0;
    avcodec_free_context(&e->ctx);
    sws_freeContext(e->sws);
    e->sws = NULL;
    av_frame_free(&e->frame);
    av_packet_free(&e->packet);
    return 1;
}

void ReleaseIppEncoder(Encoder *e)
{
    if (e != NULL) {
        Close(e);
        av_free(e);
    }
}

int Initialise(Encoder *e, int width, int height, int channels)
{
    const AVCodec *codec = avcodec_find_encoder(AV_CODEC_ID_MPEG2VIDEO);
    if (e == NULL || codec == NULL || channels != 3 || width <= 0 || height <= 0)
        return 0;
    Close(e);
    e->ctx = avcodec_alloc_context3(codec);
    e->ctx->width = width;
    e->ctx->height = height;
    e->ctx->pix_fmt = AV_PIX_FMT_YUV420P;
    e->ctx->time_base = height == 480 ? (AVRational){ 1001, 30000 } : (AVRational){ 1, 25 };
    e->ctx->framerate = (AVRational){ e->ctx->time_base.den, e->ctx->time_base.num };
    e->ctx->sample_aspect_ratio = height == 480 ? (AVRational){ 8, 9 } : (AVRational){ 16, 15 };
    e->ctx->bit_rate = 6000000;
    e->ctx->rc_max_rate = 9000000;
    e->ctx->rc_buffer_size = 1835008;
    e->ctx->gop_size = height == 480 ? 18 : 15;
    e->ctx->max_b_frames = 0;
    if (avcodec_open2(e->ctx, codec, NULL) < 0)
        return 0;
    e->sws = sws_getContext(width, height, AV_PIX_FMT_BGR24, width, height, AV_PIX_FMT_YUV420P, SWS_BICUBIC, NULL, NULL, NULL);
    e->frame = av_frame_alloc();
    e->frame->format = AV_PIX_FMT_YUV420P;
    e->frame->width = width;
    e->frame->height = height;
    e->packet = av_packet_alloc();
    e->pts = 0;
    return e->sws != NULL && av_frame_get_buffer(e->frame, 0) >= 0;
}

int Encode(Encoder *e, const uint8_t *input, int inputLength, uint8_t *output, int outputLength, int *compressedLength)
{
    int ret, written = 0;
    *compressedLength = 0;
    if (e == NULL || e->ctx == NULL)
        return 0;
    if (input != NULL && inputLength > 0) {
        const uint8_t *src[1] = { input };
        int stride[1] = { e->ctx->width * 3 };
        if (inputLength < e->ctx->width * e->ctx->height * 3 || av_frame_make_writable(e->frame) < 0)
            return 0;
        sws_scale(e->sws, src, stride, 0, e->ctx->height, e->frame->data, e->frame->linesize);
        e->frame->pts = e->pts++;
        ret = avcodec_send_frame(e->ctx, e->frame);
    } else {
        ret = avcodec_send_frame(e->ctx, NULL);
    }
    if (ret < 0 && ret != AVERROR_EOF)
        return 0;
    while ((ret = avcodec_receive_packet(e->ctx, e->packet)) >= 0) {
        if (written + e->packet->size > outputLength) {
            av_packet_unref(e->packet);
            return 0;
        }
        memcpy(output + written, e->packet->data, e->packet->size);
        written += e->packet->size;
        av_packet_unref(e->packet);
    }
    *compressedLength = written;
    return ret == AVERROR(EAGAIN) || ret == AVERROR_EOF;
}
