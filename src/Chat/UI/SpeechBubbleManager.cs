/*
 * Pools speech bubbles and keeps at most one active bubble per target transform. Showing text for
 * a target that already has a bubble appends to it and restarts its hide timer; otherwise a pooled
 * or new bubble is used. When a bubble's object is disabled, by its timer or by
 * ClearSpeechBubbles, its Disabled event moves it from the active list back to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using MyBlocks.Networking;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks.Chat.UI
{
    public class SpeechBubbleManager : SingletonBehaviour<SpeechBubbleManager>
    {
        [SerializeField] private SpeechBubble _speechBubblePrefab;

        private List<SpeechBubble> _activeSpeechBubbles = new List<SpeechBubble>();
        private Stack<SpeechBubble> _speechBubblePool = new Stack<SpeechBubble>();

        public override bool KeepAliveBetweenScenes => false;

        public void ShowSpeechBubble(string text, Transform target, Vector3 offset, float time)
        {
            var bubble = GetSpeechBubble(target);
            bubble.AppendText(text);
            bubble.SetTarget(target, offset);
            bubble.DisableAfterTime(time);
        }

        public void ClearSpeechBubbles()
        {
            // Iterates backwards because each deactivation raises Disabled, which removes that
            // bubble from _activeSpeechBubbles during the loop.
            for (int i = _activeSpeechBubbles.Count - 1; i >= 0; i--)
            {
                _activeSpeechBubbles[i].gameObject.SetActive(false);
            }
        }

        private SpeechBubble GetSpeechBubble(Transform target)
        {
            // A linear search by target. Reusing the same bubble lets consecutive messages from
            // one player stack in it.
            for (int i = 0; i < _activeSpeechBubbles.Count; i++)
            {
                if (_activeSpeechBubbles[i].WorldAnchor.Target == target)
                    return _activeSpeechBubbles[i];
            }

            SpeechBubble bubble;

            if (_speechBubblePool.Count > 0)
            {
                bubble = _speechBubblePool.Pop();
                bubble.gameObject.SetActive(true);

                // Re-parenting to this transform places the reused bubble last among the manager's
                // children, as a new instance would be.
                var trans = bubble.transform;
                trans.SetParent(null);
                trans.SetParent(this.transform);
            }
            else
            {
                bubble = Instantiate(_speechBubblePrefab, this.transform);
                // The Disabled handler is attached only at creation, so a pooled bubble keeps its
                // single subscription across reuse.
                bubble.Disabled += () => { OnSpeechBubbleDisabled(bubble); };
            }

            _activeSpeechBubbles.Add(bubble);
            return bubble;
        }

        private void OnSpeechBubbleDisabled(SpeechBubble speechBubble)
        {
            _speechBubblePool.Push(speechBubble);
            _activeSpeechBubbles.Remove(speechBubble);
        }
    }
}
