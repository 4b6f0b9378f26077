/* Stand-in for the native WelteriaEncoderWrapper library used by the JalleVo encoder service.
 * Frames (24-bit BGR, or 32-bit BGRA when a frame holds 4 bytes a pixel) and 16-bit PCM audio are
 * gathered in two files beside the output; Close hands them to Debian's ffmpeg tool, which writes
 * the video file in the container that the output's extension names. Timestamps are 100 ns ticks;
 * the frame rate is the average over the frames sent. One session at a time; 0 means success. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <sys/wait.h>

static char out_path[4096], video_path[4200], audio_path[4200];
static FILE *video_file, *audio_file;
static int width, height, bytes_per_pixel, sample_rate, channels, frames, open_session;
static int64_t first_timestamp, last_timestamp;

int Create(const char *path, int image_width, int image_height, int rate, int channel_count)
{
    if (open_session || path == NULL)
        return -1;
    snprintf(out_path, sizeof out_path, "%s", path);
    snprintf(video_path, sizeof video_path, "%s.video.tmp", path);
    snprintf(audio_path, sizeof audio_path, "%s.audio.tmp", path);
    video_file = fopen(video_path, "wb");
    audio_file = fopen(audio_path, "wb");
    if (video_file == NULL || audio_file == NULL)
    {
        if (video_file != NULL)
            fclose(video_file);
        if (audio_file != NULL)
            fclose(audio_file);
        return -1;
    }
    width = image_width;
    height = image_height;
    sample_rate = rate;
    channels = channel_count;
    bytes_per_pixel = 3;
    frames = 0;
    open_session = 1;
    return 0;
}

int EncodeVideoFrame(int64_t timestamp, const void *data, int size, int frame_width, int frame_height, int frame_format)
{
    (void)frame_format;
    if (!open_session || data == NULL || frame_width <= 0 || frame_height <= 0)
        return -1;
    if (frames == 0)
    {
        width = frame_width;
        height = frame_height;
        bytes_per_pixel = size >= frame_width * frame_height * 4 ? 4 : 3;
        first_timestamp = timestamp;
    }
    if (frame_width != width || frame_height != height || size < width * height * bytes_per_pixel)
        return -1;
    if (fwrite(data, (size_t)(width * height * bytes_per_pixel), 1, video_file) != 1)
        return -1;
    last_timestamp = timestamp;
    frames++;
    return 0;
}

int EncodeAudioFrame(int64_t timestamp, const void *data, int size, int rate, int channel_count)
{
    (void)timestamp;
    if (!open_session || data == NULL || size < 0)
        return -1;
    sample_rate = rate;
    channels = channel_count;
    return fwrite(data, (size_t)size, 1, audio_file) == 1 || size == 0 ? 0 : -1;
}

int Close(void)
{
    if (!open_session)
        return -1;
    open_session = 0;
    long audio_bytes = ftell(audio_file);
    fclose(video_file);
    fclose(audio_file);

    char size_text[32], rate_text[32], sample_rate_text[16], channels_text[16];
    double seconds = (last_timestamp - first_timestamp) / 1e7;
    double rate = frames > 1 && seconds > 0 ? (frames - 1) / seconds : 25.0;
    snprintf(size_text, sizeof size_text, "%dx%d", width, height);
    snprintf(rate_text, sizeof rate_text, "%.6f", rate);
    snprintf(sample_rate_text, sizeof sample_rate_text, "%d", sample_rate);
    snprintf(channels_text, sizeof channels_text, "%d", channels);

    const char *args[40];
    int n = 0;
    args[n++] = "ffmpeg"; args[n++] = "-nostdin"; args[n++] = "-loglevel"; args[n++] = "error"; args[n++] = "-y";
    if (frames > 0)
    {
        args[n++] = "-f"; args[n++] = "rawvideo";
        args[n++] = "-pix_fmt"; args[n++] = bytes_per_pixel == 4 ? "bgra" : "bgr24";
        args[n++] = "-s"; args[n++] = size_text;
        args[n++] = "-framerate"; args[n++] = rate_text;
        args[n++] = "-i"; args[n++] = video_path;
    }
    if (audio_bytes > 0 && sample_rate > 0 && channels > 0)
    {
        args[n++] = "-f"; args[n++] = "s16le";
        args[n++] = "-ar"; args[n++] = sample_rate_text;
        args[n++] = "-ac"; args[n++] = channels_text;
        args[n++] = "-i"; args[n++] = audio_path;
    }
    if (frames > 0)
    {
        args[n++] = "-pix_fmt"; args[n++] = "yuv420p";
    }
    args[n++] = out_path;
    args[n] = NULL;

    int status = -1;
    if (n > 6)
    {
        pid_t pid = fork();
        if (pid == 0)
        {
            execvp("ffmpeg", (char *const *)args);
            _exit(127);
        }
        if (pid > 0)
            waitpid(pid, &status, 0);
    }
    remove(video_path);
    remove(audio_path);
    return status == 0 ? 0 : -1;
}
