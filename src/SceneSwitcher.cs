/*
 * Loads the scene at build index sceneIndex as soon as any key or mouse button is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    public int sceneIndex;

    private void Update()
    {
        // 检查是否有键或鼠标单击事件
        if (Input.anyKeyDown)
        {
            LoadScene();
        }
    }

    private void LoadScene()
    {
        // 在按键按下或鼠标单击时切换到指定索引的场景
        SceneManager.LoadScene(sceneIndex);
    }
}
