/*
 * Drives one or more artboard surfaces on a product prefab. Each configured renderer material slot
 * gets its own cloned material, and that material's main texture shows the predefined and user
 * artboard elements composed by an ImageCombiner. Index-based public calls lazily create a private
 * Banner for the BannerInfo at that position and forward to it. The Banner redraws, pushes the
 * resulting texture to its material clones and mirror renderers, and picks between a normal and a
 * self-lit material. The option value is the user elements of every banner, serialized as packs
 * keyed by renderer name and material index. Static helpers write shader properties only where the
 * shader declares them, and derive a convex UV outline from projection data that is passed on as
 * the artboard frame shape.
 */
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.DTS;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Links;
using IxvoNo.Root;
using BelnoMex.ImageTools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using ArtboardProjectionEntry = IxvoNo.SceneControllers.ArtboardProjectionData.Entry;
using ArtboardProjectionTriangle = IxvoNo.SceneControllers.ArtboardProjectionData.Triangle;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionBannerMulti : ProductControllerOptionBase, IArtboard
    {
        /// <summary>
        /// Positions in BannersInfo whose self-illumination follows the front and back lights
        /// switchers; IsBannerSelfIlluminationEnabled returns false for every other index.
        /// </summary>
        private const int FrontBannerLightsIndex = 0;
        private const int BackBannerLightsIndex = 1;
        private const float BannerLightsSelfIllumination = 0f;
        /// <summary>
        /// Shader names looked up with Shader.Find when a material clone is moved between the lit
        /// and unlit HDRP shaders.
        /// </summary>
        private const string HdrpLitShaderName = "HDRP/Lit";
        private const string HdrpUnlitShaderName = "HDRP/Unlit";
        /// <summary>
        /// Matched ordinally against each geometry switcher's name key; each side accepts either
        /// its current key or its legacy key.
        /// </summary>
        private const string FrontBannerLightsLocalizationKey = "BannerLights";
        private const string BackBannerLightsLocalizationKey = "BannerLightsBack";
        private const string LegacyFrontBannerLightsLocalizationKey = "BannerLight";
        private const string LegacyBackBannerLightsLocalizationKey = "BackLights";
        /// <summary>
        /// Property names are written only through the SetXIfPresent helpers, so one code path
        /// serves lit, unlit and standard shaders whether or not they declare a given property.
        /// </summary>
        private const string BaseColorProperty = "_BaseColor";
        private const string BaseColorMapProperty = "_BaseColorMap";
        private const string ColorProperty = "_Color";
        private const string MainTextureProperty = "_MainTex";
        private const string UnlitColorProperty = "_UnlitColor";
        private const string UnlitColorMapProperty = "_UnlitColorMap";
        private const string EmissiveColorMapProperty = "_EmissiveColorMap";
        private const string EmissionMapProperty = "_EmissionMap";
        private const string EmissiveColorProperty = "_EmissiveColor";
        private const string EmissiveColorLdrProperty = "_EmissiveColorLDR";
        private const string EmissionColorProperty = "_EmissionColor";
        private const string EmissiveIntensityProperty = "_EmissiveIntensity";
        private const string UseEmissiveIntensityProperty = "_UseEmissiveIntensity";
        private const string AlbedoAffectEmissiveProperty = "_AlbedoAffectEmissive";
        private const string EmissiveExposureWeightProperty = "_EmissiveExposureWeight";
        /// <summary>
        /// Disabled on every material that ApplySelfIllumination touches.
        /// </summary>
        private const string EmissiveColorMapKeyword = "_EMISSIVE_COLOR_MAP";
        private static readonly Color SelfIlluminationColor = new Color(0f, 0f, 0f, 1f);
        private static readonly Color NoIlluminationColor = new Color(0f, 0f, 0f, 1f);
        /// <summary>
        /// Self-illumination predicate given to banners with unlitArtboard set, so those banners
        /// select their self-lit material whatever their index.
        /// </summary>
        private static readonly Func<int, bool> AlwaysSelfLit = _ => true;

        //prefab controller
        public List<BannerInfo> BannersInfo;
        /// <summary>
        /// Called with the banner index when that banner's activator button is clicked; Start and
        /// SetBannerActivatorCallback keep it non-null, using a no-op when no callback is supplied.
        /// </summary>
        private System.Action<int> bannerActivator;
        /// <summary>
        /// Last scale received by ProductScaleChanged; starts at one, so artboard resolutions equal
        /// their configured values until a scale arrives.
        /// </summary>
        private Vector3 artboardsScale = Vector3.one;
        //data
        private Dictionary<BannerInfo, Banner> banners = new Dictionary<BannerInfo, Banner>();
        /// <summary>
        /// Set once by ResolveBannerLightsSwitchers; a switcher added to the object after that scan
        /// is not found.
        /// </summary>
        private ProductControllerOptionGeometrySwitcher frontBannerLightsSwitcher;
        private ProductControllerOptionGeometrySwitcher backBannerLightsSwitcher;
        /// <summary>
        /// Marks the switcher scan as done even when it matched nothing.
        /// </summary>
        private bool bannerLightsSwitchersResolved;
        /// <summary>
        /// Edge of the artboard an optional part sits on; GetViewableArea shrinks the viewable
        /// rectangle from that edge while the part is hidden.
        /// </summary>
        [Serializable] public enum PlaneSide : byte { Left = 1, Right = 2, Bottom = 3, Top = 4 };

        //prefab controller classes, can't be generic because unity serialization doesn't support generic classes
        [Serializable]
        public class BannerInfo
        {
            //prefab controller
            public Renderer bannerRenderer;
            /// <summary>
            /// Slot in bannerRenderer.sharedMaterials that receives the artboard material; together
            /// with the renderer name it identifies the banner in the serialized value.
            /// </summary>
            public int materialIndex = 0;
            /// <summary>
            /// When set and the render config supplies an unlit transparent artboard material, the
            /// self-lit variant is cloned from that material, and the final composed image is
            /// converted with transparency kept.
            /// </summary>
            public bool keepTransparency = false;
            /// <summary>
            /// Makes the banner build both a normal and a self-lit material, show the self-lit one,
            /// and clear emission on the normal one.
            /// </summary>
            public bool unlitArtboard = false;
            /// <summary>
            /// Artboard size in pixels before product scaling; each axis ends up at least 2.
            /// </summary>
            public Vector2 artboardResolution;
            public ScaleMode ArtboardWidthScaledWith = ScaleMode.None;
            public ScaleMode ArtboardHeightScaledWith = ScaleMode.None;
            public Canvas buttonCanvas;
            public Button activator;
            public List<ImageEditorElementForPrefab> predefinedElements;
            public List<BannerArtboardImageMirror> mirrors;
            public List<BannerOptionalPart> optionalParts;

            /// <summary>
            /// Values are matched one by one in Scale rather than combined as flags; HypotenuseXZ
            /// scales by the length of (scale.x, scale.z) divided by the length of (1, 1).
            /// </summary>
            public enum ScaleMode : byte { None = 0, AxisX = 1, AxisY = 2, AxisZ = 4, HypotenuseXZ = 5 }
        }

        [Serializable]
        public class BannerOptionalPart
        {
            /// <summary>
            /// When the linked option reports the part hidden, partSize artboard pixels are cut
            /// from the partSide edge of the viewable area.
            /// </summary>
            public PlaneSide partSide;
            public int partSize;
            public LinkToProductOption linkToProductOption;
        }

        [Serializable]
        public class BannerArtboardImageMirror
        {
            /// <summary>
            /// Secondary renderer that copies the banner's current texture onto its own clone of
            /// the material at materialIndex, optionally downscaled.
            /// </summary>
            public Renderer renderer;
            public int materialIndex;
            public bool updateWhileEditing = false;
            public bool decreaseResolution = true;
            /// <summary>
            /// Clone created on the first ApplyTexture and put in place of originalSharedMaterial,
            /// which is kept so it can be restored.
            /// </summary>
            private Material uniqueInstance;
            private Material originalSharedMaterial;

            public void ApplyTexture(Texture tex, bool editInProgress, bool isBackgroundFallback = false)
            {
                // The first call swaps in a private clone, so later texture writes do not reach
                // the shared material asset.
                if (null == uniqueInstance)
                {
                    var array = renderer.sharedMaterials;

                    originalSharedMaterial = array[materialIndex];
                    uniqueInstance = Instantiate(originalSharedMaterial);
                    array[materialIndex] = uniqueInstance;
                    renderer.sharedMaterials = array;
                }
                // When the banner falls back to its background, the mirror puts its original
                // material back and destroys the clone; the next call without fallback clones it
                // again.
                if (isBackgroundFallback && originalSharedMaterial != null)
                {
                    var array = renderer.sharedMaterials;
                    array[materialIndex] = originalSharedMaterial;
                    renderer.sharedMaterials = array;
                    Destroy(uniqueInstance);
                    uniqueInstance = null;
                    return;
                }
                // Shrinks each dimension by a factor of 64 without transparency, e.g. a 1024x512
                // texture becomes 16x8.
                if (decreaseResolution && tex != null)
                {
                    var task = new ProcessTask { targetResolution = new Vector2(tex.width, tex.height) * 0.015625f, withTransparency = false };
                    tex = BelnoMex.ImageTools.Processor.Process(tex, task);
                }
                // During editing, mirrors without updateWhileEditing receive no texture until the
                // finished image is applied.
                if (editInProgress && !updateWhileEditing)
                    tex = null;

                ApplyArtboardTexture(uniqueInstance, tex);
            }
        }

        //middleware class
        private class Banner
        {
            /// <summary>
            /// Renderer and slot that AssignActiveMaterial writes into; both are re-read from the
            /// BannerInfo on every PrepareMaterial.
            /// </summary>
            private Renderer bannerRenderer;
            private int materialIndex;
            /// <summary>
            /// Per-banner clones; selfLitMaterial stays null unless useSelfIlluminationMaterials is
            /// set.
            /// </summary>
            private Material normalMaterial;
            private Material selfLitMaterial;
            /// <summary>
            /// Main texture of the normal clone at preparation time; it is the combiner's
            /// background and the texture shown when there is nothing to draw.
            /// </summary>
            private Texture backgroundTexture;
            private bool keepTransparency;

            /// <summary>
            /// User elements are null until the first SetDetails; predefined elements are null when
            /// the prefab lists none.
            /// </summary>
            private List<ArtboardElement> detailsFromUser;
            private List<ArtboardElement> detailsPredefined;
            /// <summary>
            /// Live combiner; it exists while the editor is open or while a combine is pending, and
            /// is consumed when its final image is baked.
            /// </summary>
            private ImageCombiner imageCombiner;
            private Vector2Int artboardResolution;
            private bool artboardEditorActivatedStatus = false;
            /// <summary>
            /// Token of the newest DrawMe call; an asynchronous combine result is applied only if
            /// no later DrawMe started in the meantime.
            /// </summary>
            private Guid currentDrawMeCallID;

            /// <summary>
            /// Last baked image, owned by this banner and destroyed when a newer one replaces it.
            /// </summary>
            private Texture2D previousImage;

            private List<BannerArtboardImageMirror> mirrors;
            private List<BannerOptionalPart> optionalParts;

            private IProduct_old product;
            private ImageCombiner.ArtboardFrameShape activeArtboardFrameShape;
            private readonly int bannerIndex;
            private readonly Func<int, bool> selfIlluminationEnabled;
            private readonly bool useSelfIlluminationMaterials;
            private Texture currentTexture;
            /// <summary>
            /// Null until the first apply, so the first unforced UpdateSelfIlluminationState still
            /// assigns a material.
            /// </summary>
            private bool? selfIlluminationApplied;

            public Banner(BannerInfo bannerInfo, Vector3 artboardsScale, IProduct_old product, int bannerIndex, Func<int, bool> selfIlluminationEnabled, bool useSelfIlluminationMaterials, ImageCombiner.ArtboardFrameShape activeArtboardFrameShape)
            {
                // Set before PrepareMaterial, because building the clones reads keepTransparency
                // and useSelfIlluminationMaterials.
                this.keepTransparency = bannerInfo.keepTransparency;
                this.bannerIndex = bannerIndex;
                this.selfIlluminationEnabled = selfIlluminationEnabled;
                this.useSelfIlluminationMaterials = useSelfIlluminationMaterials;
                this.PrepareMaterial(bannerInfo);
                this.CalculateArtboardResolution(bannerInfo, artboardsScale);

                if (bannerInfo.predefinedElements != null)
                {
                    this.detailsPredefined = new List<ArtboardElement>();
                    bannerInfo.predefinedElements.ForEach(x =>
                    {
                        // Elements without a texture are skipped and take no order slot, so
                        // orderInLayer runs 0, 1, 2 over the kept elements in list order.
                        if (x.Texture)
                        {
                            // The texture is wrapped as an image and cached locally so the element
                            // can refer to it by id.
                            var savedTexture = DTS.Image.Create(x.Texture);
                            Root.Root.Data.Images.CacheLocal(savedTexture);
                            var element = new ArtboardElement
                            {
                                textureId = savedTexture.id,
                                position = x.AnchoredPosition,
                                rotation = x.RotationAngle,
                                size = x.SizeDelta,
                                layer = ArtboardElement.Layer.predefined,
                                orderInLayer = this.detailsPredefined.Count
                            };
                            this.detailsPredefined.Add(element);
                        }
                    });
                }

                this.mirrors = bannerInfo.mirrors;
                this.optionalParts = bannerInfo.optionalParts;
                this.product = product;
                this.activeArtboardFrameShape = activeArtboardFrameShape;
            }

            /// <summary>
            /// Replaces or extends the user list, then redraws while keeping the existing combiner;
            /// null details with additive false empties the list.
            /// </summary>
            public void SetDetails(List<ArtboardElement> details, bool additive)
            {
                if (this.detailsFromUser == null)
                    this.detailsFromUser = new List<ArtboardElement>();

                if (!additive)
                    this.detailsFromUser.Clear();

                if (details != null)
                    this.detailsFromUser.AddRange(details);

                DrawMe(false);
            }

            public void SetArtboardEditorActivatedStatus(bool activated)
            {
                // Only a real change of status triggers a redraw.
                if (this.artboardEditorActivatedStatus != activated)
                {
                    this.artboardEditorActivatedStatus = activated;
                    DrawMe(false);
                }
            }

            /// <summary>
            /// Re-clones the materials and recomputes the resolution, then redraws with a new
            /// combiner, since the old one was built with the previous background and size.
            /// </summary>
            public void MaterialChanged(BannerInfo bannerInfo, Vector3 artboardsScale)
            {
                this.PrepareMaterial(bannerInfo);
                this.CalculateArtboardResolution(bannerInfo, artboardsScale);
                this.DrawMe(true);
            }

            /// <summary>
            /// A new combiner is forced because a combiner's resolution is fixed when it is
            /// created.
            /// </summary>
            public void ScaleChanged(BannerInfo bannerInfo, Vector3 artboardsScale)
            {
                this.CalculateArtboardResolution(bannerInfo, artboardsScale);
                this.DrawMe(true);
            }

            private void PrepareMaterial(BannerInfo bannerInfo)
            {
                this.bannerRenderer = bannerInfo.bannerRenderer;
                this.materialIndex = bannerInfo.materialIndex;
                // Reads the slot as it is currently assigned, which may be this banner's own clone
                // from an earlier call.
                var array = bannerInfo.bannerRenderer.sharedMaterials;
                var sourceMaterial = array[bannerInfo.materialIndex];

                // If the slot currently holds this banner's self-lit clone, the previous normal
                // clone is used as the source instead, so the new normal material is not derived
                // from the unlit variant.
                if (sourceMaterial == this.selfLitMaterial && this.normalMaterial != null)
                    sourceMaterial = this.normalMaterial;

                // Each call makes fresh clones rather than reusing the previous ones.
                this.normalMaterial = CreateNormalMaterial(sourceMaterial, useSelfIlluminationMaterials);
                this.selfLitMaterial = useSelfIlluminationMaterials ? CreateSelfLitMaterial(this.normalMaterial, this.keepTransparency, Root.Root.GlobalConfig.render) : null;
                array[bannerInfo.materialIndex] = this.normalMaterial;
                bannerInfo.bannerRenderer.sharedMaterials = array;

                this.backgroundTexture = this.normalMaterial.mainTexture;
                this.currentTexture = this.backgroundTexture;
                // Offset and scale are reset so the artboard texture maps 1:1 onto the main
                // texture coordinates of both clones.
                ResetArtboardTiling(this.normalMaterial);
                ResetArtboardTiling(this.selfLitMaterial);
                ApplyNormalArtboardMaterial(this.normalMaterial, this.currentTexture, !useSelfIlluminationMaterials);
                if (this.selfLitMaterial != null)
                    ApplySelfLitArtboardMaterial(this.selfLitMaterial, this.currentTexture);
                // Forced so the renderer receives one of the new clones even when the enabled
                // state has not changed.
                ApplySelfIlluminationState(true);
            }

            /// <summary>
            /// Example: resolution (1024, 512) with width on AxisX and scale.x = 1.5 gives a width
            /// of 1536, while a zero scale gives 0, which is raised to 2.
            /// </summary>
            private void CalculateArtboardResolution(BannerInfo bannerInfo, Vector3 scale)
            {
                int width = Scale(bannerInfo.artboardResolution.x, bannerInfo.ArtboardWidthScaledWith, scale);
                int height = Scale(bannerInfo.artboardResolution.y, bannerInfo.ArtboardHeightScaledWith, scale);
                this.artboardResolution = new Vector2Int(Mathf.Max(2, width), Mathf.Max(2, height));
            }

            /// <summary>
            /// Casting to int truncates toward zero, so 1023.9 becomes 1023.
            /// </summary>
            private static int Scale(float origin, BannerInfo.ScaleMode scaler, Vector3 scale)
            {
                int result;
                switch (scaler)
                {
                    case BannerInfo.ScaleMode.AxisX:
                        result = (int)(origin * scale.x);
                        break;
                    case BannerInfo.ScaleMode.AxisY:
                        result = (int)(origin * scale.y);
                        break;
                    case BannerInfo.ScaleMode.AxisZ:
                        result = (int)(origin * scale.z);
                        break;
                    case BannerInfo.ScaleMode.HypotenuseXZ:
                        // Example: scale (2, 1, 2) gives a length of about 2.83, divided by about
                        // 1.41, so the resolution doubles.
                        result = (int)(origin * (new Vector2(scale.x, scale.z).magnitude / Vector2.one.magnitude));
                        break;
                    default:
                        result = (int)origin;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Redraws the artboard through the combiner when there is something to show, otherwise
            /// falls back to the background. The final image is baked asynchronously and only by
            /// the newest call.
            /// </summary>
            private void DrawMe(bool destroyOldImageCombiner)
            {
                Guid myId = Guid.NewGuid();
                this.currentDrawMeCallID = myId;

                // Needed after a material or scale change, since a surviving combiner would keep
                // the old background and resolution.
                if (destroyOldImageCombiner && this.imageCombiner != null)
                {
                    this.imageCombiner.Destroy();
                    this.imageCombiner = null;
                }

                var dtsDetailsToDraw = GetCombinedDetails();

                // The combiner is used while the editor is open on this banner or while there is
                // at least one element.
                if (this.artboardEditorActivatedStatus || (dtsDetailsToDraw != null && dtsDetailsToDraw.Count > 0))
                {
                    // A new combiner's live image goes on the material at once and is flagged as
                    // edit in progress, so mirrors respect updateWhileEditing.
                    if (this.imageCombiner == null)
                    {
                        this.imageCombiner = new ImageCombiner(
                        dtsProgram: Root.Root.Data,
                        backgroundTexture: this.backgroundTexture,
                        renderConfig: Root.Root.GlobalConfig.render,
                        resolution: this.GetArtboardSize().FullImageResolution,
                        mode: ImageCombiner.Mode.Common);
                        this.SetTexture(this.imageCombiner.CombinedImage, true);
                    }
                    //freeze statuses for callback
                    bool editorActiveAtCall = this.artboardEditorActivatedStatus;
                    this.imageCombiner.Update(dtsDetailsToDraw, editorActiveAtCall, this.activeArtboardFrameShape).Done(() =>
                    {
                        // Bakes only when this is still the newest call, the editor was closed
                        // both when the call was made and now, and the combiner still exists;
                        // while editing, the combiner's live image stays on the material.
                        if (myId == this.currentDrawMeCallID && !editorActiveAtCall && !artboardEditorActivatedStatus && this.imageCombiner != null)
                        {
                            if (this.previousImage)
                                UnityEngine.Object.Destroy(this.previousImage);

                            // The conversion consumes the combiner, so the reference is dropped
                            // and the next DrawMe creates a new one.
                            this.previousImage = this.imageCombiner.ConvertToTexture2DAndDestroy(keepTransparency);
                            this.imageCombiner = null;
                            this.SetTexture(this.previousImage, false);
                        }
                    });
                }
                else
                {
                    // With nothing to draw, any live combiner is discarded before the background
                    // is restored.
                    if (this.imageCombiner != null)
                    {
                        this.imageCombiner.Destroy();
                        this.imageCombiner = null;
                    }
                    // The background fallback also makes each mirror restore its original
                    // material.
                    this.SetTexture(this.backgroundTexture, false, true);
                }
            }

            /// <summary>
            /// Pushes the texture to both clones and all mirrors, then re-asserts which clone the
            /// renderer shows.
            /// </summary>
            private void SetTexture(Texture tex, bool editInProgress, bool isBackgroundFallback = false)
            {
                this.currentTexture = tex;
                ApplyNormalArtboardMaterial(this.normalMaterial, this.currentTexture, !useSelfIlluminationMaterials);
                ApplySelfLitArtboardMaterial(this.selfLitMaterial, this.currentTexture);
                ApplySelfIlluminationState(true);

                if (this.mirrors != null)
                {
                    foreach (var mirror in this.mirrors)
                    {
                        mirror.ApplyTexture(tex, editInProgress, isBackgroundFallback);
                    }
                }
            }

            public void UpdateSelfIlluminationState()
            {
                ApplySelfIlluminationState(false);
            }

            /// <summary>
            /// With force false, the material is reassigned only when the predicate's answer
            /// differs from the last applied one; a null predicate means disabled.
            /// </summary>
            private void ApplySelfIlluminationState(bool force)
            {
                bool enabled = selfIlluminationEnabled != null && selfIlluminationEnabled(bannerIndex);
                if (!force && selfIlluminationApplied.HasValue && selfIlluminationApplied.Value == enabled)
                    return;

                selfIlluminationApplied = enabled;
                AssignActiveMaterial(enabled);
            }

            /// <summary>
            /// Returns early when the renderer is gone, the target clone is null, the slot is out
            /// of range or already holds the target, so sharedMaterials is written only on a real
            /// change.
            /// </summary>
            private void AssignActiveMaterial(bool selfLitEnabled)
            {
                if (bannerRenderer == null)
                    return;

                Material targetMaterial = selfLitEnabled ? selfLitMaterial : normalMaterial;
                if (targetMaterial == null)
                    return;

                Material[] sharedMaterials = bannerRenderer.sharedMaterials;
                if (materialIndex < 0 || materialIndex >= sharedMaterials.Length)
                    return;
                if (sharedMaterials[materialIndex] == targetMaterial)
                    return;

                sharedMaterials[materialIndex] = targetMaterial;
                bannerRenderer.sharedMaterials = sharedMaterials;
            }

            /// <summary>
            /// Predefined elements come first, then user elements. When only one list exists, that
            /// stored list itself is returned rather than a copy, and when both are null the result
            /// is null, which DrawMe treats as empty.
            /// </summary>
            private List<ArtboardElement> GetCombinedDetails()
            {
                if (this.detailsFromUser == null)
                    return this.detailsPredefined;
                else
                {
                    if (this.detailsPredefined == null)
                        return this.detailsFromUser;
                    var res = new List<ArtboardElement>();
                    res.AddRange(this.detailsPredefined);
                    res.AddRange(this.detailsFromUser);
                    return res;
                }
            }

            /// <summary>
            /// Returns a copy, so callers cannot change the stored list; returns null when
            /// SetDetails was never called.
            /// </summary>
            public List<ArtboardElement> GetDetails()
            {
                if (this.detailsFromUser != null)
                    return new List<ArtboardElement>(this.detailsFromUser);
                else
                    return null;
            }

            public ArtboardSize GetArtboardSize()
            {
                return new ArtboardSize
                {
                    FullImageResolution = this.artboardResolution,
                    ViewableArea = GetViewableArea(this.artboardResolution)
                };
            }

            /// <summary>
            /// Example: a 1000x500 artboard with a hidden 100-pixel Left part and a hidden 50-pixel
            /// Top part gives xMin 100 and yMax 450, a 900x450 viewable area.
            /// </summary>
            private RectInt GetViewableArea(Vector2Int fullSize)
            {
                RectInt viewableArea = new RectInt(Vector2Int.zero, fullSize);

                if (this.optionalParts != null)
                {
                    foreach (var optionalPart in this.optionalParts)
                    {
                        bool shown = true;
                        // Options that are missing or not switchable count as shown.
                        if (this.product.GetOption(optionalPart.linkToProductOption) is ISwitchablePart switchablePart)
                            shown = switchablePart.GetPartState().Value;

                        if (false == shown)
                        {
                            switch (optionalPart.partSide)
                            {
                                case PlaneSide.Left:
                                    viewableArea.xMin += optionalPart.partSize;
                                    break;
                                case PlaneSide.Right:
                                    viewableArea.xMax -= optionalPart.partSize;
                                    break;
                                case PlaneSide.Bottom:
                                    viewableArea.yMin += optionalPart.partSize;
                                    break;
                                case PlaneSide.Top:
                                    viewableArea.yMax -= optionalPart.partSize;
                                    break;
                            }
                        }
                    }
                }

                return viewableArea;
            }
        }

        //unity life
        void Start()
        {
            for (var i = 0; i < BannersInfo.Count; i++)
            {
                // A copy of the loop index, so each listener keeps its own banner index.
                var cache = i;
                var info = BannersInfo[cache];
                if (info.activator)
                {
                    // The listener reads the bannerActivator field at click time, so a callback
                    // set later takes effect without registering the listener again.
                    info.activator.onClick.AddListener(() => this.bannerActivator(cache));
                }

                if (info.buttonCanvas)
                    info.buttonCanvas.sortingOrder = 2;
            }
            // Hides the activator buttons and installs the no-op callback until a caller supplies
            // one.
            this.SetBannerActivatorCallback(null);
        }

        /// <summary>
        /// Creates a banner only for objects contained in BannersInfo and uses their list position
        /// as the banner index; unlitArtboard selects both the always-true predicate and the
        /// self-illumination materials.
        /// </summary>
        private void CreateBannerIfNotExists(BannerInfo bannerInfo)
        {
            if (this.BannersInfo.Contains(bannerInfo) && !this.banners.ContainsKey(bannerInfo))
            {
                var ind = this.BannersInfo.IndexOf(bannerInfo);
                bool unlitArtboard = bannerInfo.unlitArtboard;
                this.banners.Add(bannerInfo, new Banner(bannerInfo, artboardsScale, this.Product, ind, unlitArtboard ? AlwaysSelfLit : null, unlitArtboard, this.BuildActiveArtboardFrameShape(ind)));
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Acts only on objects that pass the name check: it makes sure banners 0 and 1 exist, then
        /// lets every banner reselect its material if its predicate's answer changed.
        /// </summary>
        private void UpdateBannerSelfIllumination()
        {
            if (!IsGrandFabricSelfLitCandidate())
                return;

            CreateBannerSelfIlluminationMaterialsIfNeeded();
            if (this.banners == null || this.banners.Count == 0)
                return;

            foreach (var banner in this.banners.Values)
            {
                banner.UpdateSelfIlluminationState();
            }
        }

        private void CreateBannerSelfIlluminationMaterialsIfNeeded()
        {
            if (this.BannersInfo == null || this.BannersInfo.Count == 0)
                return;

            CreateBannerForSelfIlluminationIfNeeded(FrontBannerLightsIndex);
            CreateBannerForSelfIlluminationIfNeeded(BackBannerLightsIndex);
        }

        /// <summary>
        /// Skips indices outside the list and entries without a renderer, since building a Banner
        /// reads that renderer's materials.
        /// </summary>
        private void CreateBannerForSelfIlluminationIfNeeded(int bannerIndex)
        {
            if (bannerIndex < 0 || bannerIndex >= this.BannersInfo.Count)
                return;

            var bannerInfo = this.BannersInfo[bannerIndex];
            if (bannerInfo == null || bannerInfo.bannerRenderer == null)
                return;

            CreateBannerIfNotExists(bannerInfo);
        }

        /// <summary>
        /// True only for index 0 or 1 on an object that passes the name check, and only when the
        /// matching switcher exists and its ValueBool is true.
        /// </summary>
        private bool IsBannerSelfIlluminationEnabled(int bannerIndex)
        {
            if (!IsGrandFabricSelfLitCandidate())
                return false;

            ResolveBannerLightsSwitchers();

            ProductControllerOptionGeometrySwitcher lightsSwitcher = null;
            if (bannerIndex == FrontBannerLightsIndex)
                lightsSwitcher = this.frontBannerLightsSwitcher;
            else if (bannerIndex == BackBannerLightsIndex)
                lightsSwitcher = this.backBannerLightsSwitcher;

            return lightsSwitcher != null && lightsSwitcher.ValueBool;
        }

        /// <summary>
        /// The name check is a case-insensitive prefix match on the GameObject name.
        /// </summary>
        private bool IsGrandFabricSelfLitCandidate()
        {
            return !string.IsNullOrEmpty(this.gameObject.name)
                && this.gameObject.name.StartsWith("egf_", StringComparison.OrdinalIgnoreCase);
        }

        private void ResolveBannerLightsSwitchers()
        {
            if (this.bannerLightsSwitchersResolved)
                return;

            this.bannerLightsSwitchersResolved = true;
            // When several switchers match the same side, the last one in component order wins.
            var switchers = GetComponents<ProductControllerOptionGeometrySwitcher>();
            foreach (var switcher in switchers)
            {
                if (switcher == null)
                    continue;

                var localizationKey = switcher.NameKey.GetLocalizationKey();
                if (IsFrontBannerLightsKey(localizationKey))
                    this.frontBannerLightsSwitcher = switcher;
                else if (IsBackBannerLightsKey(localizationKey))
                    this.backBannerLightsSwitcher = switcher;
            }
        }

        private static bool IsFrontBannerLightsKey(string localizationKey)
        {
            return string.Equals(localizationKey, FrontBannerLightsLocalizationKey, StringComparison.Ordinal)
                || string.Equals(localizationKey, LegacyFrontBannerLightsLocalizationKey, StringComparison.Ordinal);
        }

        private static bool IsBackBannerLightsKey(string localizationKey)
        {
            return string.Equals(localizationKey, BackBannerLightsLocalizationKey, StringComparison.Ordinal)
                || string.Equals(localizationKey, LegacyBackBannerLightsLocalizationKey, StringComparison.Ordinal);
        }

        /// <summary>
        /// Clones the source. When self-illumination materials are in use and the source uses the
        /// HDRP unlit shader, it moves the clone to the HDRP lit shader so the normal variant is
        /// lit, and logs a warning and keeps the source shader if that lookup fails.
        /// </summary>
        private static Material CreateNormalMaterial(Material sourceMaterial, bool useSelfIlluminationMaterials)
        {
            var normalMaterial = Instantiate(sourceMaterial);
            if (!useSelfIlluminationMaterials || normalMaterial.shader == null || normalMaterial.shader.name != HdrpUnlitShaderName)
                return normalMaterial;

            var litShader = Shader.Find(HdrpLitShaderName);
            if (litShader != null)
                normalMaterial.shader = litShader;
            else
                Debug.LogWarningFormat("Could not find shader {0}; GrandFabric banner normal material will keep the source shader.", HdrpLitShaderName);

            return normalMaterial;
        }

        /// <summary>
        /// Clones the config's unlit transparent artboard material when transparency is kept and
        /// that material exists; otherwise clones the source and moves it to the HDRP unlit shader,
        /// keeping the source shader with a warning if it cannot be found.
        /// </summary>
        private static Material CreateSelfLitMaterial(Material sourceMaterial, bool keepTransparency, RenderConfig renderConfig)
        {
            if (keepTransparency && renderConfig != null && renderConfig.artboardUnlitTransparentMaterial != null)
                return Instantiate(renderConfig.artboardUnlitTransparentMaterial);

            var material = Instantiate(sourceMaterial);
            var unlitShader = Shader.Find(HdrpUnlitShaderName);
            if (unlitShader != null)
            {
                material.shader = unlitShader;
                // HD caches material keyword state; validate it for the new Unlit shader.
                HDMaterial.ValidateMaterial(material);
            }
            else
                Debug.LogWarningFormat("Could not find shader {0}; GrandFabric banner self-light will fall back to the source shader.", HdrpUnlitShaderName);

            return material;
        }

        private static void ResetArtboardTiling(Material material)
        {
            if (material == null)
                return;

            material.mainTextureOffset = Vector2.zero;
            material.mainTextureScale = Vector2.one;
        }

        /// <summary>
        /// preserveEmission is false when self-illumination materials are in use; in that case
        /// emission maps are cleared and emission is written in its disabled form.
        /// </summary>
        private static void ApplyNormalArtboardMaterial(Material material, Texture texture, bool preserveEmission)
        {
            ApplyArtboardTexture(material, texture);
            if (!preserveEmission)
            {
                ClearEmissionTextures(material);
                ApplySelfIllumination(material, false);
            }
        }

        /// <summary>
        /// Puts the texture on every main map slot, clears emission maps and sets the base colors
        /// to white so the texture is shown untinted.
        /// </summary>
        private static void ApplySelfLitArtboardMaterial(Material material, Texture texture)
        {
            if (material == null)
                return;

            material.mainTexture = texture;
            SetTextureIfPresent(material, MainTextureProperty, texture);
            SetTextureIfPresent(material, BaseColorMapProperty, texture);
            SetTextureIfPresent(material, UnlitColorMapProperty, texture);
            ClearEmissionTextures(material);
            SetColorIfPresent(material, BaseColorProperty, Color.white);
            SetColorIfPresent(material, ColorProperty, Color.white);
            SetColorIfPresent(material, UnlitColorProperty, Color.white);
            ApplySelfIllumination(material, true);
        }

        private static void ApplyArtboardTexture(Material material, Texture texture)
        {
            if (material == null)
                return;

            material.mainTexture = texture;
            SetTextureIfPresent(material, MainTextureProperty, texture);
            SetTextureIfPresent(material, BaseColorMapProperty, texture);
            SetTextureIfPresent(material, UnlitColorMapProperty, texture);
        }

        private static void ClearEmissionTextures(Material material)
        {
            if (material == null)
                return;

            SetTextureIfPresent(material, EmissiveColorMapProperty, null);
            SetTextureIfPresent(material, EmissionMapProperty, null);
        }

        /// <summary>
        /// Writes intensity, exposure weight and emission colors through the property-present
        /// helpers. It then disables the emissive color map keyword and marks emission as black for
        /// global illumination.
        /// </summary>
        private static void ApplySelfIllumination(Material material, bool enabled)
        {
            if (material == null)
                return;

            SetFloatIfPresent(material, UseEmissiveIntensityProperty, 0f);
            SetFloatIfPresent(material, EmissiveIntensityProperty, enabled ? BannerLightsSelfIllumination : 0f);
            SetFloatIfPresent(material, AlbedoAffectEmissiveProperty, 0f);
            SetFloatIfPresent(material, EmissiveExposureWeightProperty, 1f);

            Color emissionColor = enabled
                ? SelfIlluminationColor
                : NoIlluminationColor;
            SetColorIfPresent(material, EmissiveColorProperty, emissionColor);
            SetColorIfPresent(material, EmissiveColorLdrProperty, emissionColor);
            SetColorIfPresent(material, EmissionColorProperty, emissionColor);

            material.DisableKeyword(EmissiveColorMapKeyword);
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        }

        private static void SetTextureIfPresent(Material material, string propertyName, Texture texture)
        {
            if (material.HasProperty(propertyName))
                material.SetTexture(propertyName, texture);
        }

        private static void SetFloatIfPresent(Material material, string propertyName, float value)
        {
            if (material.HasProperty(propertyName))
                material.SetFloat(propertyName, value);
        }

        private static void SetColorIfPresent(Material material, string propertyName, Color value)
        {
            if (material.HasProperty(propertyName))
                material.SetColor(propertyName, value);
        }

        /// <summary>
        /// Looks up this banner's projection entry; returns null when the component or the entry is
        /// missing.
        /// </summary>
        private ImageCombiner.ArtboardFrameShape BuildActiveArtboardFrameShape(int bannerIndex)
        {
            var projectionData = GetComponent<ArtboardProjectionData>();
            if (projectionData == null || !projectionData.TryGetEntry(bannerIndex, out var projectionEntry))
                return null;

            return BuildActiveArtboardFrameShape(projectionEntry);
        }

        /// <summary>
        /// Collects the distinct clamped UV corners of all triangles and returns their convex hull
        /// as the frame shape. It returns null when fewer than 3 distinct points exist, when the
        /// hull is degenerate, or when the hull is just an axis-aligned rectangle.
        /// </summary>
        private static ImageCombiner.ArtboardFrameShape BuildActiveArtboardFrameShape(ArtboardProjectionEntry projectionEntry)
        {
            if (projectionEntry == null || projectionEntry.triangles == null || projectionEntry.triangles.Length == 0)
                return null;

            var uvPoints = new List<Vector2>();
            for (int i = 0; i < projectionEntry.triangles.Length; i++)
            {
                var triangle = projectionEntry.triangles[i];
                if (triangle == null)
                    continue;

                AddUniqueUvPoint(uvPoints, triangle.uv0);
                AddUniqueUvPoint(uvPoints, triangle.uv1);
                AddUniqueUvPoint(uvPoints, triangle.uv2);
            }

            if (uvPoints.Count < 3)
                return null;

            var hull = BuildConvexHull(uvPoints);
            if (hull.Count < 3 || IsAxisAlignedRectangle(hull))
                return null;

            return new ImageCombiner.ArtboardFrameShape(hull.ToArray());
        }

        private static void AddUniqueUvPoint(List<Vector2> points, Vector2 point)
        {
            // Non-finite points are dropped, and the rest are clamped into the unit square, e.g.
            // (1.2, -0.1) becomes (1, 0).
            if (!IsFinite(point))
                return;

            point = new Vector2(Mathf.Clamp01(point.x), Mathf.Clamp01(point.y));
            for (int i = 0; i < points.Count; i++)
            {
                // A point within 0.0005 of an already collected point counts as a duplicate.
                if ((points[i] - point).sqrMagnitude <= 0.0005f * 0.0005f)
                    return;
            }

            points.Add(point);
        }

        private static bool IsFinite(Vector2 point)
        {
            return !float.IsNaN(point.x)
                && !float.IsNaN(point.y)
                && !float.IsInfinity(point.x)
                && !float.IsInfinity(point.y);
        }

        /// <summary>
        /// Monotone-chain hull: points are sorted by x then y, the lower chain is built left to
        /// right and the upper chain right to left. Each chain's last point equals the other's
        /// first, so both are trimmed before joining. Example: the unit square corners plus (0.5,
        /// 0.5) give (0,0), (1,0), (1,1), (0,1), counter-clockwise, with the centre dropped.
        /// </summary>
        private static List<Vector2> BuildConvexHull(List<Vector2> points)
        {
            var sorted = new List<Vector2>(points);
            sorted.Sort(CompareUvPoints);

            var lower = new List<Vector2>();
            for (int i = 0; i < sorted.Count; i++)
                AppendHullPoint(lower, sorted[i]);

            var upper = new List<Vector2>();
            for (int i = sorted.Count - 1; i >= 0; i--)
                AppendHullPoint(upper, sorted[i]);

            if (lower.Count > 0)
                lower.RemoveAt(lower.Count - 1);
            if (upper.Count > 0)
                upper.RemoveAt(upper.Count - 1);

            lower.AddRange(upper);
            return lower;
        }

        private static void AppendHullPoint(List<Vector2> hull, Vector2 point)
        {
            // Pops while the last turn is not a strict left turn, using a small tolerance, so
            // collinear and near-collinear points leave the hull.
            while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], point) <= 0.0000001f)
                hull.RemoveAt(hull.Count - 1);

            hull.Add(point);
        }

        private static int CompareUvPoints(Vector2 left, Vector2 right)
        {
            int x = left.x.CompareTo(right.x);
            return x != 0 ? x : left.y.CompareTo(right.y);
        }

        /// <summary>
        /// Z of the 2D cross product; positive when b lies to the left of the direction from origin
        /// to a.
        /// </summary>
        private static float Cross(Vector2 origin, Vector2 a, Vector2 b)
        {
            Vector2 oa = a - origin;
            Vector2 ob = b - origin;
            return oa.x * ob.y - oa.y * ob.x;
        }

        /// <summary>
        /// True only for exactly four points, each within 0.0005 of a corner of their bounding box,
        /// and only when that box has width and height above 0.0001.
        /// </summary>
        private static bool IsAxisAlignedRectangle(List<Vector2> hull)
        {
            if (hull == null || hull.Count != 4)
                return false;

            Rect bounds = BuildBounds(hull);
            const float tolerance = 0.0001f;
            if (bounds.width <= tolerance || bounds.height <= tolerance)
                return false;

            for (int i = 0; i < hull.Count; i++)
            {
                Vector2 point = hull[i];
                bool onVerticalEdge = Approximately(point.x, bounds.xMin) || Approximately(point.x, bounds.xMax);
                bool onHorizontalEdge = Approximately(point.y, bounds.yMin) || Approximately(point.y, bounds.yMax);
                if (!onVerticalEdge || !onHorizontalEdge)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads points[0], so it needs at least one point; here it is only reached with exactly
        /// four.
        /// </summary>
        private static Rect BuildBounds(List<Vector2> points)
        {
            float minX = points[0].x;
            float maxX = points[0].x;
            float minY = points[0].y;
            float maxY = points[0].y;
            for (int i = 1; i < points.Count; i++)
            {
                Vector2 point = points[i];
                minX = Mathf.Min(minX, point.x);
                maxX = Mathf.Max(maxX, point.x);
                minY = Mathf.Min(minY, point.y);
                maxY = Mathf.Max(maxY, point.y);
            }

            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        private static bool Approximately(float a, float b)
        {
            return Mathf.Abs(a - b) <= 0.0005f;
        }

        /// <summary>
        /// Shows the activator buttons and attaches the camera to their canvases when a callback is
        /// given, and hides the buttons when it is null; only entries that have both a button and a
        /// canvas are touched.
        /// </summary>
        public void SetBannerActivatorCallback(System.Action<int> activator)
        {
            this.BannersInfo.ForEach(x =>
            {
                if (x.activator && x.buttonCanvas)
                {
                    x.activator.gameObject.SetActive(activator != null);
                    if (activator != null)
                        Root.Root.CameraController.AttachCameraToCanvas(x.buttonCanvas);
                }
            });

            if (activator == null)
                this.bannerActivator = (x) => { };
            else
                this.bannerActivator = activator;
        }

        /// <summary>
        /// Uses the activator button's position as the banner centre and falls back to the
        /// product's position when the index is past the end or the banner has no activator.
        /// </summary>
        public Vector3 GetBannerCenter(int bannerIndex)
        {
            if (this.BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError($"there's no banner with index {bannerIndex} on product {this.gameObject.name}");
                return this.transform.position;
            }

            var info = this.BannersInfo[bannerIndex];
            if (info.activator == false)
                return this.transform.position;

            return info.activator.transform.position;
        }

        public Quaternion GetBannerRotation(int bannerIndex)
        {
            if (this.BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError($"there's no banner with index {bannerIndex} on product {this.gameObject.name}");
                return this.transform.rotation;
            }

            var info = this.BannersInfo[bannerIndex];
            if (info.activator == false)
                return this.transform.rotation;

            return info.activator.transform.rotation;
        }

        public int BannersCount => this.BannersInfo.Count;

        /// <summary>
        /// Cosine between the banner normal (the activator's negative forward) and the direction to
        /// the camera: 1 means the camera is straight in front, 0 edge-on and negative behind.
        /// Returns null without an activator or when the banner renderer is inactive.
        /// </summary>
        public float? DotProductFromBannerNormalToPosition(int bannerIndex, Vector3 worldCameraPosition)
        {
            if (this.BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError($"there's no banner with index {bannerIndex} on product {this.gameObject.name}");
                return null;
            }

            var info = this.BannersInfo[bannerIndex];

            if (info.activator == null || info.bannerRenderer.gameObject.activeInHierarchy == false)
            {
                return null;
            }
            var bannerNormal = -info.activator.transform.forward;
            var dirFromBannerToCamera = (worldCameraPosition - info.activator.transform.position).normalized;
            return Vector3.Dot(bannerNormal, dirFromBannerToCamera);
        }

        /// <summary>
        /// Creates the banner if needed, then forwards; an index past the end logs an error and
        /// changes nothing.
        /// </summary>
        public void SetDetails(int bannerIndex, List<ArtboardElement> details, bool additive)
        {
            if (this.BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError($"there's no banner with index {bannerIndex} on product {this.gameObject.name}");
                return;
            }

            var info = this.BannersInfo[bannerIndex];
            CreateBannerIfNotExists(info);
            if (this.banners.ContainsKey(info))
                this.banners[info].SetDetails(details, additive);
        }

        /// <summary>
        /// A null index closes the editor on every banner; banners are created for every entry so
        /// each one receives its status.
        /// </summary>
        public void SetActiveArtboard(int? bannerIndex)
        {
            for (int i = 0; i < this.BannersInfo.Count; i++)
            {
                var info = this.BannersInfo[i];
                this.CreateBannerIfNotExists(info);
                if (this.banners.ContainsKey(info))
                    this.banners[info].SetArtboardEditorActivatedStatus(bannerIndex.HasValue && bannerIndex.Value == i);
            }
        }

        /// <summary>
        /// Returns an empty list for an index past the end, null when no banner could be created or
        /// no user elements were ever set, and otherwise a copy of the user elements.
        /// </summary>
        public List<ArtboardElement> GetDetails(int bannerIndex)
        {
            if (this.BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError($"there's no banner with index {bannerIndex} on product {this.gameObject.name}");
                return new List<ArtboardElement>();
            }

            var info = this.BannersInfo[bannerIndex];
            this.CreateBannerIfNotExists(info);
            if (!this.banners.ContainsKey(info))
                return null;
            return this.banners[info].GetDetails();
        }

        /// <summary>
        /// Falls back to ArtboardSize.Default when the index is past the end or no banner exists.
        /// </summary>
        public ArtboardSize GetArtboardSize(int bannerIndex)
        {
            if (this.BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError($"there's no banner with index {bannerIndex} on product {this.gameObject.name}");
                return ArtboardSize.Default;
            }

            var info = this.BannersInfo[bannerIndex];
            this.CreateBannerIfNotExists(info);
            if (!this.banners.ContainsKey(info))
                return ArtboardSize.Default;
            return this.banners[info].GetArtboardSize();
        }

        /// <summary>
        /// Needs only the projection component, not a created banner.
        /// </summary>
        public bool TryGetProjection(int bannerIndex, out ArtboardProjectionEntry projection)
        {
            projection = null;
            if (this.BannersInfo.Count <= bannerIndex)
                return false;

            var projectionData = GetComponent<ArtboardProjectionData>();
            return projectionData != null && projectionData.TryGetEntry(bannerIndex, out projection);
        }

        /// <summary>
        /// Every banner using this renderer and slot rebuilds its materials, creating the banner
        /// first if needed.
        /// </summary>
        public void MaterialChanged(Renderer targetRenderer, int materialIndex)
        {
            for (int i = 0; i < this.BannersInfo.Count; i++)
            {
                var info = this.BannersInfo[i];
                if (info.bannerRenderer == targetRenderer && info.materialIndex == materialIndex)
                {
                    CreateBannerIfNotExists(info);
                    banners[info].MaterialChanged(info, artboardsScale);
                }
            }
        }

        public override void ProductScaleChanged(Vector3 newScale)
        {
            base.ProductScaleChanged(newScale);
            var axisWasChanged = AxisUsed.None;
            if (false == Mathf.Approximately(this.artboardsScale.x, newScale.x))
                axisWasChanged |= AxisUsed.X;
            if (false == Mathf.Approximately(this.artboardsScale.y, newScale.y))
                axisWasChanged |= AxisUsed.Y;
            if (false == Mathf.Approximately(this.artboardsScale.z, newScale.z))
                axisWasChanged |= AxisUsed.Z;
            // Stored before the loop, so banners created inside it already use the new scale.
            this.artboardsScale = newScale;
            for (int i = 0; i < this.BannersInfo.Count; i++)
            {
                var info = this.BannersInfo[i];
                CreateBannerIfNotExists(info);
                banners[info].ScaleChanged(info, artboardsScale);
            }
        }

        /// <summary>
        /// Serialized form of an empty pack list.
        /// </summary>
        public static string GetEmptyValue()
        {
            return Serializator.ElementsPacksToString(new List<ArtboardElementsPack>());
        }

        /// <summary>
        /// Writes one pack per banner with a renderer, keyed by renderer name and material index;
        /// banners never created contribute a pack with null elements.
        /// </summary>
        protected override string GetValue()
        {
            var packs = new List<ArtboardElementsPack>();
            foreach (var bannerInfo in this.BannersInfo)
            {
                if (bannerInfo.bannerRenderer == null)
                {
                    Debug.LogErrorFormat("product {0} contains wrong artboard surface (null)", this.Product.GetID());
                    continue;
                }
                // A duplicate renderer name is logged but its pack is still added.
                if (packs.Exists(x => x.rendererName == bannerInfo.bannerRenderer.name))
                    Debug.LogErrorFormat("product {0} contains multiple artboards with same name", this.Product.GetID());
                packs.Add(new ArtboardElementsPack
                {
                    rendererName = bannerInfo.bannerRenderer.name,
                    materialIndex = bannerInfo.materialIndex,
                    elements = (this.banners != null && this.banners.ContainsKey(bannerInfo)) ? this.banners[bannerInfo].GetDetails() : null
                });
            }
            return Serializator.ElementsPacksToString(packs);
        }

        /// <summary>
        /// Does nothing when the string fails to parse. Otherwise each parsed pack replaces the
        /// user elements of the banner matched by renderer name and material index and closes its
        /// editor.
        /// </summary>
        protected override void SetValue(string newValue)
        {
            if (Serializator.TryStringToElementsPacks(newValue, out var packs))
            {
                List<BannerInfo> clearList = new List<BannerInfo>(this.BannersInfo);
                packs.ForEach(a =>
                {
                    // Takes the first entry matching both renderer name and material index; packs
                    // with no match are ignored.
                    var bannerInfo = BannersInfo.Find(x => x.bannerRenderer.name == a.rendererName && x.materialIndex == a.materialIndex);
                    if (bannerInfo != null)
                    {
                        clearList.Remove(bannerInfo);
                        CreateBannerIfNotExists(bannerInfo);
                        this.banners[bannerInfo].SetDetails(a.elements, false);
                        this.banners[bannerInfo].SetArtboardEditorActivatedStatus(false);
                    }
                });
                // Existing banners named in no pack are emptied, while banners never created stay
                // uncreated.
                clearList.ForEach(b =>
                {
                    if (banners.ContainsKey(b)) banners[b].SetDetails(null, false);
                });
            }
        }

        /// <summary>
        /// Empties the user elements of every banner, creating each banner on the way.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < this.BannersInfo.Count; i++)
            {
                this.SetDetails(i, null, false);
            }
        }

        /// <summary>
        /// Appends the elements to the banner picked by Helpers.GetBestBannerIndex, keeping
        /// whatever it already holds.
        /// </summary>
        public void AddArtboardElements(List<ArtboardElement> elements)
        {
            var bestBannerIndex = Helpers.GetBestBannerIndex(this);
            this.SetDetails(bestBannerIndex, elements, true);
        }
    }
}
