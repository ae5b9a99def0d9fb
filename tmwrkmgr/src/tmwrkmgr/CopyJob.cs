/*
 * Pairs a source string with a destination string as one copy job.
 */
namespace tmwrkmgr
{
    internal class CopyJob
    {
        public CopyJob(string s, string d)
        {
            source = s;
            dest = d;
        }
        public string source;
        public string dest;
    }
}
