/*
 * Drives a character's Animator from game state and holds the callbacks that animation states and
 * UI call into. Each Update reads grounded state, facing and rigidbody velocity, ends a punch that
 * ran past MaxPunchTime, and then pushes the values to animator parameters. LateUpdate then pins
 * the hand bones to the IK targets. Emotes go through PlayAnimation and the "action" integer, and
 * state behaviours call back into methods such as Burn, Dab and RestoreCosmetics. Punches run as a
 * coroutine that stretches the HAND object toward a target until _punching is cleared.
 */
using MyBlocks.Networking;
using System.Collections;
using UnityEngine;

namespace MyBlocks.PlayerAsset
{
    public class PlayerAnimator : MonoBehaviour
    {
        /// <summary>
        /// Each value is the integer written to the "action" animator parameter; None (-1) is what
        /// the showcase states reset it to.
        /// </summary>
        public enum PlayerAnimation
        {
            None = -1,
            Facepalm,
            Backflip,
            Sleep,
            Dab,
            Floss,
            Fart,
            Dance,
            Win,
            Cry,
            Sit,
            SwingSword,
            SwingPickaxe,
            Yes,
            No,
            Talk,
            Craft,
            Fish,
            Burn,
            Die,
            Eat,
            Portal
        }

        /// <summary>
        /// Slots are addressed by index: 3 stands for the armour in ToggleCosmetics, and 4 is
        /// hidden during emotes by PlayAnimation. Start deactivates every entry, so none may be
        /// null.
        /// </summary>
        public GameObject[] Cosmetics = new GameObject[7];
        public Transform handIKR, handIKL;
        public SkinnedMeshRenderer _playerSkinnedMeshRenderer;
        public SkinnedMeshRenderer _handSkinnedMeshRenderer;
        /// <summary>
        /// ARMOR is the third material of the body renderer and PUNCH_ARMOR the second of the hand
        /// renderer. Renderer.materials returns per-renderer instances, so cutoff changes affect
        /// only this character.
        /// </summary>
        private Material ARMOR;
        private Material PUNCH_ARMOR;
        public GameObject HAND;
        public Transform root;

        public ParticleSystem _smoke;
        public ParticleSystem _zzz;
        public ParticleSystem _fart;

        private SoundController m_soundController;

        /// <summary>
        /// Fallback for _speed when it is not set positive.
        /// </summary>
        const float MAX_SPEED = 3;
        public float _speed;
        public float _jumpForce;
        public float _gravity;

        [SerializeField] float _vertical;
        float _velocity, _idling, _backflip;
        /// <summary>
        /// Whether cosmetic 4 was visible before the current emote hid it.
        /// </summary>
        bool _restore;
        [SerializeField] bool grounded;
        /// <summary>
        /// Set by the controller's Jumped event and cleared at the end of the next Update, so
        /// "jump" reaches the animator for one frame.
        /// </summary>
        bool jump;
        bool _punching;
        /// <summary>
        /// When the current punch began; Update ends any punch older than MaxPunchTime.
        /// </summary>
        float _punchStartTime;
        public const float MaxPunchTime = 0.45f;
        /// <summary>
        /// Seconds each random jitter of the punch target is kept before a new one is drawn.
        /// </summary>
        const float PunchRandomOffsetStayDuration = 0.1f;

        [SerializeField] PlayerController _playerController;
        [SerializeField] SharedPlayer _player;
        [SerializeField] VoxelPhysics.VoxelRigidbody _rigidbody;
        [SerializeField] Animator _anim;
        /// <summary>
        /// Static, so every PlayerAnimator shares one value; GameController writes it and
        /// SetAnimationValues sends it as "pause".
        /// </summary>
        public static float _pause = 1f;
        Vector3 _move;
        /// <summary>
        /// The running punch coroutine, or null when none is animating. StopPunch resets the
        /// animator directly only when this is null.
        /// </summary>
        private Coroutine _punchCoroutine;

        private void Start()
        {
            if (_anim == null)
            {
                _anim = GetComponent<Animator>();
            }

            m_soundController = GetComponent<SoundController>();

            // Zero or negative values fall back to defaults, so the division in Update never uses
            // a zero _speed.
            if (_speed <= 0f) _speed = MAX_SPEED;

            if (_jumpForce <= 0f) _jumpForce = 5f;

            HAND.SetActive(false);

            if (_playerSkinnedMeshRenderer)
            {
                // The body renderer must have at least three materials, and the hand renderer at
                // least two.
                ARMOR = _playerSkinnedMeshRenderer.materials[2];
            }

            if (_handSkinnedMeshRenderer)
            {
                PUNCH_ARMOR = _handSkinnedMeshRenderer.materials[1];
            }

            foreach (GameObject c in Cosmetics)
            {
                c.SetActive(false);
            }

            // Armour starts hidden, which needs the materials cached just above.
            EnableArmor(false);

            if (_playerController != null)
            {
                // Subscribed here and removed again in OnDestroy.
                _playerController.Jumped += OnPlayerJumped;
            }
        }

