/// <summary>
/// Maps each sound the game plays to the clip name string passed to AudioManager.PlayAudio, so
/// callers refer to sounds by property instead of by literal names.
/// </summary>
public static class AudioNames
{
    /// <summary>
    /// Returns the same clip name as Scream2, so both play one clip.
    /// </summary>
    public static string Hit => "怪叫-中";
    public static string BGM => "BGM";
    public static string SmallBubbleShoot => "小泡泡发射";
    public static string MediumBubbleShoot => "中泡泡发射";
    public static string BigBubbleShoot => "大泡泡发射";
    public static string BubbleBurst => "泡泡破裂";
    public static string Burp => "打嗝";
    public static string KidLaugh => "小孩笑声1";
    public static string PlayerAttack1 => "swing1";
    public static string PlayerAttack2 => "swing2";

    public static string Scream1 => "怪叫-短";

    public static string Scream2 => "怪叫-中";

    public static string Scream3 => "怪叫-长";

    public static string Swear => "骂人";

    public static string Cry => "小孩大哭";

    public static string Sneeze => "打喷嚏";

    public static string Confused => "疑问";
}
