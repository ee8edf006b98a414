using Xunit;

public class SmokeTests
{
    [Fact]
    public void Launch_reaches_main_with_a_new_game()
    {
        using var g = new Play();
        Assert.Equal("0", g.Text("Canvas/TopBar/Gold"));
    }
}
