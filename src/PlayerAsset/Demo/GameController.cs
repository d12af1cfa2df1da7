/*
 * Switches between three menu objects and pauses or resumes player animation through the static
 * PlayerAnimator._pause, which the animator receives as "pause". Menus[2] is the start menu and
 * Start shows it first. Menus[0] is active only while no menu is open. Opening a menu sets _pause
 * to 0, and closing one sets it to 1. The array needs at least three entries.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.Demo
{
    public class GameController : MonoBehaviour
    {
        public GameObject[] Menus = new GameObject[3];
        public PlayerAnimator _player;

        private void Start()
        {
            OpenStartMenu();
        }

        /// <summary>
        /// Only swaps Menus[0] for Menus[1] and leaves Menus[2] as it is.
        /// </summary>
        public void OpenMenu()
        {
            Menus[0].SetActive(false);
            Menus[1].SetActive(true);
            PlayerAnimator._pause = 0;
            _player.FaceRight();
        }

        public void OpenStartMenu()
        {
            Menus[0].SetActive(false);
            Menus[1].SetActive(false);
            Menus[2].SetActive(true);
            PlayerAnimator._pause = 0;
            _player.FaceLeft();
        }

        public void CloseMenu()
        {
            Menus[0].SetActive(true);
            Menus[1].SetActive(false);
            PlayerAnimator._pause = 1;
        }

        public void CloseStartMenu()
        {
            Menus[0].SetActive(true);
            Menus[2].SetActive(false);
            PlayerAnimator._pause = 1;
        }

        public void CloseGame()
        {
            Application.Quit();
        }
    }
}
