/*
 * Loads animation emotes from resources, registers one server command per emote, and relays emotes
 * to clients. When a player runs an emote command on the server, the command finds that player's
 * client and sends the username and lower-cased command key to the players in the client's active
 * world. Each client then shows a localized chat line and, if the key names a loaded emote, plays
 * its animation on the matching entity.
 */
using MyBlocks.Chat;
using MyBlocks.Networking;
using PhoenixLib.Localization;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace MyBlocks
{
    public class EmoteManager : Singleton<EmoteManager>
    {
        public Dictionary<string, AnimationEmote> EmoteDictionary { get; private set; } = new Dictionary<string, AnimationEmote>();

        private AnimationEmote[] _animationEmotes;

        #region Public Methods

        protected override void Initialize()
        {
            base.Initialize();

            // Load animation emotes.
            ReloadAnimationEmotes();
        }

        private void ReloadAnimationEmotes()
        {
            EmoteDictionary.Clear();

            _animationEmotes = Resources.LoadAll<AnimationEmote>("Animation Emotes");

            // The command handler and the dictionary both use the lower-cased command key, so the
            // id sent over the network matches the client's dictionary key. Emotes whose keys
            // differ only by case overwrite one another in the dictionary.
            foreach (AnimationEmote emote in _animationEmotes) {
                // Server command.
                CommandManager.Instance.Register(new ServerCommand(emote.CommandKey, LocalizationManager.Instance.Localize($"emote.{emote.CommandKey.ToLower()}.description"),
                    (_, executer, _, _) => {
                        ServerClient serverClient = ServerClient.GetClient(executer.ServerClientId);
                        ServerSendEmote(
                            serverClient.ActiveWorldHandler,
                            serverClient.Username,
                            emote.CommandKey.ToLower());
                        return CommandExecutionResult.Success;
                    }));

                EmoteDictionary[emote.CommandKey.ToLower()] = emote;
            }
        }

        #endregion

        #region Networking

        private static void ServerSendEmote(WorldHandler worldHandler, string entityId, string emoteId)
        {
            // A client with no active world sends nothing.
            if (worldHandler == null)
                return;

            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.Emote);
            message.AddString(entityId);
            message.AddString(emoteId);
            worldHandler.ServerSendMessageToWorldPlayers(message);
        }

        [MessageHandler((ushort)ServerToClientId.Emote)]
        private static void ClientHandleEmote(Message message)
        {
            string entityName = message.GetString();
            string emoteId = message.GetString();

            // The chat output below does not depend on this lookup; for an unknown emote id only
            // the animation part is skipped.
            bool isEmote = EmoteManager.Instance.EmoteDictionary.TryGetValue(emoteId, out AnimationEmote emote);

            // The sender's username decides between the .execute.self and .execute.other keys, and
            // the latter fills ENTITY with that name.
            if (entityName == Player.GetLocalPlayer().Username) {
                ChatManager.Instance.ClientShowChatMessage(LocalizationManager.Instance.Localize("emote." + emoteId + ".execute.self"));
            }
            else {
                ChatManager.Instance.ClientShowChatMessage(LocalizationManager.Instance.Localize("emote." + emoteId + ".execute.other", new() {
                    ["ENTITY"] = entityName
                }));
            }

            #region Entity Emote

            if (isEmote) {
                Entity entity = Player.GetPlayerByName(entityName);

                if (!string.IsNullOrEmpty(emote.AnimationStateName) && entity != null) {
                    entity.PlayAnimation(emote.AnimationStateName);
                }

                // If no entity was found, or the entity is not a Player, player is null and the
                // player emote is skipped.
                Player player = entity as Player;
                player?.SharedPlayer.PlayerAnimator?.PlayAnimation(emote.PlayerEmote);
            }

            #endregion
        }

        #endregion
    }
}
