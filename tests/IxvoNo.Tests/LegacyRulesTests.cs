/*
 * Tests scene rules in a Unity environment: choosing the closest enabled clip-on target, the floor
 * front end passing its calls to the scene's floor controller, and node creation and
 * initialization. Objects that a test builds are parented under root, and Dispose destroys root.
 * Wall builds a product holding one clip-on target with two path samples along local x, so the
 * distance from a nearby prop depends only on the wall's z.
 */
using IxvoNo.SceneControllers;
using UnityEngine;
using UnityExtensions.NodeSystem;
using Xunit;
using static ProductCreator.Runtime.Shared.Components.ClipOnTarget;

namespace IxvoNo.Tests
{
    public class LegacyRulesTests : TestEnvironment
    {
        private readonly GameObject root = new GameObject("LegacyRules");

        /// <summary>
        /// Destroying root also destroys every object parented under it. This runs before the base
        /// environment is torn down.
        /// </summary>
        public override void Dispose()
        {
            Object.Destroy(root);
            base.Dispose();
        }

        private class ReadyWhenToldNode : NodeBase
        {
            /// <summary>
            /// The field is static, so it is shared by every instance and every test. The node test
            /// sets it to false first.
            /// </summary>
            public static bool Ready;
            public int Initializations;
            /// <summary>
            /// The second entry follows Ready, and the test shows that Initialize does not run
            /// while Ready is false.
            /// </summary>
            protected override bool[] EverythingIsReadyForInit() => new[] { true, Ready };
            /// <summary>
            /// Counts calls, so the test can show that initialization happens exactly once.
            /// </summary>
            protected override void Initialize() => Initializations++;
            /// <summary>
            /// Gives the test access to the protected ExecuteAfterInitialization.
            /// </summary>
            public void AfterInitialization(System.Action action) => ExecuteAfterInitialization(action);
        }

        /// <summary>A wall product with a clip-on target along its local x axis, facing +z, at the given z.</summary>
        private ProductControllerClipOnTarget Wall(string name, float z)
        {
            var wall = new GameObject(name);
            wall.transform.SetParent(root.transform);
            wall.transform.position = new Vector3(0, 0, z);
            wall.AddComponent<ProductController>();
            var targetObject = new GameObject(name + "Target");
            // The object stays inactive until pathSamples is set, so the component is only enabled
            // once its samples exist.
            targetObject.SetActive(false);
            targetObject.transform.SetParent(wall.transform, false);
            var target = targetObject.AddComponent<ProductControllerClipOnTarget>();
            target.pathSamples = new[]
            {
                new PathSample { localPosition = new Vector3(-1, 0, 0), normalizedPosition = 0f },
                new PathSample { localPosition = new Vector3(1, 0, 0), normalizedPosition = 0.5f },
            };
            targetObject.SetActive(true);
            return target;
        }

        [Fact]
        public void AClipOnFindsTheNearestEnabledTarget()
        {
            // The prop stands at x 0.2, which is inside the targets' x span from -1 to 1, so each
            // distance is only along z. Near is 0.1 away (0.01 squared), middle 0.3 (0.09), and
            // far 0.4 (0.16).
            var middle = Wall("MiddleWall", 0.5f);
            var near = Wall("NearWall", 0.1f);
            Wall("FarWall", 0.6f);
            var prop = new GameObject("Prop");
            prop.transform.SetParent(root.transform);
            prop.transform.position = new Vector3(0.2f, 0, 0.2f);
            prop.AddComponent<ProductController>();
            var clipOn = prop.AddComponent<ProductControllerOptionClipOn>();

            Assert.True(ClipOnController.TryFindClosest(clipOn, true, out var result));
            Assert.Same(near, result.target);
            Assert.Equal(0.01f, result.sqrDistance, 4);

            // With the near target disabled, the search skips it and returns the middle wall at
            // 0.09.
            near.enabled = false;
            Assert.True(ClipOnController.TryFindClosest(clipOn, true, out result));
            Assert.Same(middle, result.target);
            Assert.Equal(0.09f, result.sqrDistance, 4);
        }

        [Fact]
        public void TheFloorFrontEndHandsOnToTheScenesFloorController()
        {
            var floorObject = new GameObject("Floor");
            floorObject.transform.SetParent(root.transform);
            var floor = floorObject.AddComponent<BelnoMex.Scene.Floor.Controller>();
            // Once the scene controller exists, the floor reads as enabled.
            Assert.True(BelnoMex.Core.FloorController.GetFloorEnabled());

            // Settings made through the static front end are visible both on the scene controller
            // and back through the front end.
            BelnoMex.Core.FloorController.SetFloorEnabled(false);
            BelnoMex.Core.FloorController.SetFloorMaterial("Oak");

            Assert.False(floor.GetFloorEnabled());
            Assert.Equal("Oak", floor.GetFloorMaterial());
            Assert.False(BelnoMex.Core.FloorController.GetFloorEnabled());
            Assert.Equal("Oak", BelnoMex.Core.FloorController.GetFloorMaterial());
            // Only one scene floor controller exists, so the front end did not create a second
            // one.
            Assert.Single(Object.FindObjectsOfType<BelnoMex.Scene.Floor.Controller>());
        }

        [Fact]
        public void ANodeIsMadeOnceAndInitializesOnlyWhenReady()
        {
            ReadyWhenToldNode.Ready = false;
            var node = NodesController.GetExistingNodeOrCreateNew<ReadyWhenToldNode>();
            node.transform.SetParent(root.transform);
            // A second request returns the node that already exists.
            Assert.Same(node, NodesController.GetExistingNodeOrCreateNew<ReadyWhenToldNode>());
            int ran = 0;
            node.AfterInitialization(() => ran++);

            // Two frames pass while Ready is false, so the node is not initialized and the queued
            // action has not run.
            FrameLoop.RunFrame();
            FrameLoop.RunFrame();
            Assert.False(node.IsInitialized);
            Assert.Equal(0, ran);

            ReadyWhenToldNode.Ready = true;
            // Within two frames of Ready turning true, Initialize runs once and the queued action
            // runs once.
            FrameLoop.RunFrame();
            FrameLoop.RunFrame();
            Assert.True(node.IsInitialized);
            Assert.Equal(1, node.Initializations);
            Assert.Equal(1, ran);
            // An action queued after initialization runs straight away, which raises ran to 2
            // without another frame.
            node.AfterInitialization(() => ran++);
            Assert.Equal(2, ran);
        }
    }
}
