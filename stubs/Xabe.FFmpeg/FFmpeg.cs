// Part of the Xabe.FFmpeg replacement (see Xabe.FFmpeg.csproj): the conversion API handed on to FFMpegCore.
using System.Globalization;
using System.Text.RegularExpressions;
using FFMpegCore;
using FFMpegCore.Arguments;
using Xabe.FFmpeg.Events;

namespace Xabe.FFmpeg
{
    /// <summary>Where a parameter goes in the ffmpeg command line: before or after the inputs.</summary>
    public enum ParameterPosition
    {
        PreInput,
        PostInput
    }

    /// <summary>Entry point: the folder of the ffmpeg programs and the conversion factory.</summary>
    public static class FFmpeg
    {
        /// <summary>The folder that holds ffmpeg and ffprobe, or null before SetExecutablesPath.</summary>
        public static string ExecutablesPath { get; private set; }

        /// <summary>
        /// Sets the folder of the ffmpeg programs; FFMpegCore looks for them there under their usual names
        /// (ffmpeg, ffprobe, with .exe on Windows).
        /// </summary>
        public static void SetExecutablesPath(string directoryWithFFmpegAndFFprobe, string ffmpegExeName = "ffmpeg", string ffprobeExeName = "ffprobe")
        {
            ExecutablesPath = directoryWithFFmpegAndFFprobe == null ? null : new DirectoryInfo(directoryWithFFmpegAndFFprobe).FullName;
            GlobalFFOptions.Configure(options => options.BinaryFolder = ExecutablesPath ?? string.Empty);
        }

        public static class Conversions
        {
            /// <summary>A new, empty conversion.</summary>
            public static IConversion New() => new Conversion();
        }
    }

    /// <summary>One ffmpeg run built from parameters.</summary>
    public interface IConversion
    {
        event ConversionProgressEventHandler OnProgress;

        IConversion AddParameter(string parameter, ParameterPosition parameterPosition = ParameterPosition.PostInput);

        IConversion SetOverwriteOutput(bool overwrite);

        IConversion SetOutput(string outputPath);

        Task<IConversionResult> Start();

        Task<IConversionResult> Start(CancellationToken cancellationToken);
    }

    public interface IConversionResult
    {
        DateTime StartTime { get; }

        DateTime EndTime { get; }

        TimeSpan Duration { get; }

        string Arguments { get; }
    }

    /// <summary>ffmpeg ended with an error.</summary>
    public class ConversionException : Exception
    {
        public ConversionException(string message, Exception innerException, string inputParameters)
            : base(message, innerException)
        {
            InputParameters = inputParameters;
        }

        public string InputParameters { get; }
    }

    internal sealed class Conversion : IConversion
    {
        private static readonly Regex DurationRegex = new Regex(@"Duration:\s*(\d+):(\d{2}):(\d{2}(?:\.\d+)?)", RegexOptions.Compiled);

        private readonly List<string> preInput = new List<string>();
        private readonly List<string> postInput = new List<string>();
        private bool overwrite;
        private string output;
        private TimeSpan totalLength;

        public event ConversionProgressEventHandler OnProgress;

        public IConversion AddParameter(string parameter, ParameterPosition parameterPosition = ParameterPosition.PostInput)
        {
            (parameterPosition == ParameterPosition.PreInput ? preInput : postInput).Add(parameter);
            return this;
        }

        public IConversion SetOverwriteOutput(bool overwrite)
        {
            this.overwrite = overwrite;
            return this;
        }

        public IConversion SetOutput(string outputPath)
        {
            output = outputPath;
            return this;
        }

        public Task<IConversionResult> Start() => Start(CancellationToken.None);

        /// <summary>
        /// Runs ffmpeg with the parameters in their places (the inputs are among them, e.g. "-i frames_%04d.png")
        /// and the output last. Progress comes from ffmpeg's report: the time written so far against the
        /// "Duration:" ffmpeg prints for the input.
        /// </summary>
        public async Task<IConversionResult> Start(CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(output))
                throw new InvalidOperationException("No output set.");

            var start = DateTime.Now;
            totalLength = TimeSpan.Zero;
            var processor = FFMpegArguments
                .FromInput(new ParameterArgument(string.Join(" ", preInput.Concat(postInput))))
                .OutputToFile(output, overwrite)
                .NotifyOnStandardError(ReadDuration)
                .NotifyOnProgress(ReportProgress)
                .CancellableThrough(cancellationToken);
            var arguments = processor.Arguments;
            try
            {
                await processor.ProcessAsynchronously(true).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                throw new ConversionException(ex.Message, ex, arguments);
            }
            var end = DateTime.Now;
            return new ConversionResult(start, end, arguments);
        }

        private void ReadDuration(string line)
        {
            if (totalLength > TimeSpan.Zero || line == null)
                return;
            var match = DurationRegex.Match(line);
            if (!match.Success)
                return;
            totalLength = new TimeSpan(0, int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture), 0)
                + TimeSpan.FromSeconds(double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture));
        }

        private void ReportProgress(TimeSpan processed)
        {
            OnProgress?.Invoke(this, new ConversionProgressEventArgs(processed, totalLength, 0));
        }

        /// <summary>The parameters as the "input" part of FFMpegCore's command line; nothing to prepare or clean up.</summary>
        private sealed class ParameterArgument : IInputArgument
        {
            public ParameterArgument(string text)
            {
                Text = text;
            }

            public string Text { get; }

            public void Pre(FFOptions options)
            {
            }

            public Task During(CancellationToken cancellationToken = default) => Task.CompletedTask;

            public void Post()
            {
            }
        }

        private sealed class ConversionResult : IConversionResult
        {
            public ConversionResult(DateTime startTime, DateTime endTime, string arguments)
            {
                StartTime = startTime;
                EndTime = endTime;
                Arguments = arguments;
            }

            public DateTime StartTime { get; }

            public DateTime EndTime { get; }

            public TimeSpan Duration => EndTime - StartTime;

            public string Arguments { get; }
        }
    }
}

namespace Xabe.FFmpeg.Events
{
    public delegate void ConversionProgressEventHandler(object sender, ConversionProgressEventArgs args);

    /// <summary>Progress of a conversion: the time written so far of the total length.</summary>
    public class ConversionProgressEventArgs : EventArgs
    {
        public ConversionProgressEventArgs(TimeSpan timeSpan, TimeSpan totalTime, long processId)
        {
            Duration = timeSpan;
            TotalLength = totalTime;
            ProcessId = processId;
        }

        /// <summary>The time of the output written so far.</summary>
        public TimeSpan Duration { get; }

        /// <summary>The length of the input, or zero while ffmpeg has not reported it.</summary>
        public TimeSpan TotalLength { get; }

        public long ProcessId { get; }

        /// <summary>Duration as a percentage of TotalLength; -1 while the total length is unknown.</summary>
        public int Percent => TotalLength > TimeSpan.Zero
            ? (int)(Math.Round(Duration.TotalSeconds / TotalLength.TotalSeconds, 2) * 100)
            : -1;
    }
}
