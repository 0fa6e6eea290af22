/*
 * The tests check ComboManager's multiplier arithmetic, the combo HUD and its pulse after real
 * hits, and the timeout after which a combo breaks. They also check how the hand's evolution level
 * follows the combo count. Direct AddCombo calls are used wherever only the count matters, and
 * spawned bubbles with W strikes are used where scoring must be seen.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComboTests : GameTest
{
    [Fact]
    public void FourHitsMakeTenWorthThirteenAndTheMultiplierStopsAtThree()
    {
        ComboManager combo = Find<ComboManager>();
        for (int i = 0; i < 4; i++) combo.AddCombo();
        // The observed values fit a multiplier that rises by 0.1 per combo after the first. Combo
        // 2 shows x1.1, and combo 4 gives 1.3, so 10 scores 13.
        Assert.Equal(13, combo.CalculateFinalScore(10));

        // On that step the cap of 3 is reached at combo 21, so 34 combos are well past it.
        for (int i = 0; i < 30; i++) combo.AddCombo();
        Assert.Equal(3f, combo.GetCurrentMultiplier());
    }

    [Fact]
    public void HitsScoreByTheMultiplierShowTheComboAndBreakAfterTheWindow()
    {
        Quiet();
        Spawn("Small", new Vector3(0f, 2.5f));
        Hold(KeyCode.W);
        Run(0.3f);
        Spawn("Small", new Vector3(0f, 2.5f));
        Hold(KeyCode.W);

        Assert.Equal("score: 20", Text("ScoreText"));
        Assert.Equal("2 combo!", Text("ComboText"));
        Assert.Equal("x1.1", Text("MultiplierText"));
        ComboController pulse = ComboController.Instance;
        // Right after a hit the combo text's scale is 1.25, and its font size then shrinks over
        // the following second.
        Assert.Equal(1.25f, pulse.transform.localScale.x);
        float size = pulse.GetComponent<TextMeshProUGUI>().fontSize;
        Run(1f);
        Assert.True(pulse.GetComponent<TextMeshProUGUI>().fontSize < size);

        // The combo still shows 2.3 seconds after the second hit and is cleared by 2.6 seconds,
        // which brackets the break window.
        Run(1.3f);
        Assert.Equal("2 combo!", Text("ComboText"));
        Run(0.3f);
        Assert.Equal("", Text("ComboText"));
        // Once the combo breaks, the combo text is left red.
        Assert.Equal(Color.red, Find<UIManager>().transform.Find("ComboText").GetComponent<TextMeshProUGUI>().color);
        Assert.Equal("20", Text("ScoreRoller"));
    }

    [Fact]
    public void ComboTenAndTwentyEvolveTheHandWhichStrikesMoreTargetsUntilTheComboBreaks()
    {
        Quiet();
        ComboManager combo = Find<ComboManager>();
        HandEvolutionManager hand = Find<HandEvolutionManager>();
        // The scene already holds effect objects, so the count is taken first and only the one new
        // effect is checked.
        int effects = FindAll<GameObject>().Count(o => o.name == "Effect(Clone)");
        for (int i = 0; i < 10; i++) combo.AddCombo();

        // Ten combos reach level 2: the finger2 sprite, one new effect, a bar fill of 10 over 30,
        // and EvolutionStage2 replacing EvolutionStage1. GameObject.Find returns only active
        // objects, so null means inactive.
        Assert.Equal(2, hand.GetCurrentEvolutionLevel());
        Assert.Equal("finger2", GameObject.Find("T_mainCharacter_hand").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(effects + 1, FindAll<GameObject>().Count(o => o.name == "Effect(Clone)"));
        Assert.Equal(10f / 30f, GameObject.Find("EvolutionBar").GetComponent<Image>().fillAmount, 3);
        Assert.NotNull(GameObject.Find("EvolutionStage2"));
        Assert.Null(GameObject.Find("EvolutionStage1"));

        // At 20 combos the hand reaches level 3. The three Big bubbles at different heights are
        // all struck by one W, so the combo goes from 20 to 23.
        for (int i = 0; i < 10; i++) combo.AddCombo();
        Assert.Equal(3, hand.GetCurrentEvolutionLevel());
        Spawn("Big", new Vector3(0f, 2f));
        Spawn("Big", new Vector3(0.5f, 3f));
        Spawn("Big", new Vector3(-0.5f, 4f));
        Hold(KeyCode.W);
        Run(1f);
        Assert.Equal(23, combo.GetCurrentCombo());

        // 3.7 seconds after the strike the combo has broken, and the hand drops back to level 1.
        Run(2.7f);
        Assert.Equal(1, hand.GetCurrentEvolutionLevel());
        Assert.Equal("finger1", GameObject.Find("T_mainCharacter_hand").GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void WithTooFewFingerSpritesTheHandStopsAtTheHighestLevelThatHasOne()
    {
        HandEvolutionManager hand = Find<HandEvolutionManager>();
        // With only two finger sprites, 20 combos stop at level 2 instead of 3. With an empty
        // array, the next combo leaves level 1.
        hand.Set("fingerSprites", new[] { new Sprite(), new Sprite() });
        for (int i = 0; i < 20; i++) Find<ComboManager>().AddCombo();

        Assert.Equal(2, hand.GetCurrentEvolutionLevel());

        hand.Set("fingerSprites", new Sprite[0]);
        Find<ComboManager>().AddCombo();
        Assert.Equal(1, hand.GetCurrentEvolutionLevel());
    }
}
