using UnityEngine;
using UnityEngine.SceneManagement;

namespace MyBlocks.PlayerAsset
{
    public class Teleport : MonoBehaviour
    {
        public GameObject Portal, Player;
        public Transform teleportpoint;
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        // Check if the player triggered the portal
        public void OnTriggerEnter2D(Collider2D collision)
        {
            // Moves Player to teleportpoint when the player's collider is centred more than 0.2
            // from the portal. Assigning a Vector2 sets z to 0.
            if (collision.gameObject.tag == "Player" &&
                Vector2.Distance(transform.position, collision.transform.position) > 0.2f)
            {
                Player.transform.position = new Vector2(teleportpoint.position.x, teleportpoint.position.y);
            }
        }

        //Check if the player has left the portal
        public void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.gameObject.tag == "Player")
            {
            }
        }
    }
}
