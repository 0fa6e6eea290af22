/*
 * GameScene is loaded at start with its HUD texts and a looping BGM. PlayAudio matches clip names
 * exactly.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartLoadsGameSceneWithItsHudAndLoopsTheBgm()
    {
        Assert.Equal("GameScene", EngineHost.SceneName);
        Assert.Equal("score: 0", Text("ScoreText"));
        Assert.Equal("fatigue: 40%", Text("FatigueText"));
        Assert.Equal(1, Count("[Sound] BGM (loop)"));
    }

    [Fact]
    public void PlayAudioPlaysTheClipOfThatExactNameAndWarnsOfAnUnknownOne()
    {
        AudioManager.PlayAudio(AudioNames.Cry, false);
        AudioManager.PlayAudio(AudioNames.Burp, true);
        // The trailing space makes the name unknown, so only a warning is written.
        AudioManager.PlayAudio("BGM ", false);

        // A clip that is not looped is written as its name followed directly by a newline, and a
        // looped one gets " (loop)".
        Assert.Contains("[Sound] 小孩大哭\n", Output);
        Assert.Contains("[Sound] 打嗝 (loop)", Output);
        Assert.Contains("[Warning] 找不到音频: BGM ", Output);
    }
}
