/*
 * Runs a one-shot command-line audio tool that takes a source path, a destination path and a mode
 * number, and writes one processed file. It starts Media Foundation and then branches on the mode:
 * 1 decodes any readable file to WAV, 2 encodes WAV to MP3, 3 changes channels and sample rate, 4
 * shifts pitch by semitones over a time window, and 5 changes tempo over a time window. Modes 3
 * and 5 can pass audio through an intermediate "temp.wav" in the working directory. The process
 * exits with code 1 on a missing argument or on a caught processing error, and with 0 otherwise.
 */
using NAudio.MediaFoundation;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;

class Program
{
    /// <summary>
    /// Arguments are positional: args[0] is the source, args[1] the destination, args[2] the mode,
    /// and args[3] to args[6] hold mode-specific numbers that each branch checks before use.
    /// </summary>
    static void Main(string[] args)
    {
        // Each check treats a missing argument and an empty string the same way: it prints a
        // message and ends the process with code 1, so nothing after it runs.
        if (args.Length <= 0 || args[0].Length == 0)
        {
            Console.WriteLine("変換元のファイルパスが指定されていません");
            System.Environment.Exit(1);
        }
        if (args.Length <= 1 || args[1].Length == 0)
        {
            Console.WriteLine("変換先のファイルパスが指定されていません");
            System.Environment.Exit(1);
        }

        if (args.Length <= 2 || args[2].Length == 0)
        {
            Console.WriteLine("ファイルの加工オプションが指定されていません");
            System.Environment.Exit(1);
        }

        // Startup runs once, before any branch, because the Media Foundation reader, encoder and
        // resampler used in modes 1, 2, 3 and 5 need it.
        MediaFoundationApi.Startup();

        switch (args[2])
        {
            case "1":
                // フォーマット変換
                {
                    try
                    {
                        // MediaFoundationReader decodes any container and codec that Media
                        // Foundation supports, and the WAV file is written in the reader's decoded
                        // PCM format.
                        using (var reader = new MediaFoundationReader(args[0]))
                        {
                            WaveFileWriter.CreateWaveFile(args[1], reader);
                        }
                    }
                    catch
                    {
                        System.Environment.Exit(1);
                    }
                    break;
                }
            case "2":
                // MP3変換
                {
                    using (var reader = new WaveFileReader(args[0]))
                    {
                        try
                        {
                            // The bit rate is 192000 bits per second, which is 192 kbps.
                            MediaFoundationEncoder.EncodeToMp3(reader, args[1], 192000);
                        }
                        catch
                        {
                            System.Environment.Exit(1);
                        }
                    }
                    break;
                }
            case "3":
                // サンプリング設定変更
                {
                    // Mode 3 reads args[3] as the target channel count and args[4] as the target
                    // sample rate.
                    if (args.Length <= 3 || args[3].Length == 0)
                    {
                        Console.WriteLine("ファイルの加工オプションが指定されていません");
                        System.Environment.Exit(1);
                    }
                    if (args.Length <= 4 || args[4].Length == 0)
                    {
                        Console.WriteLine("ファイルの加工オプションが指定されていません");
                        System.Environment.Exit(1);
                    }
                    using (var reader = new WaveFileReader(args[0]))
                    {
                        // flag picks the path: 0 for a source that is not 8-bit, 1 for 8-bit with
                        // matching channels and rate, and 2 for 8-bit with either one different.
                        // For example, an 8-bit mono 22050 Hz source with args "2" and "44100"
                        // gives flag 2.
                        int flag = 0;
                        if (reader.WaveFormat.BitsPerSample == 8)
                        {
                            flag = 1;
                            if (reader.WaveFormat.Channels != int.Parse(args[3]))
                            {
                                flag = 2;
                            }
                            if (reader.WaveFormat.SampleRate != int.Parse(args[4]))
                            {
                                flag = 2;
                            }
                        }

                        switch (flag)
                        {
                            // 8bitでチャンネル数とサンプリングレートが同じ場合
                            case 1:
                                try
                                {
                                    // Channels and rate already match the source here, so only the
                                    // bit depth changes, from 8 to 16.
                                    var outFormat = new WaveFormat(int.Parse(args[4]), 16, int.Parse(args[3]));
                                    using (var conversionStream = new WaveFormatConversionStream(outFormat, reader)) WaveFileWriter.CreateWaveFile(args[1], conversionStream);
                                }
                                catch
                                {
                                    System.Environment.Exit(1);
                                }
                                break;
                            // 8bitでチャンネル数かサンプリングレートが異なる場合
                            case 2:
                                WaveFormat temp;
                                try
                                {
                                    // Step one of flag 2 widens the samples to 16-bit but keeps
                                    // the source rate and channels, and writes the result to
                                    // "temp.wav".
                                    temp = new WaveFormat(reader.WaveFormat.SampleRate, 16, reader.WaveFormat.Channels);
                                    using (var conversionStream = new WaveFormatConversionStream(temp, reader)) WaveFileWriter.CreateWaveFile("temp.wav", conversionStream);
                                }
                                catch
                                {
                                    System.Environment.Exit(1);
                                }

                                // Step two reads "temp.wav" back. With the example above, a 16-bit
                                // mono 22050 Hz temp file goes in.
                                using (var reader_temp = new WaveFileReader("temp.wav"))
                                {
                                    try
                                    {
                                        // WaveFormat(rate, channels) means 16-bit PCM, so the
                                        // example comes out as 16-bit stereo 44100 Hz.
                                        using (var resampler = new MediaFoundationResampler(reader_temp, new WaveFormat(int.Parse(args[4]), int.Parse(args[3]))))
                                        {
                                            WaveFileWriter.CreateWaveFile(args[1], resampler);
                                        }
                                    }
                                    catch
                                    {
                                        System.Environment.Exit(1);
                                    }
                                }
                                break;
                            default:
                                // Sources that are not 8-bit go straight to the resampler with no
                                // temp file. The output is 16-bit PCM at the requested rate and
                                // channel count.
                                WaveFormat outFormat_default = new WaveFormat(int.Parse(args[4]), int.Parse(args[3]));

                                try
                                {
                                    using (var resampler = new MediaFoundationResampler(reader, outFormat_default))
                                    {
                                        WaveFileWriter.CreateWaveFile(args[1], resampler);
                                    }
                                }
                                catch
                                {
                                    System.Environment.Exit(1);
                                }
                                break;
                        }
                        break;
                    }
                }
            case "4":
                // 音高変更
                if (args.Length <= 3 || args[3].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                // Mode 4 reads args[3] as a semitone offset, args[5] as the start time in seconds
                // and args[6] as the length in seconds. It does not read args[4].
                if (args.Length <= 5 || args[5].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                if (args.Length <= 6 || args[6].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                // AudioFileReader gives floating-point samples, which the pitch shifter and Take
                // need.
                using (var reader_AudioFile = new AudioFileReader(args[0]))
                {
                    // base_pitch is the equal-tempered semitone ratio, the twelfth root of 2,
                    // about 1.0595.
                    double base_pitch = Math.Pow(2, 1.0 / 12.0);
                    // Mag stays 1.0 for any offset not listed below, such as "0" or "13", so the
                    // pitch is left unchanged.
                    double Mag = 1.0;
                    // Offset n gives Mag = base_pitch to the power n, and ±12 is written exactly
                    // as 2 or 1/2. For example, "3" gives about 1.189, and "-1" gives about 0.944.
                    switch (args[3])
                    {
                        case "-12":
                            Mag = 1.0 / 2.0;
                            break;
                        case "-11":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-10":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-9":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-8":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-7":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-6":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-5":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-4":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch * base_pitch);
                            break;
                        case "-3":
                            Mag = 1.0 / (base_pitch * base_pitch * base_pitch);
                            break;
                        case "-2":
                            Mag = 1.0 / (base_pitch * base_pitch);
                            break;
                        case "-1":
                            Mag = 1.0 / base_pitch;
                            break;
                        case "1":
                            Mag = 1.0 * base_pitch;
                            break;
                        case "2":
                            Mag = base_pitch * base_pitch;
                            break;
                        case "3":
                            Mag = base_pitch * base_pitch * base_pitch;
                            break;
                        case "4":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "5":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "6":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "7":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "8":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "9":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "10":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "11":
                            Mag = base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch * base_pitch;
                            break;
                        case "12":
                            Mag = 2.0;
                            break;
                    }
                    // Seeking before Take makes the window start at args[5] seconds in the source.
                    reader_AudioFile.CurrentTime = TimeSpan.FromSeconds(double.Parse(args[5]));
                    // Take stops the stream after args[6] seconds, counted from the seek position.
                    var shifter = new SmbPitchShiftingSampleProvider(reader_AudioFile.Take(TimeSpan.FromSeconds(double.Parse(args[6]))));
                    shifter.PitchFactor = (float)Mag;
                    // CreateWaveFile16 writes the floating-point shifter output as 16-bit PCM.
                    WaveFileWriter.CreateWaveFile16(args[1], shifter);
                }
                break;
            case "5":
                // テンポ変更
                if (args.Length <= 3 || args[3].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                if (args.Length <= 4 || args[4].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                // Mode 5 reads args[3] as the tempo factor, args[4] as the output sample rate, and
                // args[5] and args[6] as the start time and length in seconds.
                if (args.Length <= 5 || args[5].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                if (args.Length <= 6 || args[6].Length == 0)
                {
                    Console.WriteLine("ファイルの加工オプションが指定されていません");
                    System.Environment.Exit(1);
                }
                using (var reader_AudioFile = new AudioFileReader(args[0]))
                {
                    // The window is cut the same way as in mode 4: seek to args[5] seconds, then
                    // take args[6] seconds.
                    reader_AudioFile.CurrentTime = TimeSpan.FromSeconds(double.Parse(args[5]));
                    var shifter = new SmbPitchShiftingSampleProvider(reader_AudioFile.Take(TimeSpan.FromSeconds(double.Parse(args[6]))));
                    // 倍率で速く再生すると音高も倍率で上がるので、先に倍率の逆数で下げておく
                    shifter.PitchFactor = 1 / float.Parse(args[3]);
                    // The pitch-corrected window is stored in "temp.wav" so that the second stage
                    // can reinterpret its sample rate.
                    WaveFileWriter.CreateWaveFile16("temp.wav", shifter);
                }
                // Reopening the file with AudioFileReader turns the 16-bit data back into
                // floating-point samples. That matches the IEEE float format that
                // RawSourceWaveStream claims below.
                using (var reader_AudioFile = new AudioFileReader("temp.wav"))
                {
                    // The output keeps the channel count of the temp file and takes its rate from
                    // args[4]. The bit depth is 16-bit PCM.
                    var outFormat = new WaveFormat(int.Parse(args[4]), reader_AudioFile.WaveFormat.Channels);
                    try
                    {
                        // サンプリングレートを倍率倍にしたものとして読み、テンポを変える
                        using (var resampler = new MediaFoundationResampler(new RawSourceWaveStream(reader_AudioFile, WaveFormat.CreateIeeeFloatWaveFormat((int)(reader_AudioFile.WaveFormat.SampleRate * float.Parse(args[3])), reader_AudioFile.WaveFormat.Channels)), outFormat))
                        {
                            WaveFileWriter.CreateWaveFile(args[1], resampler);
                        }
                    }
                    catch
                    {
                        System.Environment.Exit(1);
                    }
                }
                break;
        }
        // This is reached after any mode, and also when the mode string matches none of the cases.
        // The exit code is then 0 and no file is written. For factor 2 at 44100 Hz in mode 5, the
        // pitch was first shifted by 0.5 and the samples were then read as 88200 Hz. This halves
        // the duration and raises the pitch back to the original.
        System.Environment.Exit(0);
    }
}
