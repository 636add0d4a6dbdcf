/*
 * Plain data carriers: one revision's metadata, the wiki actions, and the opening and closing tags
 * of a preformatted block.
 */
using System;

namespace Wikiexe
{
    public class RevisionInfo
    {
        public DateTime timestamp;
        public string contributor_name;
        public string summary;
        public bool minor;
        public string pagename;
    }

    public enum WikiAction { View, Discuss, Edit, History }

    public static class SpecialStrings
    {
        public const string prestart = "<pre>";
        public const string preend = "</pre>";
    }
}
