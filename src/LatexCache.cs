/*
 * Stores rendered PNGs on disk in a mathcache folder under the temp directory, one file per TeX
 * string, named by its hash. Add creates the folder when needed. Get reads the file and throws if
 * it is missing, so callers check ContainsKey first. Clear deletes the PNGs and removes the folder
 * only if no other files are left in it.
 */
using System;

namespace Wikiexe
{
    public class LatexCache
    {
        private string GetLatexCacheDirectory()
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mathcache");
        }

        public bool ContainsKey(string tex)
        {
            if (!System.IO.Directory.Exists(GetLatexCacheDirectory()))
                return false;
            return System.IO.File.Exists(TexFile(tex));
        }

        private string TexFile(string tex)
        {
            // The file name is the MD5 hex of the TeX plus ".png", so the same TeX string always
            // maps to the same 36-character name.
            return System.IO.Path.Combine(GetLatexCacheDirectory(), Utils.HashString(tex) + ".png");
        }

        public void Add(string tex, Byte[] png)
        {
            string directory = GetLatexCacheDirectory();
            if (!System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);
            System.IO.File.WriteAllBytes(TexFile(tex), png);
        }

        public byte[] Get(string tex)
        { return System.IO.File.ReadAllBytes(TexFile(tex)); }

        public void Clear()
        {
            if (!System.IO.Directory.Exists(GetLatexCacheDirectory()))
                return;
            foreach (string file in System.IO.Directory.GetFiles(GetLatexCacheDirectory()))
            {
                if (file.EndsWith(".png"))
                    System.IO.File.Delete(file);
            }
            if (System.IO.Directory.GetFiles(GetLatexCacheDirectory()).Length == 0)
                System.IO.Directory.Delete(GetLatexCacheDirectory());
        }
    }
}
