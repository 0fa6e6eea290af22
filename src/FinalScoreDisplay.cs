/*
 * Shows GameManager.finalScore once when the scene starts, through the ScoreRoller if one is set
 * and otherwise as plain text. A TextMeshProUGUI must be found even when the roller is used.
 */
using UnityEngine;
using TMPro;

public class FinalScoreDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI scoreText; // 最终得分文本
    [SerializeField] private ScoreRoller scoreRoller; // 得分滚动显示

    private void Start()
    {
        if (scoreText == null)
        {
            scoreText = GetComponent<TextMeshProUGUI>();
            if (scoreText == null)
            {
                Debug.LogError("未找到 TextMeshProUGUI 组件！");
                return;
            }
        }

        // 优先使用滚动显示
        if (scoreRoller != null)
        {
            scoreRoller.UpdateScore(GameManager.finalScore);
            return;
        }

        scoreText.text = $"最终得分: {GameManager.finalScore}";
    }

    private void Update()
    {
    }
}
