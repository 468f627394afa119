/*
 * Checks how CommandLineParser reads the export verb into ExportOptions: passed values, defaults
 * for options left out, an explicit false for SingleFile, and NotParsed for an empty argument
 * list.
 */
using CommandLine;
using Xunit;

namespace Voicehandler.Tests
{
    public class ExportOptionsTests
    {
        [Fact]
        public void ExportVerbParsesAsApplicationStartupCallsIt()
        {
            ExportOptions parsed = null;
            Parser.Default.ParseArguments<ExportOptions>(new[] { "export", "--sourceFolder", "s", "--destFolder", "d", "--characters", "a,b", "--stats" })
                .WithParsed(opts => parsed = opts);

            Assert.NotNull(parsed);
            Assert.Equal("s", parsed.SourceFolder);
            Assert.Equal("d", parsed.DestFolder);
            // The comma-separated --characters value comes back as two separate entries.
            Assert.Equal(new[] { "a", "b" }, parsed.Characters);
            Assert.True(parsed.Stats);
            // AudioStatus, TextStatus and SingleFile were not passed, so these are their defaults.
            Assert.Equal("TRFM", parsed.AudioStatus);
            Assert.Equal("PWRS", parsed.TextStatus);
            Assert.True(parsed.SingleFile);
        }

        [Fact]
        public void SingleFileCanBeTurnedOffForOneWorkbookPerFile()
        {
            ExportOptions parsed = null;
            // SingleFile takes an explicit value, so "false" here overrides its default of true.
            Parser.Default.ParseArguments<ExportOptions>(new[] { "export", "--sourceFolder", "s", "--destFolder", "d", "--singleFile", "false" })
                .WithParsed(opts => parsed = opts);

            Assert.NotNull(parsed);
            Assert.False(parsed.SingleFile);
        }

        [Fact]
        public void NoArgumentsIsNotParsedSoThePlainStartGoesOn()
        {
            ParserResult<ExportOptions> result = Parser.Default.ParseArguments<ExportOptions>(new string[0]);
            Assert.Equal(ParserResultType.NotParsed, result.Tag);
        }
    }
}
