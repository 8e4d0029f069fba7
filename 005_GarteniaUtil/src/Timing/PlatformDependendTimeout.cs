/*
 * Scales a timeout by a factor read from an environment variable each time a timeout is created. A
 * missing or unparsable value means a factor of 1. The factor is parsed with invariant culture, so
 * "2.5" turns 1000 ms into 2500 ms.
 */
namespace Gartenia.Util.Timing
{
    public class PlatformDependendTimeout
    {
        public const string TIMEOUT_FACTOR_ENV_VAR_NAME = "GARTENIA_DOTNET_PLATFORM_TIMEOUT_FACTOR";

        private double timeout;

        public static PlatformDependendTimeout FromMilliseconds(int milliseconds)
        {
            return new PlatformDependendTimeout { timeout = milliseconds * Factor() };
        }

        public static PlatformDependendTimeout FromTimeSpan(TimeSpan timeSpan)
        {
            return new PlatformDependendTimeout { timeout = (timeSpan * Factor()).TotalMilliseconds };
        }

        public int AsMilliseconds()
        {
            // Convert.ToInt32 rounds half to even and throws OverflowException outside int range.
            // Negative results are clamped to 0.
            return Math.Max(0, Convert.ToInt32(this.timeout));
        }

        public TimeSpan AsTimeSpan()
        {
            return TimeSpan.FromMilliseconds(this.timeout);
        }

		private static double Factor()
		{
            return double.TryParse(Environment.GetEnvironmentVariable(TIMEOUT_FACTOR_ENV_VAR_NAME) ?? "1", System.Globalization.NumberFormatInfo.InvariantInfo, out double factor) ? factor : 1;
        }
    }
}
