/*
 * Checks that a new SandwichTopLevelForm has an icon 16 pixels wide.
 */
using Lorvalor.Platform.Sandwich.Forms;
using Xunit;

namespace Lorvalor.Platform.Sandwich.Tests
{
    public class SandwichTopLevelFormTests
    {
        [Fact]
        public void TheFormTakesItsIconFromItsResources()
        {
            using (var form = new SandwichTopLevelForm())
            {
                Assert.Equal(16, form.Icon.Width);
            }
        }
    }
}
