using UnityEngine;

namespace MyBlocks.PlayerAsset.Demo
{
    public class Moving : MonoBehaviour
    {
        public float speed = 10f;

        private Rigidbody2D rb;
        private Vector2 moveAmount;

        // Start is called before the first frame update
        void Start()
        {
            rb = GetComponent<Rigidbody2D>();
        }

        // Update is called once per frame
        void Update()
        {
            Vector2 movingpad = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

            // Normalizing keeps diagonal speed equal to straight speed: input (1,1) becomes about
            // (0.71, 0.71) times speed.
            moveAmount = movingpad.normalized * speed;
        }
        private void FixedUpdate()
        {
            // Input is read in Update and applied in fixed physics steps.
            rb.MovePosition(rb.position + moveAmount * Time.fixedDeltaTime);
        }

    }
}
