/*
 * PlayGame loads the scene whose build index follows the active one, so a next scene in build
 * order must exist.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MyBlocks.PlayerAsset.Demo
{
    public class MainMenu : MonoBehaviour
    {
        public void PlayGame()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
