/*
 * Checks that setting JalvirelDebug.logLevel writes its number to the JalvirelLogLevel PlayerPrefs
 * key, and that a log call is printed to the captured console only when the level admits its type.
 */
using Jalvirel;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class LoggingTests : EngineTest
    {
        [Fact]
        public void LogLevelIsKeptInPlayerPrefsAndGatesEachType()
        {
            JalvirelDebug.logLevel = JalvirelDebug.LogLevel.Verbose;
            JalvirelDebug.LogVerbose("detail");
            Assert.Equal(15, PlayerPrefs.GetInt("JalvirelLogLevel"));
            Assert.Contains("Jalvirel: detail", Log);

            JalvirelDebug.logLevel = JalvirelDebug.LogLevel.Errors;
            JalvirelDebug.LogWarning("quiet");
            JalvirelDebug.LogError("loud");
            Assert.Equal(1, PlayerPrefs.GetInt("JalvirelLogLevel"));
            Assert.DoesNotContain("quiet", Log);
            Assert.Contains("Jalvirel: loud", Log);
            // The level is put back so that tests run after this one still see messages and
            // warnings.
            JalvirelDebug.logLevel = JalvirelDebug.LogLevel.ErrorsWarningsAndMessages;
        }
    }
}
