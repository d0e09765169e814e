/*
 * Exposes a single public string constant, GIT_SHA, for other code to read.
 */
namespace Quanorix.API
{
    public class GITInfo
    {
        public const string GIT_SHA = "Assist_2.6.3-1-g2604869";
    }
}
