/*
 * Exposes the directory that contains the running assembly as AppPath.
 */
using System.Reflection;
using System.IO;

namespace Wikiexe
{
	public class Paths
	{
		public string AppPath = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;

		public Paths()
		{
		}
	}
}
