using System.Collections;
using UnityEngine;
using TMPro;

public class ScoreRoller : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI scoreText;
    public float duration = 3f;
    public int currentScore;
    private int targetScore = 123123123;
    private float elapsedTime;

    /// <summary>
    /// Takes the final score from GameManager, which must already exist, and rolls to it from the
    /// count shown at the start.
    /// </summary>
    private void Start()
    {
        // 获取游戏最终分数
        int finalScore = GameManager.Instance.GetScore();
        // 初始显示当前分数
        scoreText.text = currentScore.ToString();
        // 开始滚动逻辑
        UpdateScore(finalScore);
    }

    public void UpdateScore(int newScore)
    {
        targetScore = newScore;
        elapsedTime = 0;
        StartCoroutine(RollScore());
    }

    private IEnumerator RollScore()
    {
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / duration;
            // Lerps from the already advanced value with a growing t, so the approach speeds up.
            // The int cast truncates.
            currentScore = (int)Mathf.Lerp(currentScore, targetScore, t);
            scoreText.text = currentScore.ToString();
            yield return null;
        }
        // The loop can leave the count short of the target because of truncation, so it snaps to
        // the exact value.
        currentScore = targetScore;
        scoreText.text = currentScore.ToString();
    }
}
