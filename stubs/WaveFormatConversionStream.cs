// ACM で形式を変える NAudio.Wave.WaveFormatConversionStream の代替。
// MediaFoundationResampler の代替と同じく NAudio.Core が 16bit PCM に変換する。
namespace NAudio.Wave
{
    public class WaveFormatConversionStream : MediaFoundationResampler
    {
        public WaveFormatConversionStream(WaveFormat targetFormat, WaveStream sourceStream)
            : base(sourceStream, targetFormat)
        {
        }
    }
}
