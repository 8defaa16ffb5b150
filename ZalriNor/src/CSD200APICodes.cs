/*
 * Holds shared constants: result and timeout codes, the default capture timeout, and the minimum
 * match score.
 */
namespace ZalriNor
{
    public class CSD200APICodes
    {
        public static int SUCCESS = 0;
        public static int ERROR_TIMEOUT = -5555;
        public static int CAPTURE_TIMEOUT_MILLISECONDS = 30000;
        public static double MIN_MATCHSCORE = 10000.0;
    }
}
