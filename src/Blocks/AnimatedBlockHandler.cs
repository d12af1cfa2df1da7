/*
 * Forwards animation requests to whoever subscribes. Each public method raises its matching event
 * with the same arguments and does nothing else, so the handler holds no animator state of its
 * own. Every event starts with an empty lambda, so a call with no listeners does nothing.
 */
using System;
using MyBlocks;
using MyBlocks.Blocks;
using MyBlocks.Chat;
using MyBlocks.Networking;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks.Blocks
{
    public class AnimatedBlockHandler
    {
        public event Action<string> PlayAnimationCalled = (a) => { };
        public void PlayAnimation(string animationName)
        {
            PlayAnimationCalled?.Invoke(animationName);
        }

        public event Action<string> SetTriggerCalled = (a) => { };
        public void SetTrigger(string id)
        {
            SetTriggerCalled?.Invoke(id);
        }

        public event Action<string, bool> SetBoolCalled = (a, b) => { };
        public void SetBool(string id, bool val)
        {
            SetBoolCalled?.Invoke(id, val);
        }

        public event Action<string, int> SetIntegerCalled = (a, b) => { };
        public void SetInteger(string id, int val)
        {
            SetIntegerCalled?.Invoke(id, val);
        }

        public event Action<string, float> SetFloatCalled = (a, b) => { };
        public void SetFloat(string id, float val)
        {
            SetFloatCalled?.Invoke(id, val);
        }
    }
}
