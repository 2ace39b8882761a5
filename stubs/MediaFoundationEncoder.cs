// Media Foundation で MP3 に符号化する NAudio.Wave.MediaFoundationEncoder の代替。
// 符号化は Debian の libmp3lame0 (LAME) がする。
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NAudio.Wave
{
    public static class MediaFoundationEncoder
    {
        private const string Lame = "libmp3lame.so.0";

        [DllImport(Lame)] private static extern IntPtr lame_init();
        [DllImport(Lame)] private static extern int lame_set_in_samplerate(IntPtr flags, int sampleRate);
        [DllImport(Lame)] private static extern int lame_set_num_channels(IntPtr flags, int channels);
        [DllImport(Lame)] private static extern int lame_set_brate(IntPtr flags, int bitRate);
        [DllImport(Lame)] private static extern int lame_init_params(IntPtr flags);
        [DllImport(Lame)] private static extern int lame_encode_buffer(IntPtr flags, short[] left, short[] right, int samples, byte[] mp3, int size);
        [DllImport(Lame)] private static extern int lame_encode_buffer_interleaved(IntPtr flags, short[] pcm, int samples, byte[] mp3, int size);
        [DllImport(Lame)] private static extern int lame_encode_flush(IntPtr flags, byte[] mp3, int size);
        [DllImport(Lame)] private static extern int lame_close(IntPtr flags);

        public static void EncodeToMp3(IWaveProvider inputProvider, string outputFile, int desiredBitRate)
        {
            // 8bit や float の WAV も 16bit PCM にしてから渡す
            var pcm = inputProvider.ToSampleProvider().ToWaveProvider16();
            int channels = pcm.WaveFormat.Channels;
            IntPtr lame = lame_init();
            try
            {
                lame_set_in_samplerate(lame, pcm.WaveFormat.SampleRate);
                lame_set_num_channels(lame, channels);
                lame_set_brate(lame, desiredBitRate / 1000);
                if (lame_init_params(lame) < 0)
                {
                    throw new InvalidOperationException("LAME の初期化に失敗しました");
                }
                var bytes = new byte[pcm.WaveFormat.AverageBytesPerSecond];
                var samples = new short[bytes.Length / 2];
                var mp3 = new byte[samples.Length * 5 / 4 + 7200];
                using (var output = File.Create(outputFile))
                {
                    int read;
                    while ((read = pcm.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        Buffer.BlockCopy(bytes, 0, samples, 0, read);
                        int frames = read / 2 / channels;
                        // モノラルは同じチャンネルを左右に渡す
                        int size = channels == 1
                            ? lame_encode_buffer(lame, samples, samples, frames, mp3, mp3.Length)
                            : lame_encode_buffer_interleaved(lame, samples, frames, mp3, mp3.Length);
                        output.Write(mp3, 0, size);
                    }
                    output.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
                }
            }
            finally
            {
                lame_close(lame);
            }
        }
    }
}
