// NAudio の Windows 用アセンブリにある NAudio.Wave.AudioFileReader の代替。
// MediaFoundationReader の代替で読み、NAudio.Core の ToSampleProvider で 32bit float にする。
namespace NAudio.Wave
{
    /// <summary>
    /// Unlike NAudio's AudioFileReader, this stub has no Volume property.
    /// </summary>
    public class AudioFileReader : WaveStream, ISampleProvider
    {
        private readonly WaveStream reader;
        private readonly ISampleProvider sampleProvider;

        public AudioFileReader(string fileName)
        {
            reader = new MediaFoundationReader(fileName);
            sampleProvider = reader.ToSampleProvider();
        }

        public override WaveFormat WaveFormat => sampleProvider.WaveFormat;

        // 位置と長さは float のバイト数で、元のファイルの位置に対応させる
        public override long Length => reader.Length / reader.BlockAlign * BlockAlign;

        public override long Position
        {
            get => reader.Position / reader.BlockAlign * BlockAlign;
            set => reader.Position = value / BlockAlign * reader.BlockAlign;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Read(new WaveBuffer(buffer).FloatBuffer, offset / 4, count / 4) * 4;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            return sampleProvider.Read(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                reader.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
