// Stand-in for the Unity engine's animation (UnityEngine): parameters, layer weights and states
// that carry StateMachineBehaviours, and the transitions between them. Whoever builds the scene
// adds the states and transitions, as the controller asset would hold them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        LeftHand,
        RightHand,
        RightIndexDistal
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name;
            this.normalizedTime = normalizedTime;
        }

        /// <summary>
        /// Seconds spent in the state (every state counts as one second long).
        /// </summary>
        public float normalizedTime { get; }

        public bool IsName(string name) => _name == name;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : MonoBehaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float> { [0] = 1f };
        /// <summary>
        /// The controller's states, shared with every copy of this Animator as the controller asset is.
        /// </summary>
        [SerializeField] private Dictionary<string, (int Layer, StateMachineBehaviour[] Behaviours)> _states = new Dictionary<string, (int, StateMachineBehaviour[])>();
        /// <summary>
        /// The controller's transitions: taken when the int parameter equals Value, the bool parameter
        /// is true (no Value), or, with no parameter, after ClipLength seconds in the From state.
        /// </summary>
        [SerializeField] private List<(string From, string To, string Parameter, int? Value, float ClipLength)> _transitions = new List<(string, string, string, int?, float)>();
        /// <summary>
        /// This Animator's own copies of the states' behaviours, made on first use as in Unity.
        /// </summary>
        private readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> _behaviours = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
        private readonly Dictionary<int, (string Name, float EnterTime)> _currentStates = new Dictionary<int, (string, float)>();
        private readonly Dictionary<HumanBodyBones, Transform> _bones = new Dictionary<HumanBodyBones, Transform>();

        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
        public void SetInteger(string name, int value) => _integers[name] = value;
        public int GetInteger(string name) => _integers.TryGetValue(name, out int value) ? value : 0;
        public float GetLayerWeight(int layerIndex) => _layerWeights.TryGetValue(layerIndex, out float weight) ? weight : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

        /// <summary>
        /// Stand-in only: a state of the controller, on its layer, with its behaviours.
        /// </summary>
        public void AddState(string stateName, int layerIndex, params StateMachineBehaviour[] behaviours)
        {
            _states[stateName] = (layerIndex, behaviours);
        }

        /// <summary>
        /// Stand-in only: a transition of the controller, taken when the bool parameter is true.
        /// </summary>
        public void AddTransition(string fromState, string toState, string boolParameter) => _transitions.Add((fromState, toState, boolParameter, null, 0f));

        /// <summary>
        /// Stand-in only: a transition of the controller, taken when the int parameter equals value.
        /// </summary>
        public void AddTransition(string fromState, string toState, string intParameter, int value) => _transitions.Add((fromState, toState, intParameter, value, 0f));

        /// <summary>
        /// Stand-in only: a transition of the controller, taken when the state's clip of clipLength
        /// seconds has played.
        /// </summary>
        public void AddTransition(string fromState, string toState, float clipLength) => _transitions.Add((fromState, toState, null, null, clipLength));

        /// <summary>
        /// Leaves the current state of the named state's layer, then enters the named state.
        /// </summary>
        public void Play(string stateName)
        {
            if (!_states.TryGetValue(stateName, out var state))
            {
                Debug.LogWarning($"Animator.Play: state '{stateName}' not found");
                return;
            }

            if (_currentStates.ContainsKey(state.Layer))
                Notify(state.Layer, (b, info) => b.OnStateExit(this, info, state.Layer));

            _currentStates[state.Layer] = (stateName, Time.time);
            Notify(state.Layer, (b, info) => b.OnStateEnter(this, info, state.Layer));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return _currentStates.TryGetValue(layerIndex, out var current)
                ? new AnimatorStateInfo(current.Name, Time.time - current.EnterTime)
                : new AnimatorStateInfo(null, 0f);
        }

        /// <summary>
        /// A blank child transform stands for each bone.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!_bones.TryGetValue(humanBoneId, out Transform bone) || bone == null)
            {
                bone = new GameObject(humanBoneId.ToString()).transform;
                bone.SetParent(transform, false);
                _bones[humanBoneId] = bone;
            }
            return bone;
        }

        /// <summary>
        /// Each layer starts in its default state, the first one added to it.
        /// </summary>
        private void Start()
        {
            foreach (var layer in _states.GroupBy(state => state.Value.Layer))
                Play(layer.First().Key);
        }

        /// <summary>
        /// Takes the first transition of each layer's current state whose condition holds, then
        /// updates the states.
        /// </summary>
        private void Update()
        {
            foreach (int layer in _currentStates.Keys.ToList())
            {
                string current = _currentStates[layer].Name;
                float played = GetCurrentAnimatorStateInfo(layer).normalizedTime;
                string next = _transitions.FirstOrDefault(t => t.From == current && (t.Parameter == null ? played >= t.ClipLength
                    : t.Value == null ? GetBool(t.Parameter) : GetInteger(t.Parameter) == t.Value)).To;
                if (next != null)
                    Play(next);
                Notify(layer, (b, info) => b.OnStateUpdate(this, info, layer));
            }
        }

        private void Notify(int layer, System.Action<StateMachineBehaviour, AnimatorStateInfo> call)
        {
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(layer);
            foreach (StateMachineBehaviour behaviour in _states[_currentStates[layer].Name].Behaviours)
            {
                if (!_behaviours.TryGetValue(behaviour, out StateMachineBehaviour own))
                    _behaviours[behaviour] = own = Instantiate(behaviour);
                call(own, info);
            }
        }
    }
}
