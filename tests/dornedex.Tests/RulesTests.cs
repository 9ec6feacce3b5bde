/*
 * Exercises the model rules directly, without the phone: the MD5 helper, folding of categories
 * under the lowpanel layout, hiding and image sizing in Categoria, row striping and URL
 * completion. A second class checks font strings on a running page. The striping helper writes
 * process-wide App statics, so the test that uses it resets App.path afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace dornedex.Tests
{
    /// <summary>The rules the jobs rest on, called directly.</summary>
    public class RulesTests
    {
        [Fact]
        public void Md5CoreGivesTheKnownDigests()
        {
            // Digests come back as uppercase hex. The last input is 80 characters long, which is
            // more than one 64-byte block.
            Assert.Equal("D41D8CD98F00B204E9800998ECF8427E", MD5Core.GetHashString(""));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Core.GetHashString("abc"));
            Assert.Equal("57EDF4A22BE3C955AC49DA2E2107B67A", MD5Core.GetHashString(string.Concat(Enumerable.Repeat("1234567890", 8))));
        }

        /// <summary>
        /// Builds a config JSON with the given layout and count categories named C1, C2 and so on,
        /// each with an empty option and no children.
        /// </summary>
        static string Config(string layout, int count)
        {
            return "{\"layout\":\"" + layout + "\",\"categories\":["
                + string.Join(",", Enumerable.Range(1, count).Select(i => "{\"nome\":\"C" + i + "\",\"option\":{},\"child\":[]}")) + "]}";
        }

        [Fact]
        public void LowpanelWithMoreThanFiveCategoriesKeepsFourPlusMore()
        {
            // Under lowpanel, seven categories fold to the first four plus a More entry that holds
            // C5 to C7 as children and has an option of its own. Five categories fit unchanged,
            // and the list layout keeps all seven.
            Configurazione seven = Configurazione.LoadConfig(Config("lowpanel", 7));
            Assert.Equal(new[] { "C1", "C2", "C3", "C4", "More" }, seven.categories.Select(c => c.nome));
            Assert.Equal(new[] { "C5", "C6", "C7" }, seven.categories[4].child.Select(c => c.nome));
            Assert.NotNull(seven.categories[4].option);

            Assert.Equal(new[] { "C1", "C2", "C3", "C4", "C5" }, Configurazione.LoadConfig(Config("lowpanel", 5)).categories.Select(c => c.nome));
            Assert.Equal(7, Configurazione.LoadConfig(Config("list", 7)).categories.Count);
        }

        [Fact]
        public void CategoriaHidesTitleAndDescriptionAndScalesImageSize()
        {
            // Imgsize is scaled: 40 is expected back as 60, while 80 and an unset size both give
            // 90.
            var shown = new Categoria { nome = "N", descrizione = "D", imgsize = 40 };
            Assert.Equal("N", shown.Nome);
            Assert.Equal("D", shown.Descrizione);
            Assert.Equal(60, shown.Imgsize);

            var hidden = new Categoria { nome = "N", descrizione = "D", imgsize = 80, layoutoption = new LayoutOption { hideTitle = 1, hideDescription = 1 } };
            // With the hide flags set to 1, title and description read back as empty strings.
            Assert.Equal("", hidden.Nome);
            Assert.Equal("", hidden.Descrizione);
            Assert.Equal(90, hidden.Imgsize);
            Assert.Equal(90, new Categoria().Imgsize);
        }

        // Whether each of count items in a row of calls gets the parent's colour.
        static bool[] Stripes(string layout, string scheme, int count)
        {
            // The item takes its stripe from the parent placed in App.path, whose layout and
            // scheme decide the pattern, and the grid counter starts at zero.
            App.path = new List<Categoria> { new Categoria { layout = layout, layoutoption = new LayoutOption { bgcolor = "#FF112233", bgalpha = 0.5, bgscheme = scheme } } };
            App.alternateRowColor = true;
            App.alternateRowColorGrid = 0;
            var item = new Categoria();
            // LayoutOption is read once per row on the same item, so the expected arrays show each
            // read advancing the stripe. A non-null result means the row gets the parent's colour.
            return Enumerable.Range(0, count).Select(i => item.LayoutOption != null).ToArray();
        }

        [Fact]
        public void AlternateColoursStripeListRowsAndGridRowsOfTwo()
        {
            // In a list, alternate colours every second row, starting with the second. A grid
            // colours pairs of rows starting with the first, and full colours every row.
            Assert.Equal(new[] { false, true, false, true }, Stripes("list", "alternate", 4));
            Assert.Equal(new[] { true, true, false, false, true, true }, Stripes("grid", "alternate", 6));
            Assert.Equal(new[] { true, true, true }, Stripes("list", "full", 3));
            // The opacity comes from the parent's bgalpha.
            Assert.Equal(0.5, new Categoria().LayoutOption.Opacity);
            // App.path is static and shared, so it is cleared for later tests.
            App.path = null;
        }

        [Fact]
        public void CompleteUrlPrefixesRelativeAddressesWithTheBase()
        {
            // Relative addresses get App.baseURL in front. Addresses with the http, https, tel,
            // sms or mailto schemes are kept as given, and a missing url stays null.
            Assert.Equal(App.baseURL + "pages/site.html", new Opzione { url = "pages/site.html" }.CompleteUrl);
            foreach (string url in new[] { "http://www.example.com/a", "https://www.example.com/a", "tel:+39021234567", "sms:+39021234567", "mailto:a@example.com" })
                Assert.Equal(url, new Opzione { url = url }.CompleteUrl);
            Assert.Null(new Opzione().CompleteUrl);
        }
    }

    /// <summary>The rules that only a page applies, on the phone.</summary>
    public class PageRulesTests : PhoneTest
    {
        [Fact]
        public void FontStringsGiveStyleWeightSizeAndFamily()
        {
            Open("demo");
            phone.Do("select MainListBox 4");
            // header2: "italic bold 24px Segoe WP"; feed title "normal bold 20px Georgia", description "italic normal 14px Georgia".
            var title = phone.Find<TextBlock>("PageTitle");
            // Sizes come out at 1.5 times the pixel value: 24px gives 36, 20px gives 30 and 14px
            // gives 21.
            Assert.Equal(new object[] { FontStyles.Italic, FontWeights.Bold, 36.0, "Segoe WP" }, new object[] { title.FontStyle, title.FontWeight, title.FontSize, title.FontFamily.Source });
            TextBlock[] texts = Visuals.Descendants<TextBlock>(phone.Item("MainListBox", 0)).ToArray();
            Assert.Equal(new object[] { FontStyles.Normal, FontWeights.Bold, 30.0, "Georgia" }, new object[] { texts[0].FontStyle, texts[0].FontWeight, texts[0].FontSize, texts[0].FontFamily.Source });
            Assert.Equal(new object[] { FontStyles.Italic, FontWeights.Normal, 21.0, "Georgia" }, new object[] { texts[1].FontStyle, texts[1].FontWeight, texts[1].FontSize, texts[1].FontFamily.Source });

            // Category description "normal normal medium Arial" (a contact's value): a size keyword keeps the default 15.
            phone.Do("back");
            phone.Do("select MainListBox 9");
            TextBlock value = Visuals.Descendants<TextBlock>(phone.Item("MainListBox", 0)).ElementAt(1);
            // The default 15 is scaled as well, giving 22, while the family is still taken from
            // the string.
            Assert.Equal(new object[] { 22.0, "Arial" }, new object[] { value.FontSize, value.FontFamily.Source });
        }

        [Fact]
        public void FontStringWithFewerThanFourFieldsKeepsTheDefaults()
        {
            using (ServerWith(data =>
            {
                string styles = Path.Combine(data, "apps/demo/styles.json");
                // Drops the style field, so the header font string is left with only three fields.
                File.WriteAllText(styles, File.ReadAllText(styles).Replace("italic bold 24px Segoe WP", "bold 24px Arial"));
            }))
            {
                Open("demo");
                Assert.DoesNotContain("exception", phone.Do("select MainListBox 4"));
                var title = phone.Find<TextBlock>("PageTitle");
                // With too few fields none of them is applied: style and weight stay normal, the
                // family stays Segoe WP and the size is the scaled default 31.5.
                Assert.Equal(new object[] { FontStyles.Normal, FontWeights.Normal, 31.5, "Segoe WP" }, new object[] { title.FontStyle, title.FontWeight, title.FontSize, title.FontFamily.Source });
            }
        }
    }
}
