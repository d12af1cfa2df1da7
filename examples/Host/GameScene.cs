// The game's scene as Unity would load it: its objects, their serialized fields and the prefabs
// they refer to (blank placeholders where the art would be).
using System;
using MyBlocks;
using MyBlocks.Chat;
using MyBlocks.Chat.UI;
using MyBlocks.PlayerAsset;
using MyBlocks.UI;
using MyBlocks.VoxelPhysics;
using PhoenixLib.Visuals;
using MyBlocks.WebAPI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class GameScene
    {
        /// <summary>
        /// Places a camera at (100, 30, -10), then creates the managers in a fixed order, each
        /// through Create so its fields are set before it wakes, and creates Game last.
        /// </summary>
        public static void Build(string webAddress, string username, string requestedGameModeId)
        {
            new GameObject("Main Camera", typeof(Camera)).transform.position = new Vector3(100, 30, -10);
            // The base address is set inside setup, while the object is still inactive.
            Create<WebAPIManager>("Web API Manager", web => web.SetBaseAddress(webAddress));
            BuildWorldManager();
            Create<BackgroundManager>("Background Manager");
            BuildSpeechBubbles();
            BuildChat();
            Create<GameManager>("Game Manager", game =>
            {
                game.SetLogin(username, requestedGameModeId);
                // The player prefab is built here so that _playerPrefab is already set when
                // GameManager becomes active.
                game.SetField("_playerPrefab", BuildPlayerPrefab());
            });
            Create<Game>("Game");
        }

        public static WorldManager BuildWorldManager()
        {
            // SetDamage's stage is (damage × texture count − 1) / hardness, clamped to the last
            // index; with four textures, hardness 4 gives stages 0, 1, 2 and 3 for damage 1 to 4,
            // and hardness 2 gives 1 and then 3.
            var damageRenderer = Asset<BlockDamageRenderer>("Block Damage Renderer");
            damageRenderer.SetField("_spriteRenderer", damageRenderer.gameObject.AddComponent<SpriteRenderer>());
            // The prefab assets refer to each other: the world handler holds the world renderer,
            // which holds the chunk renderer cluster, and it also holds the per-block damage
            // renderer and the four texture ids.
            var worldHandler = Asset<WorldHandler>("World Handler")
                .SetField("_worldRendererPrefab", Asset<WorldRenderer>("World Renderer")
                    .SetField("_chunkRendererClusterPrefab", Asset<ChunkRendererCluster>("Chunk Renderer Cluster")))
                .SetField("_worldBlockDamageRendererPrefab", Asset<WorldBlockDamageRenderer>("World Block Damage Renderer")
                    .SetField("_damageRendererPrefab", damageRenderer)
                    .SetField("_damageTextureIds", new[] { "damage_0", "damage_1", "damage_2", "damage_3" }));
            return Create<WorldManager>("World Manager", manager => manager.SetField("_worldHandlerPrefab", worldHandler));
        }

        /// <summary>
        /// The player as clients see it.
        /// </summary>
        public static Player BuildPlayerPrefab()
        {
            // CreateAsset makes the prefab as an asset with these five components, and the model
            // is then built on its Model child.
            var player = GameObject.CreateAsset("Player", typeof(Player), typeof(SharedPlayer), typeof(PlayerController), typeof(VoxelRigidbody), typeof(TransparencyController));
            var sharedPlayer = player.GetComponent<SharedPlayer>();
            PlayerAnimator model = BuildPlayerModel(Child<Transform>(player.transform, "Model").gameObject, sharedPlayer);
            // The animator gets the controller and the rigidbody, SharedPlayer gets the animator,
            // and Player gets SharedPlayer and the Animator that BuildPlayerModel added to the
            // model.
            model.SetField("_playerController", player.GetComponent<PlayerController>()).SetField("_rigidbody", player.GetComponent<VoxelRigidbody>());
            sharedPlayer.SetField("_playerAnimator", model);
            return player.GetComponent<Player>().SetField("_sharedPlayer", sharedPlayer).SetField("_animator", model.GetComponent<Animator>());
        }

        public static SpeechBubbleManager BuildSpeechBubbles()
        {
            // The bubble prefab is an anchored UI asset with a SpeechBubble added, and its Text
            // child serves as the bubble's text.
            var bubble = Asset<UIWorldAnchor>("Speech Bubble").gameObject.AddComponent<SpeechBubble>();
            bubble.SetField("_text", Child<TextMeshProUGUI>(bubble.transform, "Text"));
            return Create<SpeechBubbleManager>("Speech Bubble Manager", manager => manager.SetField("_speechBubblePrefab", bubble));
        }

        /// <summary>
        /// The chat panel: its input (hidden until opened), drag area and a log per channel.
        /// </summary>
        public static ChatUI BuildChat()
        {
            // One message row prefab is shared by every channel's log, with dark and light
            // background sprites.
            var row = Asset<ChatMessageUI>("Chat Message");
            row.SetField("_imageBackground", row.gameObject.AddComponent<Image>())
                .SetField("_imagePlayerIcon", Child<Image>(row.transform, "Player Icon"))
                .SetField("_textMessage", Child<TextMeshProUGUI>(row.transform, "Text"))
                .SetField("_backgroundDark", BlankSprite("Dark"))
                .SetField("_backgroundLight", BlankSprite("Light"));

            return Create<ChatUI>("Chat", chat =>
            {
                var input = Child<TMP_InputField>(chat.transform, "Chat Input");
                // The input starts hidden; the host's chat path calls ShowInput(true) and then
                // finds this field with inactive children included.
                input.gameObject.SetActive(false);
                chat.SetField("_inputGameObject", input.gameObject)
                    .SetField("_inputChat", input)
                    .SetField("_dragArea", Child<DragArea>(chat.transform, "Drag Area"));

                // The channel tabs, in the order of Channel.
                UnityAction[] tabClicks = { chat.SetActiveChannelWorld, chat.SetActiveChannelPM, chat.SetActiveChannelGlobal, chat.SetActiveChannelSystem };
                foreach (Channel channel in Enum.GetValues<Channel>())
                {
                    // Names come from the enum value, so each channel gets a "<channel> Log" and a
                    // "<channel> Channel", and the click command finds its tab button by the
                    // latter name.
                    var log = Child<ChatLog>(chat.transform, channel + " Log");
                    log.SetField("_chatMessagePrefab", row).SetField("_content", Child<RectTransform>(log.transform, "Content"));
                    var tab = Child<ChatChannelUI>(chat.transform, channel + " Channel").SetField("_channel", channel).SetField("_chatLog", log);
                    tab.gameObject.AddComponent<Button>().onClick.AddListener(tabClicks[(int)channel]);
                }
            });
        }

        private static Sprite BlankSprite(string name)
        {
            // A 1×1 texture becomes a sprite covering the whole texture, with its pivot at the
            // centre, one pixel per unit and no extrusion.
            return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1, 0, SpriteMeshType.FullRect);
        }
    }
}
