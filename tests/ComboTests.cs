using UnityEngine;
using Xunit;

public class ComboTests : GameTest
{
    [Fact]
    public void FourHitsMakeTenWorthThirteenAndTheMultiplierStopsAtThree()
    {
        ComboManager combo = Find<ComboManager>();
        for (int i = 0; i < 4; i++) combo.AddCombo();
        Assert.Equal(13, combo.CalculateFinalScore(10));

        for (int i = 0; i < 30; i++) combo.AddCombo();
        Assert.Equal(3f, combo.GetCurrentMultiplier());
    }
}
