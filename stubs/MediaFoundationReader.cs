// Media Foundation で読む NAudio.Wave.MediaFoundationReader の代替。
// MP3 は NLayer の MpegFile が 16bit PCM に復号し、それ以外は NAudio.Core の WaveFileReader が読む。
using NLayer;
using System;
using System.IO;

namespace NAudio.Wave
{
    public class MediaFoundationReader : WaveStream
    {
        private readonly MpegFile mpegFile;
        private readonly WaveFileReader waveFileReader;
        private readonly WaveFormat waveFormat;

        public MediaFoundationReader(string file)
        {
            // Chooses the decoder by extension only: any .mp3 name goes to NLayer and every other
            // file must be a WAV, whereas NAudio's real reader lets Media Foundation detect the
            // format.
            if (Path.GetExtension(file).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                mpegFile = new MpegFile(file);
                waveFormat = new WaveFormat(mpegFile.SampleRate, 16, mpegFile.Channels);
            }
            else
            {
                waveFileReader = new WaveFileReader(file);
                waveFormat = waveFileReader.WaveFormat;
            }
        }

        public override WaveFormat WaveFormat => waveFormat;

        // MpegFile の位置は float のバイト数なので、16bit PCM のバイト数はその半分
        public override long Length => mpegFile != null ? mpegFile.Length / 2 : waveFileReader.Length;

        public override long Position
        {
            get => mpegFile != null ? mpegFile.Position / 2 : waveFileReader.Position;
            set
            {
                if (mpegFile != null)
                {
                    mpegFile.Position = value / BlockAlign * BlockAlign * 2;
                }
                else
                {
                    waveFileReader.Position = value;
                }
            }
        }

        // ReadSamplesInt16 も count を float のバイト数で数え、16bit PCM のバイト数を返す
        public override int Read(byte[] buffer, int offset, int count)
        {
            return mpegFile != null ? mpegFile.ReadSamplesInt16(buffer, offset, count * 2) : waveFileReader.Read(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mpegFile?.Dispose();
                waveFileReader?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