        private void OnDestroy()
        {
            if (_playerController != null)
            {
                _playerController.Jumped -= OnPlayerJumped;
            }
        }

        void Update()
        {
            grounded = _player.IsGrounded;

            if (_rigidbody != null)
            {
                // The y of the normalized velocity, from -1 when falling straight down to 1 when
                // rising straight up.
                _vertical = _rigidbody.Velocity.normalized.y;
                // Horizontal speed as a fraction of _speed: x velocity -6 with _speed 3 gives 2,
                // so the value can exceed 1.
                _velocity = new Vector2(_rigidbody.Velocity.x, 0).magnitude / _speed;
            }

            // A punch that is never stopped ends 0.45 s after it began.
            if (_punching && Time.time > _punchStartTime + MaxPunchTime)
            {
                StopPunch();
            }

            SetAnimationValues();

            // Facing follows the shared player every frame, so a rotation set elsewhere lasts only
            // until the next Update.
            RotationControl(_player.IsFacingRight ? 1 : -1);

            _idling += Time.deltaTime;

            if (jump) jump = false;
        }

        private void FixedUpdate()
        {

        }

        void LateUpdate()
        {
            // LateUpdate runs after the Animator has posed the bones, so the hands land on the IK
            // targets for this frame.
            if (handIKL.gameObject.activeInHierarchy)
            {
                _anim.GetBoneTransform(HumanBodyBones.LeftHand).transform.position = handIKL.position;
            }

            if (handIKR.gameObject.activeInHierarchy)
            {
                _anim.GetBoneTransform(HumanBodyBones.RightHand).transform.position = handIKR.position;
            }
        }

        /// <summary>
        /// Only the sign matters, and zero leaves the rotation unchanged.
        /// </summary>
        void RotationControl(float move)
        {
            if (move > 0) FaceRight();
            else if (move < 0) FaceLeft();
        }
        public void FaceRight()
        {
            transform.rotation = Quaternion.Euler(0, 135, 0);
        }

        public void FaceCompleteRight()
        {
            transform.rotation = Quaternion.Euler(0, 90, 0);
        }

        public void FaceLeft()
        {
            // Skate layer weight turns the left pose further: weight 0 gives 225 degrees and
            // weight 1 gives 325.
            transform.rotation = Quaternion.Euler(0, 225 + _anim.GetLayerWeight(1) * 100, 0);
        }

        public void FaceCompleteLeft()
        {
            transform.rotation = Quaternion.Euler(0, 270, 0);
        }

        public void BurstMove()
        {
            _move = Vector3.right * 0.05f;
        }
        public void Burn()
        {
            if (_smoke)
                _smoke.Play();

            if (m_soundController)
            {
                // Sound indices refer to the order of SoundController.sounds: 4 here, 1 for jump,
                // 5 eat, 6 punch, 7 die, 8 portal.
                m_soundController.PlaySound(4);
            }

            // With the default jump force of 5, this sets _gravity to 77.5.
            _gravity = _jumpForce * 15.5f;
        }

        public void Sleepy()
        {
            if (_zzz)
                _zzz.Play();
        }

        public void Fart()
        {
            if (_fart)
                _fart.Play();
        }

        public void Jump()
        {
            _gravity = _jumpForce;

            if (m_soundController)
            {
                m_soundController.PlaySound(1);
            }
        }

        public void ResetIdleTimer()
        {
            _idling = 0;
        }

        public bool FacingRight()
        {
            // FaceRight (135) and FaceCompleteRight (90) read as right. The left rotations, 225 to
            // 325 or 270, do not.
            return transform.rotation.eulerAngles.y < 136;
        }

        public void Mirror(float m)
        {
            // -1 flips the model on x and 1 restores it; PunchState uses this for punches while
            // facing left.
            transform.localScale = new Vector3(m, 1, 1);
        }

