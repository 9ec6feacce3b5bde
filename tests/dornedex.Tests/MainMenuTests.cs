/*
 * Checks the main menu: a two-column grid with alternating row fills, the title and content panel
 * colours, the banner image, the info page, a disabled entry and an empty one. Helpers read a
 * cell's background out of the visual tree as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xunit;

namespace dornedex.Tests
{
    public class MainMenuTests : PhoneTest
    {
        [Fact]
        public void GridOfTwoColumnsWithAlternateRowsStylesInfoTextAndADisabledEntry()
        {
            string screen = Open("demo");
            Assert.Contains("item 1 (col 1, row 0):", screen);
            Assert.Contains("item 2 (col 0, row 1):", screen);
            Assert.Contains("item 11 (col 1, row 5):", screen);
            // Row 0 (cells 0 and 1) is filled, row 1 (cells 2 and 3) has no solid colour brush,
            // and cell 4 starts row 2, which is filled again.
            Assert.Equal(new[] { "#FF1E4E79 0.3", "#FF1E4E79 0.3", null, null, "#FF1E4E79 0.3" },
                new[] { Stripe(0), Stripe(1), Stripe(2), Stripe(3), Stripe(4) });
            Assert.Equal("#FF1E4E79 0.9", Fill(phone.Find<Panel>("TitlePanel").Background));
            Assert.Equal("#FFF5F5F5 1", Fill(phone.Find<Panel>("ContentPanel").Background));
            Assert.Contains("image BannerImage: http://www.mobileplatform.example/images/banner/demo.png", screen);

            screen = phone.Do("tap InfoButton");
            Assert.Contains("text InfoText: Demo app of the stand-in platform server", screen);
            screen = phone.Do("back");
            Assert.StartsWith("=== MainPage", screen);
            Assert.DoesNotContain("InfoText", screen);

            // Entry 11 is disabled: selecting it stays on the main page and asks for nothing.
            screen = phone.Do("select MainListBox 11");
            Assert.StartsWith("=== MainPage", screen);
            Assert.DoesNotContain("asked:", screen);

            // Neither an option nor children (an empty array): nothing happens either.
            screen = phone.Do("select MainListBox 12");
            Assert.StartsWith("=== MainPage", screen);
            Assert.DoesNotContain("exception", screen);

            // The browser opened for a site leaves no entry behind: the cells keep the app's colours.
            Assert.Contains("asked: WebBrowserTask", phone.Do("select MainListBox 8"));
            // Rotation redraws the list, so the check only needs the fill to appear somewhere in
            // the first four cells.
            phone.Do("rotate");
            Assert.Contains("#FF1E4E79 0.3", new[] { Stripe(0), Stripe(1), Stripe(2), Stripe(3) });
        }

        /// <summary>The background of item i's cell on the main list, as "colour opacity".</summary>
        string Stripe(int i)
        {
            return Fill(Cell(phone.Item("MainListBox", i)).Background);
        }

        static Grid Cell(DependencyObject d)
        {
            // Returns the first Grid named ListGrid found depth first, or null when the subtree
            // has none.
            if (d is Grid g && g.Name == "ListGrid") return g;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                Grid found = Cell(VisualTreeHelper.GetChild(d, i));
                if (found != null) return found;
            }
            return null;
        }

        static string Fill(Brush brush)
        {
            // Color prints as #AARRGGBB, and the invariant culture keeps 0.3 from turning into
            // 0,3; any brush that is not a SolidColorBrush, or a null brush, gives null.
            return brush is SolidColorBrush b ? b.Color + " " + b.Opacity.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
        }
    }
}
