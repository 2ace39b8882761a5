// Media Foundation のリサンプラー NAudio.Wave.MediaFoundationResampler の代替。
// NAudio.Core のサンプルプロバイダがチャンネル数とサンプリングレートを変え、16bit PCM で出す。
using NAudio.Wave.SampleProviders;
using System;

namespace NAudio.Wave
{
    public class MediaFoundationResampler : IWaveProvider, IDisposable
    {
        private readonly IWaveProvider output;

        public MediaFoundationResampler(IWaveProvider sourceProvider, WaveFormat outputFormat)
        {
            var samples = sourceProvider.ToSampleProvider();
            if (samples.WaveFormat.Channels == 1 && outputFormat.Channels == 2)
            {
                samples = new MonoToStereoSampleProvider(samples);
            }
            else if (samples.WaveFormat.Channels == 2 && outputFormat.Channels == 1)
            {
                samples = new StereoToMonoSampleProvider(samples);
            }
            if (samples.WaveFormat.Channels != outputFormat.Channels)
            {
                throw new NotSupportedException("このチャンネル数の変換はできません");
            }
            if (samples.WaveFormat.SampleRate != outputFormat.SampleRate)
            {
                samples = new WdlResamplingSampleProvider(samples, outputFormat.SampleRate);
            }
            // Always ends in 16-bit PCM whatever bit depth or encoding outputFormat names, unlike
            // NAudio's real resampler, which outputs outputFormat as given.
            output = samples.ToWaveProvider16();
        }

        public WaveFormat WaveFormat => output.WaveFormat;

        public int Read(byte[] buffer, int offset, int count)
        {
            return output.Read(buffer, offset, count);
        }

        public void Dispose()
        {
        }
    }
}
