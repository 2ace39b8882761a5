/*
 * Runs the built LorveVel.dll as a separate dotnet process inside a temporary folder, then checks
 * the exit code, the printed text or the files it leaves there. Each test writes a 3-second 440 Hz
 * sine WAV with WriteSine and calls Run with an option number and its arguments. It then reads the
 * result back with Measure, which returns the output format, the length in seconds and a frequency
 * estimated from rising crossings. The MP3 cases chain two runs: option 2 first makes in.mp3, and
 * then the step under test runs. xUnit makes a new instance for each test, so every test gets its
 * own folder, which Dispose deletes.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class ProgramTests : IDisposable
{
    // Main は Environment.Exit で終わるので、ビルドしたプログラムを専用の作業フォルダで動かす (temp.wav もそこに書かれる)
    private readonly string dir = Directory.CreateTempSubdirectory("lorvevel").FullName;

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    private (int ExitCode, string Output) Run(params string[] args)
    {
        // With the working directory set to the test folder, relative names such as in.wav resolve
        // there; only stdout is captured, so the error messages checked below must be printed to
        // stdout.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
        // ArgumentList passes each item as its own argument, so the empty string in the pitch test
        // still reaches the program as an empty argument.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LorveVel.dll"));
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }
        using (var process = Process.Start(start))
        {
            // Reading stdout to the end before WaitForExit keeps the child from blocking on a full
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }

    // 440Hz の正弦波を 3 秒書く
    private void WriteSine(string name, int bits, int channels, int rate)
    {
        // Interleaved floats for 3 seconds; for example, 44100 Hz stereo gives 44100 * 2 * 3 =
        // 264600 values.
        var samples = new float[rate * channels * 3];
        new SignalGenerator(rate, channels) { Frequency = 440, Gain = 0.5 }.Read(samples, 0, samples.Length);
        using (var writer = new WaveFileWriter(Path.Combine(dir, name), new WaveFormat(rate, bits, channels)))
        {
            foreach (var sample in samples)
            {
                if (bits == 8)
                {
                    // 8-bit WAV is unsigned with 128 as zero, so a gain of 0.5 gives bytes from
                    // about 64 to 191.
                    writer.WriteByte((byte)(128 + sample * 127));
                }
                else
                {
                    writer.WriteSample(sample);
                }
            }
        }
    }

    // 出力の形式と秒数と、最初のチャンネルの周波数
    private (WaveFormat Format, double Seconds, double Frequency) Measure(string name)
    {
        using (var reader = new WaveFileReader(Path.Combine(dir, name)))
        {
            var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
            reader.ToSampleProvider().Read(samples, 0, samples.Length);
            // Keeps every Channels-th value starting at index 0, which is the first channel of
            // each interleaved frame.
            var channel = samples.Where((sample, i) => i % reader.WaveFormat.Channels == 0).ToArray();
            // 頭の無音に近い雑音を数えないよう、ピークの 1/5 を越えて上がる交差だけを数える
            float threshold = channel.Max(Math.Abs) / 5;
            var rises = new List<int>();
            // The wave must drop below -threshold before a rise above +threshold counts, so each
            // cycle adds at most one entry even when noise hovers near zero.
            bool low = false;
            for (int i = 0; i < channel.Length; i++)
            {
                if (channel[i] < -threshold)
                {
                    low = true;
                }
                else if (low && channel[i] > threshold)
                {
                    rises.Add(i);
                    low = false;
                }
            }
            // Cycles between the first and last rise divided by the time they span: at 44100 Hz,
            // rises about 100.2 samples apart give about 440 Hz. At least two rises are needed.
            double frequency = (rises.Count - 1) * (double)reader.WaveFormat.SampleRate / (rises[^1] - rises[0]);
            return (reader.WaveFormat, reader.TotalTime.TotalSeconds, frequency);
        }
    }

    [Theory]
    [InlineData("変換元のファイルパスが指定されていません")]
    [InlineData("変換先のファイルパスが指定されていません", "a.wav")]
    [InlineData("ファイルの加工オプションが指定されていません", "a.wav", "b.wav")]
    [InlineData("ファイルの加工オプションが指定されていません", "a.wav", "b.wav", "5", "1.5", "22050", "0.5")]
    public void MissingArgumentIsReported(string message, params string[] args)
    {
        var result = Run(args);

        Assert.Equal(1, result.ExitCode);
        // The last row gives every argument the tempo test passes except its final one, and it
        // still expects the same message.
        Assert.Equal(message, result.Output.Trim());
    }

    [Theory]
    [InlineData(2, 44100)]
    [InlineData(1, 22050)]
    public void FormatConversionDecodesMp3(int channels, int rate)
    {
        WriteSine("in.wav", 16, channels, rate);
        Assert.Equal(0, Run("in.wav", "in.mp3", "2").ExitCode);

        Assert.Equal(0, Run("in.mp3", "out.wav", "1").ExitCode);

        var output = Measure("out.wav");
        Assert.Equal(new WaveFormat(rate, 16, channels), output.Format);
        // The upper bound allows for extra samples that the MP3 round trip can add.
        Assert.InRange(output.Seconds, 3.0, 3.2);
        Assert.InRange(output.Frequency, 435, 445);
    }

    [Fact]
    public void Mp3ConversionWrites192kbpsFrames()
    {
        WriteSine("in.wav", 16, 2, 44100);

        Assert.Equal(0, Run("in.wav", "out.mp3", "2").ExitCode);

        var header = File.ReadAllBytes(Path.Combine(dir, "out.mp3"));
        // MPEG-1 Layer III、ビットレート番号 1011 (192kbps)、サンプリングレート番号 00 (44.1kHz)
        Assert.Equal(new byte[] { 0xFF, 0xFB }, header[..2]);
        // Shifting out the low two bits (padding and private) leaves the 4 bitrate bits and 2
        // sample-rate bits, 0b101100 = 44; this assumes the file starts directly with a frame
        // header.
        Assert.Equal(0b1011_00, header[2] >> 2);
    }

    [Theory]
    [InlineData(8, 1, 8000, "1", "8000")]
    [InlineData(8, 1, 8000, "2", "22050")]
    [InlineData(16, 2, 44100, "1", "16000")]
    public void SamplingChangeGives16BitOfAskedFormat(int bits, int channels, int rate, string outChannels, string outRate)
    {
        WriteSine("in.wav", bits, channels, rate);

        Assert.Equal(0, Run("in.wav", "out.wav", "3", outChannels, outRate).ExitCode);

        var output = Measure("out.wav");
        Assert.Equal(new WaveFormat(int.Parse(outRate), 16, int.Parse(outChannels)), output.Format);
        // Precision 2 compares the values rounded to two decimals, so anything that rounds to 3.00
        // seconds passes.
        Assert.Equal(3.0, output.Seconds, 2);
    }

    [Theory]
    [InlineData("in.wav")]
    [InlineData("in.mp3")]
    public void PitchChangeShiftsSegmentBySemitones(string source)
    {
        WriteSine("in.wav", 16, 2, 44100);
        // The exit code is not checked here; this run only prepares in.mp3 for the second data
        // row.
        Run("in.wav", "in.mp3", "2");

        Assert.Equal(0, Run(source, "out.wav", "4", "7", "", "1", "1.5").ExitCode);

        var output = Measure("out.wav");
        Assert.Equal(new WaveFormat(44100, 16, 2), output.Format);
        Assert.Equal(1.5, output.Seconds, 2);
        // Seven semitones up from 440 Hz is 440 * 2^(7/12), about 659.3 Hz, hence the range 654 to
        // 664.
        Assert.InRange(output.Frequency, 654, 664);
    }

    [Fact]
    public void TempoChangeKeepsPitchAndShortensSegment()
    {
        WriteSine("in.wav", 16, 2, 44100);

        Assert.Equal(0, Run("in.wav", "out.wav", "5", "1.5", "22050", "0.5", "2").ExitCode);

        var output = Measure("out.wav");
        Assert.Equal(new WaveFormat(22050, 16, 2), output.Format);
        // 1.5 倍のテンポで 2 秒が 1.333 秒になり、音高は変わらない
        Assert.Equal(2.0 / 1.5, output.Seconds, 2);
        // The frequency is measured at the new 22050 Hz rate, so 440 here means the resampling
        // kept the pitch too.
        Assert.InRange(output.Frequency, 435, 445);
    }
}
