/*
 * Checks that MessageDialogModel shows a button whose text is empty and hides it only when the
 * text is null.
 */
using Xunit;

namespace SetupLib.Tests
{
    public class MessageDialogModelTests
    {
        [Fact]
        public void OnlyANullButtonTextHidesItsButton()
        {
            var model = new MessageDialogModel(new DialogParameter { PositiveBtnText = "", NegativeBtnText = null });

            Assert.True(model.PropIsShowPositiveBtn);
            Assert.False(model.PropIsShowNegativeBtn);
        }
    }
}
