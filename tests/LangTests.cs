/*
 * Scans every C# file under the sibling src folder for Lang calls whose first two arguments are
 * string literals and fails on any category and key pair that the Persian lang.xml lacks. Lines
 * whose trimmed text starts with a slash are skipped, so commented-out calls are not checked.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
	public class LangTests
	{
		/// <summary>
		/// CallerFilePath fills in this source file's path at compile time, so src is found beside
		/// the tests folder whatever the working directory.
		/// </summary>
		static string Src ([CallerFilePath] string here = "")
		{
			return Path.Combine (Path.GetDirectoryName (here), "..", "src");
		}

		[Fact]
		public void EveryLiteralKeyOfTheCodeIsInTheLanguageFile ()
		{
			XDocument lang = XDocument.Load (Path.Combine (Src (), "Resources", "Languages", "Persian", "lang.xml"));
			// Only literal arguments made of word characters, with at most one space around the
			// parenthesis and the comma, are matched; calls built from variables go unchecked.
			Regex call = new Regex ("Lang ?\\( ?\"(\\w+)\" ?, ?\"(\\w+)\" ?[,)]");
			string[] missing = Directory.GetFiles (Src (), "*.cs", SearchOption.AllDirectories)
				.SelectMany (f => File.ReadLines (f).Where (l => !l.TrimStart ().StartsWith ("/")))
				.SelectMany (l => call.Matches (l).Select (m => m.Groups[1].Value + "/" + m.Groups[2].Value))
				.Distinct ()
				.Where (k => !lang.Root.Elements (k.Split ('/')[0]).Elements ().Any (e => (string)e.Attribute ("key") == k.Split ('/')[1]))
				.ToArray ();
			Assert.Empty (missing);
		}
	}
}