        public void StartPunchInternal()
        {
            // While showcasing, that is while layer 3 has weight, the punch sound is skipped.
            if (_anim.GetLayerWeight(3) > 0)
            {
                return;
            }

            if (m_soundController)
            {
                m_soundController.PlaySound(6);
            }
        }

        public void EndPunchInternal()
        {
        }

        public void StopPunchInternal()
        {
            // Called from StopPunch and at the end of the punch coroutine.
            _punching = false;
            HAND.SetActive(false);
        }

        void SetAnimationValues()
        {
            _anim.SetBool("grounded", grounded);
            _anim.SetBool("jump", jump);
            _anim.SetFloat("velocity", _velocity);
            _anim.SetFloat("vertical", _vertical);
            _anim.SetFloat("idling", _idling);
            _anim.SetFloat("pause", _pause);
            // Progress through the current base-layer state, where the integer part counts loops:
            // 1.5 means halfway through the second loop.
            _anim.SetFloat("normalized", _anim.GetCurrentAnimatorStateInfo(0).normalizedTime);
            // True whenever the skate layer, index 1, has any weight, as set by
            // SetSkateLayerWeightOn.
            _anim.SetBool("skating", _anim.GetLayerWeight(1) > 0);
        }

        public void EnableArmor(bool t)
        {
            if (!_playerSkinnedMeshRenderer)
            {
                return;
            }

            // A cutoff of 0.1 shows the armour and 1 hides it.
            if (t)
            {
                ARMOR.SetFloat("_Cutoff", 0.1f);
            }
            else
            {
                ARMOR.SetFloat("_Cutoff", 1f);
            }

            // The body armour has already changed, so without a hand renderer only the body is
            // affected.
            if (!_handSkinnedMeshRenderer)
            {
                return;
            }

            if (t)
            {
                PUNCH_ARMOR.SetFloat("_Cutoff", 0.1f);
            }
            else
            {
                PUNCH_ARMOR.SetFloat("_Cutoff", 1f);
            }
        }

        public void ToggleCosmetics(int index, bool on)
        {
            // Indices at or past the array length are ignored.
            if (index >= Cosmetics.Length) return;

            // Index 3 switches the armour materials instead of Cosmetics[3].
            if (index == 3)
            {
                EnableArmor(on);
                return;
            }

            Cosmetics[index].SetActive(on);
        }

        // When an animation calls for a cosmetic to be turned off, turn it back on
        public void PlayAnimation(PlayerAnimation emote)
        {
            PlayAnimation((int)emote);
        }

        public void PlayAnimation(int animationIndex)
        {
            // Cosmetic 4's visibility is saved before it is hidden, so RestoreCosmetics can bring
            // it back when the emote ends.
            _restore = Cosmetics[4].activeInHierarchy;
            Cosmetics[4].SetActive(false);
            // The animator picks the emote from "action", and the showcase states set it back to
            // None.
            _anim.SetInteger("action", animationIndex);
        }

        public void RestoreCosmetics()
        {
            if (_restore)
            {
                Cosmetics[4].SetActive(true);
            }

            // Also releases any IK hands turned on by Dab or Facepalm.
            handIKL.gameObject.SetActive(false);
            handIKR.gameObject.SetActive(false);
        }

        public void Dab()
        {
            handIKL.gameObject.SetActive(true);
            handIKR.gameObject.SetActive(true);
        }

        public void Facepalm()
        {
            handIKL.gameObject.SetActive(true);
        }

        public void Eat()
        {
            if (m_soundController)
            {
                m_soundController.PlaySound(5);
            }
        }

        public void OpenPortal()
        {
            if (m_soundController)
            {
                m_soundController.PlaySound(8);
            }

            // Turns to a full side profile of 90 or 270 degrees on the current side; ClosePortal
            // returns to the three-quarter angle.
            if (FacingRight()) FaceCompleteRight();
            else FaceCompleteLeft();
        }

        public void ClosePortal()
        {
            if (FacingRight()) FaceRight();
            else FaceLeft();
        }

        public void Disappear()
        {
            if (root)
            {
                root.gameObject.SetActive(false);
                return;
            }

            Debug.LogWarning("Is the root of the player attached in the Player script? [root] This is required to make the player 'disappear.'");
        }

        public void Reappear()
        {
            if (root)
            {
                root.gameObject.SetActive(true);
                return;
            }

            Debug.LogWarning("Is the root of the player attached in the Player script? [root] This is required to make the player 'disappear.'");
        }

        public bool IsShowcasing()
        {
            // Any weight on layer 3 counts as showcasing.
            return _anim.GetLayerWeight(3) > 0;
        }

