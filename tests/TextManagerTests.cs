/*
 * Checks the text manager and two of its readers against files in the Resources folder beside the
 * test assembly. The languages are read from those files and text is looked up by label.
 * DefineIdFile reads #define lines into name-to-number pairs. FontSubst picks a substitute font
 * name and size for each language from XML rules. The SceneTest constructor resets the text
 * manager before each test, so a language set in one test never carries over into another.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MelviFen.Tools.Unity;

namespace MelviFen.Unity.Tests
{
    public class TextManagerTests : SceneTest
    {
        [Fact]
        public void TheTextManagerListsLanguagesAndGivesTextsInTheCurrentOne()
        {
            // The language order is en, then fr; the first language is current until SetLanguage
            // is called.
            Assert.Equal(new[] { "en", "fr" }, UTextManager.Languages.Select(l => l.code2));
            Assert.Equal("Hello world", UTextManager.GetText("title"));

            UTextManager.SetLanguage("fr");
            Assert.Equal("Français", UTextManager.CurrentLanguage.name);
            Assert.Equal("Bonjour le monde", UTextManager.GetText("title"));

            UTextManager.Reset();
            Assert.Equal("Hello world", UTextManager.GetText("title"));
        }

        [Fact]
        public void TheTxtPrefixIsTriedFirstThenTheBareLabel()
        {
            // ids TXT_PLAY 1 ("Play") and PLAY 2 ("Start")
            Assert.Equal("Play", UTextManager.GetText("play"));
            // A label that already carries the TXT_ prefix still resolves.
            Assert.Equal("Hello world", UTextManager.GetText("TXT_TITLE"));
            // A label with no match gives an empty string, not null.
            Assert.Equal("", UTextManager.GetText("missing"));
        }

        /// <summary>
        /// 65537 = 1 × 65536 + 1: the high half, 1, picks the pack, and the low half, 1, picks the
        /// second string in it, after the one with no id.
        /// </summary>
        [Fact]
        public void AnIdPlacesItsStringByPackAndPosition()
        {
            // TXT_QUIT 65537: pack 1, after a string that has no id
            Assert.Equal("Quit", UTextManager.GetText("quit"));
        }

        [Fact]
        public void AnUnknownLanguageCodeIsIgnored()
        {
            UTextManager.SetLanguage("fr");
            // "de" is not in the language list, so French stays current.
            UTextManager.SetLanguage("de");

            Assert.Equal("fr", UTextManager.CurrentLanguage.code2);
            Assert.Equal("Bonjour le monde", UTextManager.GetText("title"));
        }

        [Fact]
        public void ADefineFileSkipsADuplicateNameAndAValueTooLargeAndReadsPastAComment()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Tests");
            Directory.CreateDirectory(dir);
            // The file is written as Ids.h.txt and loaded as "Tests/Ids.h", because the lookup
            // drops the last extension. 99999999999 is larger than int.MaxValue (2147483647), so B
            // is skipped; the second A is a duplicate; and the // comment does not stop C from
            // being read.
            File.WriteAllText(Path.Combine(dir, "Ids.h.txt"),
                "#define A 1 // first\n#define A 2\n#define B 99999999999\n#define C 3\n");
            DefineIdFile ids = new DefineIdFile();

            Assert.True(ids.Load("Tests/Ids.h"));
            Assert.Equal(1, ids["A"]);
            Assert.False(ids.ContainsKey("B"));
            Assert.Equal(3, ids["C"]);
        }

        [Fact]
        public void FontSubstReadsItsRulesFromTheResource()
        {
            FontSubst subst = new FontSubst();
            Assert.True(subst.Load("Font/FontSubst"));

            string name;
            int size;
            Assert.True(subst.DoSubst("fr", "Title", 10, out name, out size));
            Assert.Equal("TitleFr", name);
            Assert.Equal(12, size);
        }

        [Fact]
        public void FontSubstTriesTheExactSizeThenSizeZeroThenTheFallback()
        {
            // The fallback rule comes first in the XML, yet Body 12 matches its exact rule. Body
            // 10 falls to the size-0 rule, which has no substSize and so keeps 10. Title has no
            // rule and takes the fallback at 14.
            FontSubst subst = new FontSubst(Encoding.UTF8.GetBytes(
                "<fonts><lang name=\"fr\">" +
                "<font substName=\"Fallback\" substSize=\"14\"/>" +
                "<font name=\"Body\" size=\"0\" substName=\"BodyAny\"/>" +
                "<font name=\"Body\" size=\"12\" substName=\"Body12\" substSize=\"13\"/>" +
                "</lang><lang name=\"de\"/></fonts>"));
            string name;
            int size;

            Assert.True(subst.DoSubst("fr", "Body", 12, out name, out size));
            Assert.Equal(("Body12", 13), (name, size));
            Assert.True(subst.DoSubst("fr", "Body", 10, out name, out size));
            Assert.Equal(("BodyAny", 10), (name, size));
            Assert.True(subst.DoSubst("fr", "Title", 10, out name, out size));
            Assert.Equal(("Fallback", 14), (name, size));

            // With no matching lang, DoSubst returns false and outputs the requested name and size
            // unchanged; a lang element with no rules ("de") also gives false.
            Assert.False(subst.DoSubst("it", "Body", 12, out name, out size));
            Assert.Equal(("Body", 12), (name, size));
            Assert.False(subst.DoSubst("de", "Body", 12, out name, out size));
        }

        [Fact]
        public void FontSubstRefusesXmlThatDoesNotParse()
        {
            // XML that fails to parse makes Load return false instead of throwing.
            Assert.False(new FontSubst().Load(Encoding.UTF8.GetBytes("<fonts><lang")));
        }
    }
}
