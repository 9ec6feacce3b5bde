/*
 * Walks nested categories. Each child page lays out its own number of grid columns, and both the
 * hardware back and the page's back button pop one level off the path.
 */
using Xunit;

namespace dornedex.Tests
{
    public class SubCategoriesTests : PhoneTest
    {
        [Fact]
        public void ChildrenOpenInTheirLayoutAndBothBacksPopThePath()
        {
            Open("demo");
            string screen = phone.Do("select MainListBox 10");
            Assert.Contains("text PageTitle: Layouts", screen);
            Assert.Contains("list MainListBox: 8 items", screen);
            // Layouts shows two columns, so item 2 wraps to column 0 of row 1.
            Assert.Contains("item 1 (col 1, row 0):", screen);

            screen = phone.Do("select MainListBox 0");
            Assert.Contains("text PageTitle: Grid 3", screen);
            // Grid 3 puts three items in a row and Grid 4 four, so items 2 and 3 are the last ones
            // on the first row.
            Assert.Contains("item 2 (col 2, row 0):", screen);

            screen = phone.Do("back");
            Assert.Contains("text PageTitle: Layouts", screen);
            Assert.Contains("item 2 (col 0, row 1):", screen);

            screen = phone.Do("select MainListBox 1");
            Assert.Contains("text PageTitle: Grid 4", screen);
            Assert.Contains("item 3 (col 3, row 0):", screen);

            // The on-screen back button has to pop the path just as the hardware back does,
            // bringing back the two-column Layouts grid.
            screen = phone.Do("tap BackButton");
            Assert.Contains("text PageTitle: Layouts", screen);
            Assert.Contains("item 2 (col 0, row 1):", screen);

            // An entry with neither an option nor children (an empty array) does nothing.
            phone.Do("select MainListBox 4");
            // Selecting entry 4 changed nothing, so this selection still lands on the third child
            // of Layouts.
            screen = phone.Do("select MainListBox 2");
            Assert.DoesNotContain("exception", screen);
            Assert.Contains("text PageTitle: Plain list", screen);
            Assert.Contains("text PageTitle: Layouts", phone.Do("back"));
            // Two backs from Plain list reach the main page, so the empty selection left no extra
            // entry on the path.
            Assert.StartsWith("=== MainPage", phone.Do("back"));
        }
    }
}
