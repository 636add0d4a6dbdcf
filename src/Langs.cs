/*
 * Holds two language definitions, langen and langpl, and langsLocalFirst yields them in that
 * order. last returns the first element yielded, which is langen, not the final one.
 */
using System.Collections.Generic;

namespace Wikiexe
{
    public class Langs
    {
		Lang langen = new Lang();
		LangPl langpl = new LangPl();

        //od tych lokalnych najdalsze
        public IEnumerable<Lang> langsLocalFirst
        {
            get
            {
                yield return langen;
                yield return langpl;
            }
        }

        public Lang last
        {
            get
            {
                var f = langsLocalFirst.GetEnumerator();
                f.MoveNext();
                return f.Current;
            }
        }
    }
}
