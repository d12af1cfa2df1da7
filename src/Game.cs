/*
 * Scene-local singleton that, when a server is running at Start, loads the local world "test" or
 * generates a new one and hands it to WorldManager. It also offers static helpers that outline
 * blocks, voxel colliders and voxel boxes with Debug.DrawLine for a given color and duration. The
 * block and collider helpers turn their input into two opposite corners and pass them to
 * DebugDrawBox, which draws the twelve edges of the axis-aligned box between them.
 * DebugDrawVoxelBox instead draws only a flat rectangle.
 */
using System;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;

using MyBlocks.Networking;
using MyBlocks.UI;
using MyBlocks.WorldGeneration;
using MyBlocks.WorldGeneration.Generation;
using UnityEngine;
using Server = PhoenixLib.RiptideNetworking.Server;

namespace MyBlocks
{
    public class Game : SingletonBehaviour<Game>
    {
        #region Fields

        
        #endregion


        #region Properties

        /// <summary>
        /// Not kept across scene loads, so each scene that contains this component gets its own
        /// instance and its own Start.
        /// </summary>
        public override bool KeepAliveBetweenScenes => false;
        #endregion


        #region Methods


        protected override void Awake()
        {
            base.Awake();

            // duplicate game instance, return

            if (Instance != this)
                return;
        }
        private void Start()
        {
            // World loading runs only while the Riptide server is running, so a client without a
            // local server skips it.
            if (Server.IsRunning) LoadTestWorld();
        }

        /// <summary>
        /// Draws an outline of a block in debug mode, that only the local player can see
        /// </summary> 
        public static void DebugDrawOutlineOfBlock(Vector2Int blockPos, Color color, float duration)
        {
            // A block is one grid cell at z = 0, so block (3,5) is outlined as the unit cube from
            // (3,5,0) to (4,6,1).
            Vector3 bmin = new Vector3(blockPos.x, blockPos.y);
            DebugDrawBox(bmin, bmin + Vector3.one, color, duration);
        }

        /// <summary>
        /// Draws an outline of a collision box in debug mode, that only the local player can see
        /// </summary> 
        public static void DebugDrawOutlineOfCollisionBox(VoxelPhysics.VoxelCollider collider, Color color, float duration)
        {
            var box = collider.GetVoxelBox();
            // The collider's bounds are relative to its StartPoint, so both corners are offset by
            // it to get world positions.
            DebugDrawBox(box.StartPoint + box.Bounds.Min, box.StartPoint + box.Bounds.Max, color, duration);
        }

        /// <summary>
        /// Draws an custom outline in debug mode, that only the local player can see
        /// </summary> 

        public static void DebugDrawBox(Vector3 minBounds, Vector3 maxBounds, Color color, float duration)
        {
            // The first four lines are the bottom face at minimum y, connecting the four corners
            // of the x/z rectangle.
            Debug.DrawLine(new Vector3(minBounds.x, minBounds.y, minBounds.z), new Vector3(maxBounds.x, minBounds.y, minBounds.z), color, duration);
            Debug.DrawLine(new Vector3(minBounds.x, minBounds.y, minBounds.z), new Vector3(minBounds.x, minBounds.y, maxBounds.z), color, duration);
            Debug.DrawLine(new Vector3(maxBounds.x, minBounds.y, maxBounds.z), new Vector3(minBounds.x, minBounds.y, maxBounds.z), color, duration);
            Debug.DrawLine(new Vector3(maxBounds.x, minBounds.y, maxBounds.z), new Vector3(maxBounds.x, minBounds.y, minBounds.z), color, duration);

            // The same rectangle repeated at maximum y gives the top face.
            Debug.DrawLine(new Vector3(minBounds.x, maxBounds.y, minBounds.z), new Vector3(maxBounds.x, maxBounds.y, minBounds.z), color, duration);
            Debug.DrawLine(new Vector3(minBounds.x, maxBounds.y, minBounds.z), new Vector3(minBounds.x, maxBounds.y, maxBounds.z), color, duration);
            Debug.DrawLine(new Vector3(maxBounds.x, maxBounds.y, maxBounds.z), new Vector3(minBounds.x, maxBounds.y, maxBounds.z), color, duration);
            Debug.DrawLine(new Vector3(maxBounds.x, maxBounds.y, maxBounds.z), new Vector3(maxBounds.x, maxBounds.y, minBounds.z), color, duration);

            // These four lines are the vertical edges joining each bottom corner to the top corner
            // above it.
            Debug.DrawLine(new Vector3(minBounds.x, minBounds.y, minBounds.z), new Vector3(minBounds.x, maxBounds.y, minBounds.z), color, duration);
            Debug.DrawLine(new Vector3(minBounds.x, minBounds.y, maxBounds.z), new Vector3(minBounds.x, maxBounds.y, maxBounds.z), color, duration);
            Debug.DrawLine(new Vector3(maxBounds.x, minBounds.y, minBounds.z), new Vector3(maxBounds.x, maxBounds.y, minBounds.z), color, duration);
            Debug.DrawLine(new Vector3(maxBounds.x, minBounds.y, maxBounds.z), new Vector3(maxBounds.x, maxBounds.y, maxBounds.z), color, duration);
        }
        
        /// <summary>
        /// Draws an outline of a voxel box in a debug mode, that only the local player can see
        /// </summary> 
        public static void DebugDrawVoxelBox(VoxelPhysics.VoxelBox voxelBox , Color color, float duration)
        {
            // Only the x/y rectangle is drawn; every point keeps StartPoint's z, since the bounds
            // are added through two-component vectors.
            var spos = (Vector3)voxelBox.StartPoint;
            Debug.DrawLine(spos + new Vector3(voxelBox.Bounds.Min.x, voxelBox.Bounds.Min.y), spos + new Vector3(voxelBox.Bounds.Min.x, voxelBox.Bounds.Max.y), color, duration);
            Debug.DrawLine(spos + new Vector3(voxelBox.Bounds.Min.x, voxelBox.Bounds.Max.y), spos + new Vector3(voxelBox.Bounds.Max.x, voxelBox.Bounds.Max.y), color,
                duration);
            Debug.DrawLine(spos + new Vector3(voxelBox.Bounds.Max.x, voxelBox.Bounds.Max.y), spos + new Vector3(voxelBox.Bounds.Max.x, voxelBox.Bounds.Min.y), color,
                duration);
            Debug.DrawLine(spos + new Vector3(voxelBox.Bounds.Max.x, voxelBox.Bounds.Min.y), spos + new Vector3(voxelBox.Bounds.Min.x, voxelBox.Bounds.Min.y), color,
                duration);
        }

        private void LoadTestWorld()
        {
            // Generation runs only when TryLoadWorldLocal reports that no local world named "test"
            // could be loaded.
            if (!WorldManager.Instance.TryLoadWorldLocal("test"))
            {
                Debug.Log("No test world found. Generating a new world.");
                // Builds a 200 by 100 world using the plains biome; the float drawn from -1000 to
                // 1000 is new on each run, so each newly generated test world can differ.
                var world = WorldGenerator.GenerateWorld("test", new Vector2Int(200,100), BaseMod.BiomePlains.Identifier,UnityEngine.Random.Range(-1000f,1000f), 26);
                WorldManager.Instance.CreateWorldHandler(world);
            }
        }
        #endregion

    }

}