        public void SetSkateLayerWeightOn(bool t)
        {
            if (t)
            {
                _anim.SetLayerWeight(1, 1);
                return;
            }

            _anim.SetLayerWeight(1, 0);
        }

        public void Die()
        {
            if (m_soundController)
            {
                m_soundController.PlaySound(7);
            }
        }

        IEnumerator GrowHand()
        {
            // Waits five fixed time steps, then resets the right index fingertip scale to one.
            yield return new WaitForSeconds(Time.fixedDeltaTime * 5);
            _anim.GetBoneTransform(HumanBodyBones.RightIndexDistal).localScale = Vector3.one;

        }

        IEnumerator ShrinkHand()
        {
            // Waits twenty fixed time steps, then hides the hand.
            yield return new WaitForSeconds(Time.fixedDeltaTime * 20);
            HAND.SetActive(false);
        }

        public void OnPlayerJumped()
        {
            jump = true;
        }

        public void StartPunch(Vector3 punchTarget)
        {
            // A new punch cancels the one in progress. The cancelled coroutine skips its cleanup,
            // and the new one takes over HAND directly.
            if (_punchCoroutine != null)
            {
                StopCoroutine(_punchCoroutine);
                _punchCoroutine = null;
            }

            _punchCoroutine = StartCoroutine(PlayerPunchCoroutine(punchTarget));
        }

        public void StartPunchPanel(Vector2Int blockPosition)
        {
            // Converts a grid position to a world target through Player before punching.
            StartPunch(Player.GetPanelPunchPosition(blockPosition));
        }

        public void StartPunchBlock(Vector2Int blockPosition)
        {
            StartPunch(Player.GetBlockPunchPosition(blockPosition));
        }

        public void StopPunch()
        {
            _punching = false;

            // While a coroutine runs, clearing _punching is enough: its loop exits on the next
            // frame and does the cleanup itself.
            if (_punchCoroutine == null)
            {
                _anim.SetBool("punch", false);
                StopPunchInternal();
            }
        }

        private IEnumerator PlayerPunchCoroutine(Vector3 punchTarget)
        { 
            // Direction comes from the target's height relative to the hand. More than 0.2 above
            // gives 0, more than 0.2 below gives 2, and anything else gives 1. For example, dirY
            // 0.5 gives 0.
            int punchDirection = 1;
            float dirY = punchTarget.y - HAND.transform.position.y;
            if (dirY > 0.2f)
            {
                punchDirection = 0;
            }
            else if (dirY < -0.2f)
            {
                punchDirection = 2;
            }

            HAND.SetActive(true);
            _punchStartTime = Time.time;
            _punching = true;
            _anim.SetBool("punch", true);
            _anim.SetInteger("punchDirection", punchDirection);

            int frameCount = 0;
            Vector3 randomOffset = Vector3.zero;
            float randomOffsetLastChangeTime = float.MinValue;
            while (_punching)
            {
                // "punch" stays true for one frame only and is cleared on the second loop pass.
                if (frameCount == 1)
                {
                    _anim.SetBool("punch", false);
                }

                frameCount++;

                // Jitter of up to 0.2 on x and y is redrawn every 0.1 s. The first pass always
                // draws a new one, because the last change time starts at float.MinValue.
                if (Time.time > randomOffsetLastChangeTime + PunchRandomOffsetStayDuration)
                {
                    randomOffset = new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f));
                    randomOffsetLastChangeTime = Time.time;
                }

                AnimatePunchHand(punchTarget + randomOffset, 1);

                yield return null;
            }

            // The hand is scaled to zero, and again on the next frame, before it is hidden.
            AnimatePunchHand(punchTarget, 0);
            yield return null;
            AnimatePunchHand(punchTarget, 0);

            StopPunchInternal();

            _punchCoroutine = null;
        }

        private void AnimatePunchHand(Vector3 punchTarget, float tLength)
        {
            // Rotates the hand toward the target with an extra -90 degree turn about x. It scales
            // y to twice the distance times tLength, so a target 0.5 away gives y scale 1, and
            // tLength 0 collapses the hand.
            Vector3 dir = punchTarget - HAND.transform.position;
            Quaternion upRot = Quaternion.LookRotation(dir, HAND.transform.up);
            HAND.transform.rotation = upRot * Quaternion.Euler(-90, 0, 0);
            HAND.transform.localScale = new Vector3(1, dir.magnitude * 2, 1) * tLength;
        }
    }
}
