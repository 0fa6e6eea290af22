/*
 * Striking a nose bubble locks the player in a struggle that is shown by the hinted key sprite and
 * StruggleEffect1. The player is freed only after eight presses that alternate between two keys.
 * Alpha reads a named sprite's opacity to tell whether a hint is lit.
 */
using UnityEngine;
using Xunit;

public class StruggleTests : GameTest
{
    private static float Alpha(string key) => GameObject.Find(key).GetComponent<SpriteRenderer>().color.a;

    // A nose bubble a little right of up is struck with the core turned past 0, to about 350.
    [Theory]
    [InlineData(KeyCode.W, -11f, "LeftKey", KeyCode.A, KeyCode.D)]
    [InlineData(KeyCode.D, 240f, "UpKey", KeyCode.W, KeyCode.A)]
    public void ANoseBubbleHitLocksThePlayerUntilEightAlternatePressesOfTheHintedKeys(KeyCode facing, float angle, string hint, KeyCode first, KeyCode second)
    {
        Quiet();
        // For the D row the core is first turned and given time to settle.
        if (facing != KeyCode.W)
        {
            Hold(facing, 1.2f);
            Run(0.5f);
        }
        // The score is read after the seven characters of "score: ", so the 20 the hit adds can be
        // checked.
        int score = int.Parse(Text("ScoreText").Substring(7));
        // A positive z angle turns the up vector counterclockwise, so 240 places the bubble to the
        // lower right.
        Spawn("Nose", Quaternion.Euler(0f, 0f, angle) * Vector3.up * 3f);
        Hold(facing);

        PlayerController player = Find<PlayerController>();
        Assert.True(player.IsStruggling());
        Assert.Equal($"score: {score + 20}", Text("ScoreText"));
        Assert.Equal(1f, Alpha(hint));
        Assert.True(GameObject.Find("StruggleEffect1").activeSelf);

        // Pressing the second key first does not start the count, and the hint stays fully lit.
        Hold(second);
        Assert.Equal(1f, Alpha(hint));
        for (int i = 0; i < 4; i++)
        {
            Assert.True(player.IsStruggling());
            Hold(first);
            Hold(second);
        }
        // After the four pairs of presses the hint fades to 0.3, and the effect is made inactive.
        Assert.False(player.IsStruggling());
        Assert.Equal(0.3f, Alpha(hint), 3);
        Assert.Null(GameObject.Find("StruggleEffect1"));
        Assert.Contains("[Log] 成功挣脱！", Output);
    }
}
