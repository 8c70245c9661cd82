/*
 * Option data for one or more artboards. Each artboard names a renderer and material slot to draw
 * on, a resolution and how width and height follow the object's scale, and a canvas and button
 * that activate it. It also lists predefined texture elements, optional edge parts and mirror
 * surfaces. The class holds only serialized settings, and the nested types group them per
 * artboard.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProductCreator.Runtime.Shared.Options
{
    public class Artboards : ProductOptionBase
    {
        [Serializable]
        public class Artboard
        {
            public Renderer renderer;
            public int materialIndex;
            public bool keepTransparency;
            public bool unlitArtboard;
            public Vector2 artboardResolution;
            public ScaleMode widthScaleWith;
            public ScaleMode heightScaleWith;
            public Canvas buttonCanvas;
            public Button activatorButton;

            public PredefinedElement[] predefinedElements;
            public OptionalPart[] optionalParts;
            public Mirror[] mirrors;
        }

        [Serializable]
        public enum ScaleMode : byte
        {
            None = 0,
            AxisX = 1,
            AxisY = 1 << 1,
            AxisZ = 1 << 2,
            /// <summary>
            /// Equals 5, the X bit (1) and the Z bit (4) together, so a bit test on this value
            /// finds both axes.
            /// </summary>
            HypotenuseXZ = AxisX | AxisZ,
        }
        
        [Serializable]
        public enum PlaneSide : byte
        {
            Left = 1,
            Right = 2,
            Bottom = 3,
            Top = 4,
        }

        [Serializable]
        public class OptionalPart
        {
            public PlaneSide side;
            public int size;
            
            /// <summary>
            /// Ties this part to another option through that option's id.
            /// </summary>
            public SerializableGuid optionIdThatSwitchesPart;
        }

        [Serializable]
        public class Mirror
        {
            public Renderer renderer;
            public int materialIndex;
            public bool decreaseResolution = true;
            public bool updateWhileEditing;
        }

        [Serializable]
        public class PredefinedElement
        {
            public Texture2D texture;
            public float rotation;
            public Vector2 position;
            public Vector2 size;
        }

        public Artboard[] artboards;
    }
}
