/*
 * Checks that SetPropertyCommand converts its string Value to the int type of the named property
 * when it writes it. A property name the target lacks is expected to change nothing and to throw
 * nothing.
 */
using RalteRix.Presentation.Commands;
using Xunit;

namespace Tests.RalteRix
{
    public class SetPropertyCommandTests
    {
        private class Target
        {
            public int Count { get; set; }
        }

        [Fact]
        public void Execute_SetsNamedPropertyConvertingTheValue_AndIgnoresUnknownNames()
        {
            var target = new Target();
            new SetPropertyCommand { TargetObject = target, PropertyName = "Count", Value = "42" }.Execute(null);
            Assert.Equal(42, target.Count);

            new SetPropertyCommand { TargetObject = target, PropertyName = "Missing", Value = "7" }.Execute(null);
            Assert.Equal(42, target.Count);
        }
    }
}
