using Xunit;

[Collection("server")]
public class PCListTests
{
    readonly Host _host;

    public PCListTests(Host host)
    {
        _host = host;
    }

    [Fact]
    public void CountPCListIsZeroWithoutPCs()
    {
        Assert.Equal("0", _host.Text("CountPCList"));
    }
}
