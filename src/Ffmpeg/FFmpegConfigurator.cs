/*
 * Sets FFMpegCore's process-wide options: binaries are looked up in /usr/bin and temporary files
 * go under /home/site/tmp, for every FFmpeg job that runs later.
 */
using FFMpegCore;


namespace Com.Brimedor.Ffmpeg;

public static class FFmpegConfigurator {
    public static void Configure() {
        GlobalFFOptions.Configure(options => {
            options.BinaryFolder = "/usr/bin";
            options.TemporaryFilesFolder = "/home/site/tmp"; // dossier temporaire
        });
    }
}
