/*
 * Server settings with their defaults; the kernel serves ILocalhostOnly from this class.
 */
namespace Wikiexe
{
    public class Configuration : ILocalhostOnly
    {
        public bool LocalhostOnly { get; set; } = true;
        public bool ImageLinks = true;
        public bool EnableUploads = true;
        public bool EnableWikiXslt = true;
        public string XsltFile = "wiki.xsl";
    }
}
