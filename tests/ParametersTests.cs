using System.Xml;
using Parameters;
using Xunit;

public class ParametersTests
{
    [Fact]
    public void EnumFilterFormOpensOnItsArgs()
    {
        var args = new EnumFilterArgs();
        args.Values.Add(new EnumValue("a", "A"));
        args.Mode = EnumFilterMode.Inclusive;
        using (var form = new EnumFilterForm(args))
            Assert.NotNull(form);
    }
}
