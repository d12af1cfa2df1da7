/*
 * Plays a clip chosen by index from the sounds array on the AudioSource found in Start, replacing
 * the clip already set, so PlaySound needs Start to have run.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset
{
    public class SoundController : MonoBehaviour
    {
        public AudioClip[] sounds;
        private AudioSource m_audioSource;

        private void Start()
        {
            m_audioSource = GetComponent<AudioSource>();
        }


        public void PlaySound(int sound)
        {
            // Indices at or past the array length log a warning and play nothing.
            if (sound >= sounds.Length)
            {
                Debug.LogWarning("Sound effect index out of range.");
                return;
            }

            m_audioSource.clip = sounds[sound];
            m_audioSource.Play();
        }
    }
}
